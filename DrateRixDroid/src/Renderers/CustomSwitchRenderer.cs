/*
 * Replaces the on and off captions of every Xamarin.Forms Switch on Android with the translated
 * texts for Yes and No.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrateRix.Droid.Renderers;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Switch), typeof(CustomSwitchRenderer))]
namespace DrateRix.Droid.Renderers
{    
    class CustomSwitchRenderer : SwitchRenderer
    {
        //Color for text
        static readonly Android.Graphics.Color _textColor = Android.Graphics.Color.Rgb(89, 89, 89);
        //Color for background
        static readonly Android.Graphics.Color _backColor = Android.Graphics.Color.Rgb(240, 240, 240);

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // One TranslateExtension is reused. Its Text key is set just before each
                // ProvideValue call, so each caption gets the result of its own key.
                TranslateExtension translate = new TranslateExtension();

                translate.Text = "Yes";
                // ProvideValue is called with a null service provider, so the lookup cannot rely
                // on any XAML context. The result is cast to string.
                Control.TextOn = (string)translate.ProvideValue(null);

                translate.Text = "No";
                Control.TextOff = (string)translate.ProvideValue(null);
            }
        }
    }
}
