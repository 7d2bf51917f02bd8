/*
 * Receives Firebase Cloud Messaging events for the app on Android. When the token refreshes, it
 * creates a new device tag, stores it in settings and registers the token with an Azure
 * notification hub, using the configured subscription tags plus that tag along with a template.
 * When a data message arrives, it reads the payload keys into an Alert and shows a local
 * notification. It then starts an alert refresh without waiting for it and updates the badge. The
 * alert's action type decides what the notification's tap intent opens.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.App;
using Firebase.Messaging;
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using WindowsAzure.Messaging;

namespace DrateRix.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseService : FirebaseMessagingService
    {
        public const string TAG = "FirebaseService-FCM";

        // These are keys in the incoming data payload; id and actionType must be present, and the
        // rest are optional.
        const string ID = "id";
        const string MESSAGE = "message";
        const string ACTION_TYPE = "actionType";
        const string ACTION_DATA = "actionData";
        const string BADGE = "badge";


        public override void OnNewToken(string token)
        {
            Android.Util.Log.Verbose(TAG, "New token: " + token);
            // Each token refresh draws a new GUID, so the stored tag changes every time, e.g.
            // "android:" followed by the new GUID.
            var deviceTag = $"android:{Guid.NewGuid()}";
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(Constants.PushDeviceToken, deviceTag);
            
            // Registration failures are caught and logged inside this call, so they do not leave
            // OnNewToken as exceptions.
            RegisterWithAzureHubNotification(token, deviceTag);
        }
       public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // A message with no data payload, or without id or actionType, is dropped and no
            // notification is shown.
            if (message.Data == null || !message.Data.ContainsKey(ID) || !message.Data.ContainsKey(ACTION_TYPE))
            {
                return;
            }

            // key: id
            message.Data.TryGetValue(ID, out string idStr);
            // A missing or non-numeric id leaves id at 0, and that 0 then also serves as the
            // notification id and the pending-intent request code.
            int.TryParse(idStr, out int id);

            // key: message
            message.Data.TryGetValue(MESSAGE, out string messageBody);

            // key: ActionType
            message.Data.TryGetValue(ACTION_TYPE, out string actionTypeStr);
            // A non-numeric action type becomes 0 before the cast to ActionType.
            int.TryParse(actionTypeStr, out int actionTypeInt);

            // key: ActionData
            message.Data.TryGetValue(ACTION_DATA, out string actionData);

            // key: Badge
            message.Data.TryGetValue(BADGE, out string badgeStr);
            // With no badge key, badgeStr is null, so TryParse leaves badge at 0.
            int.TryParse(badgeStr, out int badge);

            Android.Util.Log.Info(TAG, $"FCM Message Received: {id}");

            var alert = new Alert()
            {
                Id = id,
                Message = messageBody,
                ActionType = (ActionType)actionTypeInt,
                ActionData = actionData
            };
            // Create local notification
            CreateNotification(alert, badge);
            // The refresh runs on a thread-pool task and is not awaited, so this method returns
            // before the alerts are updated.
            Task.Run(async () => await App.CurrentApp.UpdateAlerts(null));

            // Update badge icon (android)
            BadgeHelper.UpdateBadge(badge);
        }

        private void RegisterWithAzureHubNotification(string deviceToken, string deviceTag)
        {
            try
            {
                var hub = new NotificationHub(ConstantsBroker.NotificationHubName, Constants.ListenConnectionString, this);
                // Make sure we add the GUID to the subscription tags
                var subs = Constants.SubscriptionTags.ToList();
                // The device tag is appended so this device can also be reached alone, e.g. the
                // configured tags plus "android:<guid>".
                subs.Add(deviceTag);

                // now we register 
                var tags = subs.ToArray();
                // The returned registration supplies the PNS handle, which is reused for the
                // template registration with the same tag set.
                Registration regDevice = hub.Register(deviceToken, tags);
                string pnsHandle = regDevice.PNSHandle;
                hub.RegisterTemplate(pnsHandle, "defaultTemplate", Constants.FCMTemplateBody, subs.ToArray());

            }
            catch (Exception ex)
            {
                // An error from either registration is only logged; nothing here retries it.
                Android.Util.Log.Error(Constants.DebugTag, "Error registering device: " + ex.Message);
            }
        }

        void CreateNotification(Alert alert, int badge)
        {
            var notificationBuilder = new NotificationCompat
                .Builder(this, Constants.NotificationChannelName)
                .SetContentText(alert.Message)
                .SetContentTitle(ConstantsBroker.appName)
                .SetSmallIcon(Resource.Drawable.notification_logo)
              .SetStyle(new NotificationCompat.BigTextStyle()
                .BigText(alert.Message)
                .SetBigContentTitle(ConstantsBroker.appName)
                .SetSummaryText(alert.ActionTypeText))
                ;
                notificationBuilder.SetShowWhen(false);

            // The channel id is set only from Android O onward.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationBuilder.SetChannelId(Constants.NotificationChannelName);
            }

            NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

            // Alerts of type None get no content intent.
            if (alert.ActionType != ActionType.None)
            {
                Intent intentAction = null;
                // For web-page and phone-call alerts with empty action data, no branch matches and
                // intentAction stays null, so the notification opens nothing.
                if (alert.ActionType == ActionType.AppLink)
                {
                    intentAction = new Intent(this, typeof(MainActivity));
                    // App links reopen MainActivity and pass SafeActionData as an extra under the
                    // actionData key.
                    intentAction.PutExtra(ACTION_DATA, alert.SafeActionData);
                }
                else
                if (alert.ActionType == Enums.ActionType.WebLink && !string.IsNullOrEmpty(alert.ActionData))
                {
                    intentAction = new Intent(Intent.ActionView);
                    intentAction.SetData(Android.Net.Uri.Parse(alert.SafeActionData));
                }
                else
                if (alert.ActionType == Enums.ActionType.PhoneLink && !string.IsNullOrEmpty(alert.ActionData))
                {
                    intentAction = new Intent(Intent.ActionDial);
                    intentAction.SetData(Android.Net.Uri.Parse(alert.SafeActionData));
                }

                if (intentAction != null)
                {
                    // The alert id is the request code, so each notification keeps its own action data.
                    var resultPendingIntent = Android.App.TaskStackBuilder.Create(this)
                         .AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)))
                         .AddNextIntent(intentAction)
                         .GetPendingIntent(alert.Id, PendingIntentFlags.OneShot);

                    notificationBuilder.SetContentIntent(resultPendingIntent);
                }
            }
            // Posting under the alert id replaces any shown notification with the same id, e.g.
            // two alerts whose id parsed to 0 overwrite each other.
            notificationManager.Notify(alert.Id, notificationBuilder.Build());
        }
    }
}
