/*
 * Maps a request status to its status color for one-way bindings: yellow for pending, green for
 * accepted and gray for rejected.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts RequestStatus to Color.
    /// </summary>
    class RequestStatusToColorConverter : IValueConverter
    {
        /// <summary>
        /// Converts RequestStatus to Color.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null value throws.
            switch ((RequestStatus)value)
            {
                case (RequestStatus.Pending): return Color.FromHex(Constants.StatusYellowColorHex);
                case (RequestStatus.Accepted): return Color.FromHex(Constants.StatusGreenColorHex);
                case (RequestStatus.Rejected): return Color.FromHex(Constants.StatusGrayColorHex);
                // Unknown has no case here, so it returns null along with any undefined value.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
