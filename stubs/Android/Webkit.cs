// Stand-in for Mono.Android's Android.Webkit: a WebView loading its pages over HTTP with CookieManager's cookies (DESIGN.md §3).
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public sealed class CookieManager : Java.Lang.Object
    {
        readonly CookieContainer _jar = new CookieContainer();

        public static CookieManager Instance { get; } = new CookieManager();

        static System.Uri ToUri(string url) => new System.Uri(url.Contains("://") ? url : "http://" + url.TrimStart('.'));

        // The app only ever accepts cookies, as the manager does from the start.
        public void SetAcceptCookie(bool accept) { }

        public void SetCookie(string url, string value) => _jar.SetCookies(ToUri(url), value);

        // "name=value; name2=value2" for the url's host and path, or null when there is none.
        public string GetCookie(string url)
        {
            var header = _jar.GetCookieHeader(ToUri(url));
            return header.Length == 0 ? null : header;
        }
    }

    public class WebView : ViewGroup
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        WebViewClient _client = new WebViewClient();
        int _load;

        public WebView(Context context) : base(context) { }

        public string Url { get; private set; }
        internal string Title, PageText;

        public void SetWebViewClient(WebViewClient client) { _client = client; }

        public void LoadUrl(string url) => Load(url, null);

        internal void LoadDataWithBaseURL(string baseUrl, string data) => Load(baseUrl ?? "about:blank", data);

        // Loads after the caller returns, following redirects, on the main thread as WebView does.
        async void Load(string url, string data)
        {
            var load = ++_load;
            await Task.Yield();
            if (data != null)
                _client.OnPageStarted(this, url, null);
            try
            {
                for (var hop = 0; data == null && hop < 10; hop++)
                {
                    _client.OnPageStarted(this, url, null);
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    var cookie = CookieManager.Instance.GetCookie(url);
                    if (cookie != null)
                        request.Headers.Add("Cookie", cookie);
                    using var response = await Http.SendAsync(request);
                    if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                        foreach (var c in setCookies)
                            CookieManager.Instance.SetCookie(url, c);
                    if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                        url = new System.Uri(new System.Uri(url), response.Headers.Location).ToString();
                    else
                        data = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // A failed load still ends in OnPageFinished with this page, while Android's
                // WebView also reports the failure through WebViewClient's error callbacks, which
                // this stub does not have.
                data = $"<title>Webpage not available</title>{url}: {ex.Message}";
            }
            if (load != _load)
                return;
            Url = url;
            Title = Android.Text.Html.FromHtml(Regex.Match(data ?? "", "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value).ToString();
            // Head, scripts and styles are stripped and never run, while Android's WebView
            // executes scripts and renders the page.
            var body = Regex.Replace(data ?? "", @"<(head|script|style)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            PageText = Android.Text.Html.FromHtml(body).ToString();
            _client.OnPageFinished(this, url);
        }
    }
}
