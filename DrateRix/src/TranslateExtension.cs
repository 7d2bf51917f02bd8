using System;
using DrateRix.Resources;
using Xamarin.Forms.Xaml;

namespace DrateRix
{
    /// <summary>
    /// Gives the AppResources text of the key in Text, in the current AppResources culture.
    /// </summary>
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
