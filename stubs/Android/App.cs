// Stand-in for Mono.Android's Android.App, Android.Content(.PM), Android.OS, Android.Runtime, Android.Util and Android.Net (DESIGN.md §3).
using System;
using System.Collections.Generic;
using System.IO;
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

    // The screen shows no action bar.
    public sealed class ActionBar : Java.Lang.Object
    {
        public void SetIcon(Drawable icon) { }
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
        // As on Android, the system keeps one PendingIntent for a request code and a last intent (its
        // extras aside): asking again gives the one already made, until that one-shot one is sent.
        static readonly Dictionary<(int, Type, string), PendingIntent> Made = new Dictionary<(int, Type, string), PendingIntent>();

        internal readonly Intent[] Intents;
        readonly (int, Type, string) _key;

        PendingIntent(Intent[] intents, (int, Type, string) key) { Intents = intents; _key = key; }

        internal static PendingIntent Get(int requestCode, Intent[] intents)
        {
            var key = (requestCode, intents[^1].Component, intents[^1].Data?.ToString());
            lock (Made)
            {
                if (!Made.TryGetValue(key, out var pending))
                    Made[key] = pending = new PendingIntent(intents, key);
                return pending;
            }
        }

        // Starts the task the intents make; the last one is what the user sees.
        public void Send()
        {
            // The entry is removed on every send, whatever the flags, because the flags are not
            // kept. On Android, only a one-shot PendingIntent is cancelled once it is sent.
            lock (Made)
                Made.Remove(_key);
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
            _intents.Add(nextIntent);
            return this;
        }

        // As on Android, a stack with no intent, or a null one, fails here.
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => _intents.Count == 0 || _intents.Contains(null)
            ? throw new NullReferenceException("TaskStackBuilder has no intent to start")
            : PendingIntent.Get(requestCode, _intents.ToArray());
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

        // The notification manager is the one system service the app asks for.
        public Java.Lang.Object GetSystemService(string name) => App.NotificationManager.Instance;

        public void StartActivity(Type type) => Phone.StartActivity(new Intent(this, type));
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";

        readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        /// <summary>
        /// packageContext is ignored in this stub, and only the type is kept as the component. On
        /// Android, the component is built from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        // An intent with an action (VIEW, DIAL) opens its data.
        public Intent(string action) { }

        internal Android.Net.Uri Data { get; private set; }
        internal Type Component { get; }

        public void PutExtra(string name, string value) => _extras[name] = value;

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;

        public void SetData(Android.Net.Uri data) => Data = data;
    }

    // The packaged AndroidManifest.xml: the app assembly carries it as a resource, as an APK does.
    static class Manifest
    {
        internal static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        internal static XElement Of(Assembly app)
        {
            using var stream = app.GetManifestResourceStream("AndroidManifest.xml")
                ?? throw new FileNotFoundException("AndroidManifest.xml is not packaged in " + app.GetName().Name);
            return XDocument.Load(stream).Root;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
    }

    public enum PackageInfoFlags
    {
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        readonly System.Reflection.Assembly _app;

        internal PackageManager(System.Reflection.Assembly app) { _app = app; }

        // The app asks only for its own package.
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
            => new PackageInfo { VersionName = Manifest.Of(_app).Attribute(Manifest.Ns + "versionName")?.Value };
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
            /// <summary>
            /// This stub always reports API 33, unlike Android, where SdkInt is the running
            /// device's API level.
            /// </summary>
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
        /// <summary>
        /// This stub writes to standard error as "level/tag: message", unlike Android's Log, which
        /// writes to the system log (logcat).
        /// </summary>
        static void Write(string level, string tag, string msg) => Console.Error.WriteLine($"{level}/{tag}: {msg}");

        public static void Verbose(string tag, string msg) => Write("V", tag, msg);
        public static void Info(string tag, string msg) => Write("I", tag, msg);
        public static void Error(string tag, string msg) => Write("E", tag, msg);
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
