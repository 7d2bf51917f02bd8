using System;
using DrateRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateRix
{
    /// <summary>
    /// Gives the AppResources text of the key in Text, in the current AppResources culture.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;

            return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
