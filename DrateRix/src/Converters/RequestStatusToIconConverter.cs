/*
 * Maps a request status to the file name of its status icon: yellow for pending, green for
 * accepted and grey for rejected.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts RequestStatus to url representing the request status icons.
    /// </summary>
    class RequestStatusToIconConverter : IValueConverter
    {
        /// <summary>
        /// Converts RequestStatus to URL string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws on null, and Unknown or undefined values reach default and return
            // null.
            switch ((RequestStatus)value)
            {
                case RequestStatus.Pending: return "ic_request_yellow.png";
                case RequestStatus.Accepted: return "ic_request_green.png";
                case RequestStatus.Rejected: return "ic_request_grey.png";
                default: return null;
            }
        }

        /// <summary>
        /// Throws, so this converter is for one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
