// Stand-in for Xamarin.Forms.Platform.Android's activity, renderers and platform effect (DESIGN.md §3).
using System;
using System.ComponentModel;
using Android.App;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using DrateRix.Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Editor), typeof(EditorRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]
[assembly: ExportRenderer(typeof(DatePicker), typeof(DatePickerRenderer))]
[assembly: ExportRenderer(typeof(Switch), typeof(SwitchRenderer))]
[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(NavigationPage), typeof(NavigationRenderer))]
[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application) => Phone.Load(application);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
            => global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    interface INativeControl
    {
        AView NativeControl { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider, INativeControl where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        internal virtual AView NativeControl => this;
        AView INativeControl.NativeControl => NativeControl;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            EffectUtilities.RegisterEffectControlProvider(this, old, Element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(NativeControl);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public TNativeView Control { get; private set; }
        internal override AView NativeControl => Control;

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            Update();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Update(e.PropertyName);
        }

        protected abstract TNativeView CreateNativeControl();

        // Copies the element's property (all of them when null) onto the native control.
        internal abstract void Update(string property = null);
    }

    // Entry and Editor: an EditText whose text goes both ways.
    public abstract class EditTextRenderer<TView> : ViewRenderer<TView, EditText> where TView : InputView
    {
        protected override EditText CreateNativeControl()
        {
            var control = new EditText(Context);
            control.AfterTextChanged += () =>
            {
                if ((Element.Text ?? "") != control.Text)
                    ((IElementController)Element).SetValueFromRenderer(InputView.TextProperty, control.Text);
            };
            return control;
        }

        internal override void Update(string property = null)
        {
            if (property == null || property == InputView.TextProperty.PropertyName)
                Control.Text = Element.Text;
            if (property == null || property == InputView.PlaceholderProperty.PropertyName)
                Control.Hint = Element.Placeholder;
        }
    }

    public class EntryRenderer : EditTextRenderer<Entry>
    {
        internal override void Update(string property = null)
        {
            base.Update(property);
            if (property == null || property == Entry.IsPasswordProperty.PropertyName)
                Control.TransformationMethod = Element.IsPassword ? PasswordTransformationMethod.Instance : null;
        }
    }

    public class EditorRenderer : EditTextRenderer<Editor>
    {
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        protected override EditText CreateNativeControl() => new EditText(Context);

        internal override void Update(string property = null)
        {
            Control.Hint = Element.Title;
            Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : "";
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        protected override EditText CreateNativeControl() => new EditText(Context);

        internal override void Update(string property = null) => Control.Text = Element.Date.ToString(Element.Format);
    }

    public class SwitchRenderer : ViewRenderer<Switch, SwitchCompat>
    {
        protected override SwitchCompat CreateNativeControl()
        {
            var control = new SwitchCompat(Context);
            control.CheckedChange += () => ((IElementController)Element).SetValueFromRenderer(Switch.IsToggledProperty, control.Checked);
            return control;
        }

        internal override void Update(string property = null) => Control.Checked = Element.IsToggled;
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        protected override TextView CreateNativeControl() => new TextView(Context);

        internal override void Update(string property = null)
        {
            if (property == null || property == Label.TextProperty.PropertyName || property == Label.FormattedTextProperty.PropertyName
                || property == Label.TextTransformProperty.PropertyName)
                Control.Text = TextTransformUtilites.GetTransformedText(Element.FormattedText?.ToString() ?? Element.Text, Element.TextTransform);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        protected override AWebView CreateNativeControl() => new AWebView(Context);

        internal override void Update(string property = null)
        {
            if (property == null || property == WebView.SourceProperty.PropertyName)
                Element.Source?.Load(this);
        }

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);

        public void LoadUrl(string url) => Control.LoadUrl(url);
    }

    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
    }
}
