/*
 * Maps a receipt status to the file name of an arrow button image: orange for pending, green for
 * charged and grey for canceled.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts ReceiptStatus into a url representing a button icon
    /// </summary>
    class ReceiptStatusToButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unknown and any undefined value fall to default and return null, so no image is
            // shown, and a null value throws when unboxed.
            switch ((ReceiptStatus)value)
            {
                case ReceiptStatus.Pending: return "btn_arrow_orange.png";
                case ReceiptStatus.Charged: return "btn_arrow_green.png";
                case ReceiptStatus.Canceled: return "btn_arrow_grey.png";
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
