using System.Net;
using DrateRix.Helpers;
using Xamarin.Forms;

namespace DrateRix.Views
{
    /// <summary>
    /// Shows a web page; the cookies given go with its requests, so eClient pages open in the
    /// signed-in session.
    /// </summary>
    public class WebsiteView : ContentPage
    {
        public WebsiteView(string url, string title) : this(url, title, null)
        {
        }

        public WebsiteView(string url, string title, CookieCollection cookies)
        {
            Title = title;
            Content = new CookiesWebView
            {
                Source = url,
                Cookies = cookies
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(GetType().Name);
        }
    }
}
