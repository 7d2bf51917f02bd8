/*
 * Returns the installed app package's version name with a "v" prefix, read through the package
 * manager of the Forms context, for the IPlatformVersionInfo service.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using DrateRix.Views;

namespace DependencyServiceSample.Droid
{
	public class PlatformVersionInfo : IPlatformVersionInfo
	{
		public string GetOSVersion()
		{
			Context context = Forms.Context;
			var pm = context.PackageManager;
			var info = pm.GetPackageInfo(context.PackageName, 0);
			return string.Format("v{0}", info.VersionName);
		}
	}
}
