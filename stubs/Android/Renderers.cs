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

// The app registers its own renderers for the other controls.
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
        internal ElementChangedEventArgs(TElement newElement) { NewElement = newElement; }

        // A renderer gets its element once, so there is no old one.
        public TElement OldElement => null;
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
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
        internal virtual AView NativeControl => this;
        AView INativeControl.NativeControl => NativeControl;

        // The phone gives each element its own renderer, once.
        public void SetElement(VisualElement element)
        {
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(Element));
            EffectUtilities.RegisterEffectControlProvider(this, null, Element);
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

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            // Unlike Xamarin.Forms, where a renderer's own OnElementChanged makes its control and
            // calls SetNativeControl, this stub makes the control here in the base and at once
            // copies every property onto it, so an override that calls base already has Control
            // set.
            Control = CreateNativeControl();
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
        }
    }

    public class EntryRenderer : EditTextRenderer<Entry>
    {
        internal override void Update(string property = null)
        {
            base.Update(property);
            // Only the text and IsPassword reach the EditText in this stub; the Xamarin.Forms
            // renderer also maps placeholder, colours, font and keyboard.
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

        /// <summary>
        /// Unlike Xamarin.Forms, which shows the picker's Title as the hint, this stub leaves the
        /// box empty when no item is selected.
        /// </summary>
        internal override void Update(string property = null)
            => Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : "";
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
            if (property == null || property == Label.TextProperty.PropertyName || property == Label.FormattedTextProperty.PropertyName)
                Control.Text = Element.FormattedText?.ToString() ?? Element.Text;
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

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl, html);

        public void LoadUrl(string url) => Control.LoadUrl(url);
    }

    /// <summary>
    /// Unlike the Xamarin.Forms NavigationRenderer, which hosts the pages and draws the toolbar,
    /// this one has an empty body and adds nothing to the base renderer.
    /// </summary>
    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
    }
}
