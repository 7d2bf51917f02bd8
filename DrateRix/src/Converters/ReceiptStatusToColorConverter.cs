/*
 * Maps a receipt status to the status color used by data-bound views, in the forward direction
 * only.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts ReceiptStatus to Color.
    /// </summary>
    class ReceiptStatusToColorConverter : IValueConverter
    {
        /// <summary>
        /// Converts ReceiptStatus to Color.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null value throws here.
            switch ((ReceiptStatus)value)
            {
                case ReceiptStatus.Pending: return Color.FromHex(Constants.StatusYellowColorHex);
                case ReceiptStatus.Charged: return Color.FromHex(Constants.StatusGreenColorHex);
                case ReceiptStatus.Canceled: return Color.FromHex(Constants.StatusGrayColorHex);
                // Unknown shares the gray of Canceled, so a receipt with an undetermined status
                // still gets a color.
                case ReceiptStatus.Unknown: return Color.FromHex(Constants.StatusGrayColorHex);
                // Only values outside the declared members reach this case, and they yield null.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so only bindings that never write back can use this converter.
            throw new NotImplementedException();
        }
    }
}
