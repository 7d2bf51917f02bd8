// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init, platform services and Export* attributes (DESIGN.md §3).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using DrateRix.Stubs;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Phone.LoadReferences(activity.GetType().Assembly);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone in this stub, unlike Xamarin.Forms on Android, which sets
            // Tablet when the device's smallest screen width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.OnMainThread;
        /// <summary>
        /// Always Light here, whereas Xamarin.Forms on Android reports Dark when the system's night
        /// mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        // Android's text sizes in dp (the app names only these).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            _ => typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18,
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        // A line of text per view: as wide as its text in the phone's default size, capped by the width.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Text ?? "";
            var width = Math.Min(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, Math.Max(48, text.Length * 8));
            return new SizeRequest(new Size(width, 48));
        }

        // Members that neither the app nor Forms calls on this phone.
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is fixed at 1080 by 1920 pixels at density 3, so 360 by 640 scaled, where
        /// Forms reads the device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(Phone.WidthPx, Phone.HeightPx);
        public override Size ScaledScreenSize => new Size(Phone.WidthPx / Phone.Density, Phone.HeightPx / Phone.Density);
        public override double ScalingFactor => Phone.Density;
    }

    // The app uses none of the system styles (Device.Styles).
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
