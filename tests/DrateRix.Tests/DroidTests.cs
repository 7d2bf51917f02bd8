using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DrateRix.Droid;
using DrateRix.Droid.Helpers;
using DrateRix.Helpers;
using Firebase.Messaging;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DrateRix.Tests;

// The rules the Android side rests on (issue 5): the password effect, the image service, the push
// service and the localize service.
public class DroidTests
{
    // Job 22: the effect the password entries carry (resolved by its RoutingEffect name) shows the
    // text on a touch at the right-hand drawable, masks it again on the next, and ignores touches
    // elsewhere.
    [Fact]
    public void ShowHiddenEffectTogglesMaskingOnATouchAtTheRightEdge()
    {
        Forms.Init(new MainActivity(), null);
        var entry = new Entry { IsPassword = true, Text = "Secret12" };
        entry.Effects.Add(new DrateRix.Effects.ShowHiddenEntryEffect());
        var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(entry);
        renderer.SetElement(entry);
        var control = ((EntryRenderer)renderer).Control;
        control.Right = 1080;
        bool Masked() => control.TransformationMethod != null;
        string Icon() => control.GetCompoundDrawables()[2].Name;

        Assert.True(Masked());
        Assert.Equal("show", Icon());
        Assert.False(control.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 500)));
        Assert.True(Masked());
        Assert.True(control.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 1079)));
        Assert.False(Masked());
        Assert.Equal("hide", Icon());
        Assert.True(control.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 1079)));
        Assert.True(Masked());
        Assert.Equal("show", Icon());
    }

    // Job 12: photos are scaled under the limits keeping their shape before upload; a picture
    // already within them is copied as it is; a missing one fails.
    [Fact]
    public void ImageServiceScalesLargePicturesAndCopiesSmallOnes()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        string Picture(string name, int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.CadetBlue);
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            return path;
        }
        var service = (IImageService)System.Activator.CreateInstance(typeof(MainActivity).Assembly.GetType("DrateRix.Droid.Helpers.ImageServiceDroid"));
        var large = Picture("large.jpg", 3000, 1500);
        var small = Picture("small.jpg", 500, 300);

        Assert.True(service.ResizeImage(large, Path.Combine(dir, "out", "large.jpg"), 800, 600));
        Assert.True(service.ResizeImage(small, Path.Combine(dir, "out", "small.jpg"), 800, 600));
        Assert.False(service.ResizeImage(Path.Combine(dir, "none.jpg"), Path.Combine(dir, "out", "none.jpg"), 800, 600));

        using var scaled = SKBitmap.Decode(Path.Combine(dir, "out", "large.jpg"));
        Assert.InRange(scaled.Width, 1, 800);
        Assert.InRange(scaled.Height, 1, 600);
        Assert.Equal(800, scaled.Width);
        Assert.Equal(2.0, (double)scaled.Width / scaled.Height, 2);
        Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(Path.Combine(dir, "out", "small.jpg")));
    }

    // Job 21: a pushed message becomes a notification whose intent starts MainActivity with the
    // action data; one without an id or an action type is dropped.
    [Fact]
    public void PushMessageBecomesANotificationThatOpensItsSection()
    {
        var shade = NotificationManager.Instance.Active;
        shade.Clear();

        new FirebaseService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["actionType"] = "1", ["actionData"] = "7" }));
        new FirebaseService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["id"] = "41", ["actionData"] = "7" }));
        Assert.Empty(shade);

        new FirebaseService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string>
        {
            ["id"] = "42", ["message"] = "Your receipt is due", ["actionType"] = "1", ["actionData"] = "10", ["badge"] = "3",
        }));
        var notification = Assert.Single(shade).Value;
        Assert.Equal("Your receipt is due", notification.Text);
        var intent = Assert.Single(notification.ContentIntent.Intents);
        Assert.Equal(typeof(MainActivity), intent.Component);
        Assert.Equal("10", intent.GetStringExtra("actionData"));
        Assert.Equal(3, DrateRix.Stubs.PhoneState.Badge);

        // Another one opens with its own action data; a web link without an address opens nothing.
        new FirebaseService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["id"] = "43", ["actionType"] = "1", ["actionData"] = "7" }));
        new FirebaseService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["id"] = "44", ["actionType"] = "2" }));
        Assert.Equal("7", Assert.Single(shade[43].ContentIntent.Intents).GetStringExtra("actionData"));
        Assert.Null(shade[44].ContentIntent);
    }

    // Job 22: the cookie web view reports every cookie the manager holds for a loaded page.
    [Fact]
    public void CookiesWebViewReportsEachCookieOfThePage()
    {
        var element = new CookiesWebView { Cookies = new CookieCollection { new Cookie("ECLIENTSESSION", "s1", "/", "eclient.example"), new Cookie("ec_Culture", "es-ES", "/", "eclient.example") } };
        CookieNavigatedEventArgs navigated = null;
        element.Navigated += (sender, args) => navigated = args;
        var client = (WebViewClient)System.Activator.CreateInstance(typeof(MainActivity).Assembly.GetType("DrateRix.Droid.Renderers.CookiesWebViewClient"),
            BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { element }, null);

        client.OnPageFinished(null, "http://eclient.example/DEMO/eClient/Home.mvc/Index");

        Assert.Equal(new[] { "ECLIENTSESSION=s1", "ec_Culture=es-ES" }, navigated.Cookies.Cast<Cookie>().Select(c => c.Name + "=" + c.Value));
    }

    // Job 23: the device locale maps to one of the four cultures by its language alone; any other
    // language gives Spanish.
    [Theory]
    [InlineData("en-US", "en-GB")]
    [InlineData("es-MX", "es-ES")]
    [InlineData("ca-ES", "ca-ES")]
    [InlineData("pt-BR", "pt-PT")]
    [InlineData("fr-FR", "es-ES")]
    public void LocalizeServiceMapsDeviceLocales(string device, string culture)
    {
        var before = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(device);
        try
        {
            Assert.Equal(culture, new LocalizeServiceDroid().GetCurrentCultureInfo().Name);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }
}
