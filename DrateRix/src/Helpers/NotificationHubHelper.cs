/*
 * Maps the running platform to a notification hub platform name: the APNs constant on iOS, the FCM
 * constant on Android, otherwise an empty string.
 */
using Xamarin.Forms;

namespace DrateRix.Helpers
{
    public static class NotificationHubHelper
    {
        public static string GetCurrentPlatformName()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return Constants.NotificationHubApns;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                return Constants.NotificationHubFcm;
            }
            return string.Empty;
        }
    }
}
