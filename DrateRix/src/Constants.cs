/*
 * Holds the app-wide fixed values other code reads: the services base address, hex color strings
 * and font attributes for the interface, the settings for push-notification registration, and a
 * free-memory threshold for taking photos. Only the services address is worked out at run time.
 */
using System;
using Xamarin.Forms;

namespace DrateRix
{
    public static class Constants
    {
        /// <summary>
        /// The DrateRix services: DRATERIX_SERVICES_URL, else the local server.
        /// </summary>
        public static string DrateRixServicesUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("DRATERIX_SERVICES_URL");
                // The variable is read on every access, so a new value takes effect on the next
                // get. An unset variable and an empty one both fall back to the local address,
                // which ends with a slash. A value from the variable is returned as it is, with or
                // without a trailing slash.
                return string.IsNullOrEmpty(url) ? "http://localhost:5080/" : url;
            }
        }

        public const string ToolbarBackgroundColorHex = "#1F4E79";
        public const string ToolbarForegroundColorHex = "#FFFFFF";

        // Settings key of the device tag the push service registered with.
        public const string PushDeviceToken = "PushDeviceToken";

        // Platform names sent with the device registration.
        public const string NotificationHubApns = "apns";
        public const string NotificationHubFcm = "fcm";

        public const string PendingClaimWarningBackgroundColorHex = "#FFF3CD";
        public const string PendingClaimWarning1ColorHex = "#856404";
        public const string PendingClaimWarning2ColorHex = "#1F4E79";

        public const FontAttributes DefaultCaptionFontAttributes = FontAttributes.Bold;
        public const FontAttributes DefaultTextFontAttributes = FontAttributes.None;
        public const string DefaultCaptionColorHex = "#595959";
        public const string DefaultTextColorHex = "#262626";

        public const string AlertReadColorHex = "#8C8C8C";
        /// <summary>
        /// This is the same hex as ToolbarBackgroundColorHex and PendingClaimWarning2ColorHex, so
        /// unread alerts share the toolbar's color.
        /// </summary>
        public const string AlertUnreadColorHex = "#1F4E79";

        public const string StatusYellowColorHex = "#F0AD4E";
        public const string StatusGreenColorHex = "#5CB85C";
        public const string StatusGrayColorHex = "#999999";

        // Bytes of free memory needed before another photo is taken (50 MB).
        public const uint TakePhotoRequiredAvailableMemory = 50 * 1024 * 1024;

        public const string DebugTag = "DrateRix";

        // FCM template: the data keys FirebaseService reads.
        public const string FCMTemplateBody = "{\"data\":{\"id\":\"$(id)\",\"message\":\"$(message)\",\"actionType\":\"$(actionType)\",\"actionData\":\"$(actionData)\",\"badge\":\"$(badge)\"}}";
        public const string ListenConnectionString = "Endpoint=sb://draterix.servicebus.localhost/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=none";
        public const string NotificationChannelName = "DrateRix";
        /// <summary>
        /// An array cannot be const, so this field is static readonly. Readonly fixes only the
        /// reference, not the elements.
        /// </summary>
        public static readonly string[] SubscriptionTags = { "All" };
    }
}
