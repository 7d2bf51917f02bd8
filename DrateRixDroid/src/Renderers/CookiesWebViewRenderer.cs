using Android.Webkit;
using System;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using DrateRix.Droid.Renderers;
using DrateRix.Helpers;

using AWebView = Android.Webkit.WebView;
using FWebView = Xamarin.Forms.WebView;
using CookieManager = Android.Webkit.CookieManager;

using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CookiesWebView), typeof(CookiesWebViewRenderer))]
namespace DrateRix.Droid.Renderers
{
    /// <summary>
    /// Attaches the cookie-aware client once, for the first element only. Later element swaps keep
    /// the client built for the original element.
    /// </summary>
    public class CookiesWebViewRenderer : WebViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<FWebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)            
                Control.SetWebViewClient(new CookiesWebViewClient(CookiesWebView));
            
        }

        /// <summary>
        /// Null when Element is not a CookiesWebView. The export attribute limits this renderer to
        /// that type.
        /// </summary>
        public CookiesWebView CookiesWebView => Element as CookiesWebView;
    }

    /// <summary>
    /// Copies the element's cookies into the shared Android CookieManager when the client is built,
    /// and reports page cookies back after each load.
    /// </summary>
    class CookiesWebViewClient : WebViewClient
    {
        readonly CookiesWebView _cookiesWebView;

        internal CookiesWebViewClient(CookiesWebView cookiesWebView)
        {
            _cookiesWebView = cookiesWebView;
            // With no cookies set, the CookieManager is not touched at all. Cookies added to the
            // element after construction are never pushed.
            if (_cookiesWebView.Cookies != null)
            {
                // Reference: https://developer.xamarin.com/recipes/android/controls/webview/use_webview_cookies_in_httpwebrequest/
                CookieManager cookieManager = CookieManager.Instance;
                cookieManager.SetAcceptCookie(true);

                foreach (Cookie ck in _cookiesWebView.Cookies)
                {
                    // Each cookie is keyed by its Domain. Only name and value are passed, so path,
                    // expiry and flags are dropped.
                    cookieManager.SetCookie(ck.Domain, $"{ck.Name}={ck.Value}");
                }
            }
        }
        public override void OnPageStarted(AWebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // The base handler runs first, then the element gets the URL before the page loads.
            _cookiesWebView.OnNavigating(new CookieNavigationEventArgs { Url = url });
        }
        public override void OnPageFinished(AWebView view, string url)
        {
            // Reference: https://developer.xamarin.com/recipes/android/controls/webview/use_cookies_from_webview_in_httpwebrequest/

            string cookies = CookieManager.Instance.GetCookie(url);
            // Stays empty when the manager has no cookies for this URL. Subscribers always get a
            // collection, never null.
            CookieCollection cks = new CookieCollection();
            // Now we need to parse the cookies the webview has into
            // the CookieCollection
            string[] cookiePairs = !string.IsNullOrEmpty(cookies) ? cookies.Split(';') : new string[0];
            foreach (string cookie in cookiePairs)
            {
                string[] pair = cookie.Trim().Split('=');
                // when logging in with wordpress com, looks like we are getting a
                // "path" cookie returned, need to sanitize it. Otherwise
                // the cookie validation fails silently
                if (pair[0].Contains(":"))
                    pair[0] = pair[0].Substring(0, pair[0].IndexOf(":"));

                // Only the part after the first '=' is kept, so "a=b=c" yields Value "b"; a name
                // alone yields an empty Value.
                Cookie ck = new Cookie { Name = pair[0], Value = pair.Length > 1 ? pair[1] : "" };
                cks.Add(ck);
            }
            // Raised on every finished page, including redirects, with cookies read for that URL
            // only.
            _cookiesWebView.OnNavigated(new CookieNavigatedEventArgs { Cookies = cks, Url = url });
        }

    }
}
