/*
 * Registers an effect under the DrateRix group that puts the show image at the end of the native
 * EditText. It also attaches an OnDrawableTouchListener, so tapping that image toggles masking of
 * the text.
 */
using Android.Graphics;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrateRix.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PlatformEffect = Xamarin.Forms.Platform.Android.PlatformEffect;

[assembly: ResolutionGroupName("DrateRix")]
[assembly: ExportEffect(typeof(ShowHiddenEntryEffect), "ShowHiddenEntryEffect")]
namespace DrateRix.Droid.Effects
{
    public class ShowHiddenEntryEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {

        }

        void ConfigureControl()
        {
            // The cast requires the effect to be attached to an element whose native control is an
            // EditText; any other control throws InvalidCastException.
            var control = (EditText)Control;            
            control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.show, 0);            
            // The listener measures this end drawable's width on each touch, so the drawable must
            // be set.
            control.SetOnTouchListener(new OnDrawableTouchListener());
        }

    }
}
