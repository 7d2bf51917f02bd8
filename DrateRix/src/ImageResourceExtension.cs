/*
 * A XAML markup extension that turns a Source string into an ImageSource loaded from an embedded
 * resource; a null Source yields null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateRix
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            return ImageSource.FromResource(Source);
        }
    }
}
