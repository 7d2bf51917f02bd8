/*
 * Shows a count on the badge through the Badge plugin, clearing it at zero; errors are swallowed
 * and the async void call cannot be awaited.
 */
using Badge.Plugin;

namespace DrateRix.Helpers
{
    public static class BadgeHelper
    {
        public async static void UpdateBadge(int badge)
        {
            try
            {
                if (badge == 0)
                {
                    CrossBadge.Current.ClearBadge();
                }
                else
                {
                    CrossBadge.Current.SetBadge(badge);
                }
            }
            catch { }
        }
    }
}
