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
        internal string[] Tags;
    }

    public sealed class TemplateRegistration : Registration
    {
        internal string TemplateName;
    }

    public sealed class NotificationHub : Java.Lang.Object
    {
        // The hub's registrations, one native and one per template name for each handle.
        internal static readonly List<Registration> Registrations = new List<Registration>();
        readonly string _path;

        public NotificationHub(string notificationHubPath, string connectionString, Context context) { _path = notificationHubPath; }

        T Keep<T>(T registration, string what) where T : Registration
        {
            lock (Registrations)
            {
                Registrations.RemoveAll(r => r.PNSHandle == registration.PNSHandle && r.GetType() == registration.GetType()
                    && (r as TemplateRegistration)?.TemplateName == (registration as TemplateRegistration)?.TemplateName);
                Registrations.Add(registration);
            }
            Phone.Event($"hub {_path}: {what} [{string.Join(", ", registration.Tags)}]");
            return registration;
        }

        public Registration Register(string pnsHandle, params string[] tags)
            => Keep(new Registration { PNSHandle = pnsHandle, Tags = tags }, "registered");

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
            => Keep(new TemplateRegistration { PNSHandle = pnsHandle, TemplateName = templateName, Tags = tags }, "template " + templateName);
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Style : Java.Lang.Object
        {
            internal string Summary;
        }

        public sealed class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs) => this;
            public BigTextStyle SetBigContentTitle(string title) => this;
            public BigTextStyle SetSummaryText(string cs) { Summary = cs; return this; }
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            Style _style;

            public Builder(Context context, string channelId) { }

            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(Style style) { _style = style; return this; }
            public Builder SetShowWhen(bool show) => this;
            public Builder SetChannelId(string channelId) => this;
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }

            public Notification Build()
            {
                _n.Summary = _style?.Summary;
                return _n;
            }
        }
    }
}
