/*
 * Gives every Xamarin.Forms Picker on Android dark grey text and the small named font size. The
 * background is left unchanged.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrateRix.Droid.Renderers;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace DrateRix.Droid.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        //Color for text
        static readonly Android.Graphics.Color _textColor = Android.Graphics.Color.Rgb(89, 89, 89);

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetTextColor(_textColor);

                // e.NewElement is the Picker being rendered, so GetNamedSize resolves the small
                // size for it. The value is read as scaled pixels.
                Control.TextSize = Convert.ToSingle(Device.GetNamedSize(NamedSize.Small, e.NewElement));
            }
        }
    }
}
