/*
 * Gives every Xamarin.Forms Editor on Android dark grey text and the small named font size. The
 * background stays at the platform default.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrateRix.Droid.Renderers;
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer))]
namespace DrateRix.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        //Color for text
        static readonly Android.Graphics.Color _textColor = Android.Graphics.Color.Rgb(89, 89, 89);
        
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetTextColor(_textColor);
                // Passing e.NewElement lets GetNamedSize resolve the small size for this Editor.
                // Once assigned to TextSize, the value is read as scaled pixels.
                Control.TextSize = Convert.ToSingle(Device.GetNamedSize(NamedSize.Small, e.NewElement));
            }
        }
    }
}
