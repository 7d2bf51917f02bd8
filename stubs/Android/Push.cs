// Stand-in for Firebase messaging, the Azure notification hub and AndroidX NotificationCompat (DESIGN.md §3).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using DrateRix.Stubs;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        public string PNSHandle { get; internal set; }
    }

    public sealed class TemplateRegistration : Registration
    {
    }

    public sealed class NotificationHub : Java.Lang.Object
    {
        readonly string _path;

        /// <summary>
        /// Nothing is sent to Azure: connectionString and context are ignored and each registration
        /// is only recorded as an event.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context) { _path = notificationHubPath; }

        // The hub shows each registration with its tags.
        T Show<T>(T registration, string what, string[] tags) where T : Registration
        {
            Phone.Event($"hub {_path}: {what} [{string.Join(", ", tags)}]");
            return registration;
        }

        public Registration Register(string pnsHandle, params string[] tags)
            => Show(new Registration { PNSHandle = pnsHandle }, "registered", tags);

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
            => Show(new TemplateRegistration { PNSHandle = pnsHandle }, "template " + templateName, tags);
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public sealed class BigTextStyle : Java.Lang.Object
        {
            internal string Summary;

            /// <summary>
            /// BigText and SetBigContentTitle keep nothing, so the built notification lacks the
            /// expanded text and title that AndroidX would show.
            /// </summary>
            public BigTextStyle BigText(string cs) => this;
            public BigTextStyle SetBigContentTitle(string title) => this;
            public BigTextStyle SetSummaryText(string cs) { Summary = cs; return this; }
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();

            public Builder(Context context, string channelId) { }

            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(BigTextStyle style) { _n.Summary = style.Summary; return this; }
            public Builder SetShowWhen(bool show) => this;
            public Builder SetChannelId(string channelId) => this;
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }

            public Notification Build() => _n;
        }
    }
}
