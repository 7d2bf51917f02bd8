using System.Net;
using Xamarin.Forms;

namespace DrateRix.Helpers
{
    /// <summary>
    /// A WebView that starts with the given cookies and reports each navigation with the page's
    /// cookies; the platform renderer calls OnNavigating and OnNavigated.
    /// </summary>
    public class CookiesWebView : WebView
    {
        public CookieCollection Cookies { get; set; }

        public new event WebViewNavigatingHandler Navigating;

        public new event WebViewNavigatedHandler Navigated;

        public void OnNavigating(CookieNavigationEventArgs args)
        {
            Navigating?.Invoke(this, args);
        }

        public void OnNavigated(CookieNavigatedEventArgs args)
        {
            Navigated?.Invoke(this, args);
        }
    }
}
