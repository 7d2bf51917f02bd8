/*
 * Enumerates five navigation modes: back, forward, new, refresh and reset.
 */
namespace DrateRix.Helpers
{
    public enum CookieNavigationMode
    {
        Back,
        Forward,
        New,
        Refresh,
        Reset,
    }
}
