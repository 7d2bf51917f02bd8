/*
 * Handler type taking the sender and a CookieNavigatedEventArgs.
 */
namespace DrateRix.Helpers
{
    public delegate void WebViewNavigatedHandler(object sender, CookieNavigatedEventArgs args);
}
