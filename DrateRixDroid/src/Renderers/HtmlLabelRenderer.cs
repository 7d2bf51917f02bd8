/*
 * Renders every Label on Android by parsing its text as HTML into formatted text each time the
 * renderer receives an element. Later text changes are not re-parsed here.
 */
using DrateRix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(HtmlLabelRenderer))]
namespace DrateRix.Droid.Renderers
{
    public class HtmlLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged( ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control !=null)
            {
                // A temporary TextView holds the parsed spans, which are then assigned to the
                // label's own native control.
                var view = new Android.Widget.TextView(Context);
                view.TextFormatted = Android.Text.Html.FromHtml(Control.Text);
                Control.TextFormatted = view.TextFormatted;
               
            }

        }
    }
}
