using Android.App;
using Android.OS;
using DependencyServiceSample.Droid;
using DrateRix.Droid.Helpers;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;

namespace DrateRix.Droid
{
	/// <summary>
	/// Started by SplashActivity, and by an opened notification whose "actionData" extra names the
	/// section App opens first.
	/// </summary>
	[Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme")]
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Forms.Init(this, bundle);

			// View models resolve the device and the container (App registers its navigation
			// service in it) through Resolver.
			var container = new SimpleContainer();
			container.Register<IDevice>(t => AndroidDevice.CurrentDevice);
			container.Register<IDependencyContainer>(container);
			Resolver.SetResolver(container.GetResolver());

			// The services without an [assembly: Dependency] attribute.
			DependencyService.Register<FileServiceDroid>();
			DependencyService.Register<ImageServiceDroid>();
			DependencyService.Register<PlatformVersionInfo>();
			DependencyService.Register<ToastNotificatorImplementation>();
			DependencyService.Register<Geolocator>();

			LoadApplication(new App(Intent.GetStringExtra("actionData")));
		}
	}
}
