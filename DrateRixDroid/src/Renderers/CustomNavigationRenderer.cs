/*
 * Hides the app icon in the action bar by setting a transparent icon. This happens each time a
 * NavigationPage renderer receives an element.
 */
using Android.Graphics.Drawables;
using DrateRix.Droid.Renderers;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationRenderer))]
namespace DrateRix.Droid.Renderers
{
    public class CustomNavigationRenderer : NavigationRenderer
    {

        // helper function for toolbar icon // HACK
        // https://stackoverflow.com/questions/17574006/how-to-remove-hide-app-logo-from-action-bar
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            // The base call must come first so the renderer is set up before the action bar is
            // changed.
            base.OnElementChanged(e);
            RemoveAppIconFromActionBar();
        }


        void RemoveAppIconFromActionBar()
        {
            // Requires Context to be an Activity whose ActionBar is not null.
            var actionBar = ((Android.App.Activity)Context).ActionBar;
            // A transparent drawable keeps the icon slot in place but draws nothing in it.
            actionBar.SetIcon(new ColorDrawable(Color.Transparent.ToAndroid()));
        }
    }
}
