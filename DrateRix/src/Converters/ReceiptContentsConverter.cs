/*
 * Builds the styled text block that data-bound views show for a receipt. Convert lays out six
 * caption and value pairs as Spans of one FormattedString: receipt number, insured risk, policy,
 * company, amount and due date. Captions use the caption color and values use the text color. The
 * number and risk captions sit on their own line above the value, the others share a line with it,
 * and a blank line separates company from amount. Only the forward direction is supported.
 */
using System;
using System.Globalization;
using DrateRix.Models;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts a Receipt into FormattedString containing various parts of that Receipt, with different styles.
    /// </summary>
    class ReceiptContentsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Receipt, including null, yields null instead of throwing, so
            // the bound label shows nothing.
            var receipt = value as Receipt;
            if (receipt == null)
            {
                return null;
            }

            // Device.OnPlatform takes its values in iOS, Android, Windows Phone order, so captions
            // get the caption font attributes on iOS and Android and plain text attributes on
            // Windows Phone.
            var captionAttributes = Device.OnPlatform<FontAttributes>(Constants.DefaultCaptionFontAttributes, Constants.DefaultCaptionFontAttributes, Constants.DefaultTextFontAttributes);
            var contentAttributes = Constants.DefaultTextFontAttributes;

            // Every span is formatted with the resource culture, so the amount's decimal separator
            // follows it: an Amount of 12.5 gives "12.50 €" under en-GB and "12,50 €" under es-ES.
            // The '/' in the due-date pattern is likewise the culture's date separator. The policy
            // number goes through Hide5LastChars.GetPolicyNumber before display.
            var formattedString = new FormattedString
            {
                Spans =
                {
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}:\n", Resources.AppResources.ReceiptNumber), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}\n", receipt.ReceiptNumber), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}:\n", Resources.AppResources.InsuredRisk), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}\n", receipt.InsuredRisk), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}: ", Resources.AppResources.Policy), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}\n", Hide5LastChars.GetPolicyNumber(receipt.PolicyNumber)), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}: ", Resources.AppResources.Company), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}\n\n", receipt.Company), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0}: ", Resources.AppResources.Amount), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
                    new Span { Text = string.Format(Resources.AppResources.Culture, "{0:0.00} €\n", receipt.Amount), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) },
					new Span { Text = string.Format(Resources.AppResources.Culture, "{0}: ", Resources.AppResources.DueDate), FontAttributes = captionAttributes, ForegroundColor = Color.FromHex(Constants.DefaultCaptionColorHex) },
					new Span { Text = string.Format(Resources.AppResources.Culture, "{0:dd/MM/yyyy}", receipt.DueDate), FontAttributes = contentAttributes, ForegroundColor = Color.FromHex(Constants.DefaultTextColorHex) }
                }
            };
            return formattedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so the converter only suits bindings that never write back to the source.
            throw new NotImplementedException();
        }
    }
}
