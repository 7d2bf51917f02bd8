/*
 * Launcher activity shown with the splash theme that immediately starts MainActivity. NoHistory
 * keeps it off the back stack, so pressing back does not return to the splash.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;

namespace DrateRix.Droid
{
	[Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			StartActivity(typeof(MainActivity));
		}
	}
}
