/*
 * Builds the styled text block shown for a request: its title as a caption line, then reference
 * and date, each as a caption followed by a value. Values that are not a Request yield null.
 * ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using DrateRix.Models;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts a Request into FormattedString containing various parts of that Request, with different styles.
    /// </summary>
    class RequestContentsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var request = value as Request;
            if (request == null)
            {
                return null;
            }

            // Device.OnPlatform takes its values in iOS, Android, Windows Phone order, so captions
            // get the caption font attributes on iOS and Android and plain text attributes on
            // Windows Phone.
            var captionAttributes = Device.OnPlatform<FontAttributes>(Constants.DefaultCaptionFontAttributes, Constants.DefaultCaptionFontAttributes, Constants.DefaultTextFontAttributes);
            var contentAttributes = Constants.DefaultTextFontAttributes;

            // The title span has caption styling but no label. The pattern "H:mm" gives a 24-hour
            // hour with no leading zero, so nine in the morning shows as 9:05 and nine in the
            // evening as 21:05. The date and time separators follow the resource culture.
            var formattedString = new FormattedString
            {
                Spans =
                {
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}\n", request.Title), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}: ", Resources.AppResources.Reference), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}\n", request.Reference), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}: ", Resources.AppResources.Date), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
					new Span { Text = string.Format(Resources.AppResources.Culture, "{0:dd/MM/yyyy H:mm}", request.Date), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
                }
            };
            return formattedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
