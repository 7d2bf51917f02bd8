/*
 * Handler type taking the sender and a CookieNavigationEventArgs.
 */
namespace DrateRix.Helpers
{
    public delegate void WebViewNavigatingHandler(object sender, CookieNavigationEventArgs args);
}
