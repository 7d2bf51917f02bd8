/*
 * Gives every Xamarin.Forms Entry on Android a light grey background and the small named font
 * size. The text color stays at the platform default.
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

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]
namespace DrateRix.Droid.Renderers
{    
    class CustomEntryRenderer : EntryRenderer
    {
        //Color for background
        static readonly Android.Graphics.Color _backColor = Android.Graphics.Color.Rgb(240, 240, 240);
        
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The solid color replaces the EditText's default background drawable, so the
                // usual underline is no longer drawn.
                Control.SetBackgroundColor(_backColor);

                Control.TextSize = Convert.ToSingle(Device.GetNamedSize(NamedSize.Small, e.NewElement));
            }
            
        }
    }
}
