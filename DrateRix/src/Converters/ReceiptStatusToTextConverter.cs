/*
 * Turns a receipt status into its localized label from the app resources, for one-way bindings
 * only.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts ReceiptStatus to text.
    /// </summary>
    class ReceiptStatusToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts ReceiptStatus to text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((ReceiptStatus)value)
            {
                case (ReceiptStatus.Pending): return Resources.AppResources.Pending;
                case (ReceiptStatus.Charged): return Resources.AppResources.Charged;
                case (ReceiptStatus.Canceled): return Resources.AppResources.Canceled;
                // Unknown gives an empty string, so the label stays blank without being null.
                case (ReceiptStatus.Unknown): return String.Empty;
                // Only values outside the declared members return null.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
