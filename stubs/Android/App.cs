// Stand-in for Mono.Android's Android.App, Android.Content(.PM), Android.OS, Android.Runtime, Android.Util and Android.Net (DESIGN.md §3).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using DrateRix.Stubs;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public ActionBar ActionBar { get; } = new ActionBar();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void Create() => OnCreate(null);
    }

    public sealed class ActionBar : Java.Lang.Object
    {
        internal Drawable Icon;

        public void SetIcon(Drawable icon) { Icon = icon; }
    }

    public class Service : Context
    {
    }

    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal readonly Intent[] Intents;

        internal PendingIntent(Intent[] intents) { Intents = intents; }

        // Starts the task the intents make; the last one is what the user sees.
        public void Send()
        {
            foreach (var intent in Intents)
                Phone.StartActivity(intent);
        }
    }

    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> _intents = new List<Intent>();

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        // The manifest declares no parent activities, so no intent comes before the next one.
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            if (nextIntent != null)
                _intents.Add(nextIntent);
            return this;
        }

        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => new PendingIntent(_intents.ToArray());
    }

    public sealed class Notification : Java.Lang.Object
    {
        public PendingIntent ContentIntent { get; internal set; }
        internal string Title, Text, Summary;
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        internal readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification)
        {
            lock (Active)
                Active[id] = notification;
            Phone.Event($"notification {id}: {notification.Title}: {notification.Text}" + (notification.Summary != null ? $" ({notification.Summary})" : ""));
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public string PackageName => Manifest.Of(GetType().Assembly).Attribute("package")?.Value;

        public PackageManager PackageManager => new PackageManager(GetType().Assembly);

        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? App.NotificationManager.Instance : null;

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public void StartActivity(Intent intent) => Phone.StartActivity(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";

        readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type) { Component = type; }

        public Intent(string action) { Action = action; }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        internal Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }
    }

    // The packaged AndroidManifest.xml: the app assembly carries it as a resource, as an APK does.
    static class Manifest
    {
        static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        internal static XElement Of(Assembly app)
        {
            using var stream = app.GetManifestResourceStream("AndroidManifest.xml")
                ?? throw new FileNotFoundException("AndroidManifest.xml is not packaged in " + app.GetName().Name);
            return XDocument.Load(stream).Root;
        }

        internal static string AndroidAttr(this XElement e, string name) => e.Attribute(Ns + name)?.Value;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum PackageInfoFlags
    {
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        readonly System.Reflection.Assembly _app;

        internal PackageManager(System.Reflection.Assembly app) { _app = app; }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Manifest.Of(_app);
            if (manifest.Attribute("package")?.Value != packageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = manifest.AndroidAttr("versionName") };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Library resource ids are merged into the app's at build time here, so nothing is left to update.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _uri;

        Uri(string uri) { _uri = uri; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _uri;
    }
}
