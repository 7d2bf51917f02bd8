/*
 * Shows one feed item as a page whose title is the item's title and whose body is the item's
 * Description rendered as HTML in a full-size WebView.
 */
using DrateRix.Models;
using DrateRix.Views;
using DrateRix.Helpers;
using Xamarin;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public class FeedItemView : ContentPage
    {
        public FeedItemView(FeedItem item)
        {
            BindingContext = item;
            Title = item.Title;

            var webView = new WebView();
            webView.VerticalOptions = LayoutOptions.FillAndExpand;
            webView.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Description is given to the WebView as raw HTML markup, not as a URL.
            webView.Source = new HtmlWebViewSource { Html = item.Description };

            Content = webView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);
        }
    }
}
