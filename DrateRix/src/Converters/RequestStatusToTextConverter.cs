/*
 * Turns a request status into its localized label from the app resources; converting back is not
 * supported.
 */
using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts RequestStatus to text.
    /// </summary>
    class RequestStatusToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts RequestStatus to text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Pending uses the same resource label as the pending receipt status.
            switch ((RequestStatus)value)
            {
                case (RequestStatus.Pending): return Resources.AppResources.Pending;
                case (RequestStatus.Accepted): return Resources.AppResources.Accepted;
                case (RequestStatus.Rejected): return Resources.AppResources.Rejected;
                // Unknown has no case, so it returns null here rather than the empty string the
                // receipt text converter gives.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
