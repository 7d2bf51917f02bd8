/*
 * Styles every Xamarin.Forms DatePicker on Android with dark grey text on a light grey background,
 * using the small named font size.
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

[assembly: ExportRenderer(typeof(DatePicker), typeof(CustomDatePickerRenderer))]
namespace DrateRix.Droid.Renderers
{    
    class CustomDatePickerRenderer : DatePickerRenderer
    {
        //Color for text
        static readonly Android.Graphics.Color _textColor = Android.Graphics.Color.Rgb(89, 89, 89);
        //Color for background
        static readonly Android.Graphics.Color _backColor = Android.Graphics.Color.Rgb(240, 240, 240);

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            // Styling runs only when a native control exists.
            if (Control != null)
            {
                Control.SetTextColor(_textColor);
                // SetBackgroundColor replaces the control's default background drawable, so its
                // usual underline is no longer drawn.
                Control.SetBackgroundColor(_backColor);

                // GetNamedSize returns a double, which is converted because TextSize is a float.
                // Assigning TextSize treats the value as scaled pixels.
                Control.TextSize = Convert.ToSingle(Device.GetNamedSize(NamedSize.Small, e.NewElement));
                
            }
        }
    }
}
