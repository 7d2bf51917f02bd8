/*
 * Picks the read or unread alert colour from Constants for a bound boolean read flag, as a one-way
 * converter.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DrateRix.Converters
{
	class AlertReadToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing cast throws on null or non-bool input, so the bound property must be a
			// bool.
			return (bool)value ? Color.FromHex(Constants.AlertReadColorHex) : Color.FromHex(Constants.AlertUnreadColorHex);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
