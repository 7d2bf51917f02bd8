/*
 * Event data for CookiesWebView's Navigating event, holding only the URL.
 */
using System;

namespace DrateRix.Helpers
{
    public class CookieNavigationEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
