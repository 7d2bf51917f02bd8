/*
 * Maps a receipt status to the file name of its status icon image: yellow for pending, green for
 * charged and grey for canceled.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts ReceiptStatus to url representing the receipt status icons.
    /// </summary>
    class ReceiptStatusToIconConverter : IValueConverter
    {
        /// <summary>
        /// Converts ReceiptStatus to URL string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null value throws.
            switch ((ReceiptStatus)value)
            {
                case ReceiptStatus.Pending: return "ic_receipt_yellow.png";
                case ReceiptStatus.Charged: return "ic_receipt_green.png";
                case ReceiptStatus.Canceled: return "ic_receipt_grey.png";
                // Unknown has no case and lands here along with any undefined value, returning
                // null so no icon is shown.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
