// Stand-in for Badge.Plugin: the app icon's badge number on the phone.
using DrateRix.Stubs;

namespace Badge.Plugin
{
    public class BadgeImplementation
    {
        public void SetBadge(int badge)
        {
            PhoneState.Badge = badge;
        }

        public void ClearBadge()
        {
            PhoneState.Badge = 0;
        }
    }

    public static class CrossBadge
    {
        public static BadgeImplementation Current { get; } = new BadgeImplementation();
    }
}
