/*
 * Chooses the image for a request row from both its type and its status, so it takes the whole
 * Request rather than only the status.
 */
using DrateRix.Enums;
using DrateRix.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts a Request into a url representing a button icon
    /// </summary>
    class RequestStatusToButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a Request, including null, yield null.
            var request = value as Request;
            if (request == null)
            {
                return null;
            }

            // Requests of Unknown type get a state image instead of an arrow button. Both branches
            // use the same orange, green and grey colors for pending, accepted and rejected.
            if (request.Type == RequestType.Unknown)
            {
                switch (request.Status)
                {
                    case RequestStatus.Pending: return "img_state_orange.png";
                    case RequestStatus.Accepted: return "img_state_green.png";
                    case RequestStatus.Rejected: return "img_state_grey.png";
                    // In either branch, an Unknown or undefined status returns null.
                    default: return null;
                }
            }
            else
            {
                switch (request.Status)
                {
                    case RequestStatus.Pending: return "btn_arrow_orange.png";
                    case RequestStatus.Accepted: return "btn_arrow_green.png";
                    case RequestStatus.Rejected: return "btn_arrow_grey.png";
                    default: return null;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
