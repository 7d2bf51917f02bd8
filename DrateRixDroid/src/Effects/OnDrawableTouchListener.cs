/*
 * Toggles whether an EditText's text is masked when the user lifts a finger over its end drawable,
 * and swaps that drawable to match. While the text is masked the show image is displayed, and
 * while it is plain the hide image is displayed. ShowHiddenEntryEffect installs this listener.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrateRix.Droid.Effects;
using System;

namespace DrateRix.Droid.Effects
{
    public class OnDrawableTouchListener : Java.Lang.Object, View.IOnTouchListener
    {        
        public bool OnTouch(View v, MotionEvent e)
        {
            if (v is EditText et)
            {
                if (e.Action == MotionEventActions.Up)
                {
                    // Index 2 is the end drawable. The tap counts only when the screen-space RawX
                    // is within that drawable's width of the view's Right edge.
                    if (e.RawX >= (et.Right - et.GetCompoundDrawables()[2].Bounds.Width()))
                    {
                        if (et.TransformationMethod == null)
                        {
                            et.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
                            et.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.show, 0);
                        }
                        else
                        {
                            et.TransformationMethod = null;
                            et.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.hide, 0);
                        }
                        // Returning true consumes the up event, so the EditText does not also
                        // treat it as a normal tap.
                        return true; // Consumed
                    }
                }
            }
            // Other views, other actions and touches away from the drawable fall through to the
            // EditText's own handling.
            return false;
        }
    }

}
