/*
 * Turns a boolean read flag into the localized read or unread alerts label from AppResources, one
 * way only.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DrateRix.Converters
{
	class AlertReadToTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The label follows the current resource culture, and the cast throws on null or
			// non-bool input.
			return (bool)value ? Resources.AppResources.ReadAlerts : Resources.AppResources.UnreadAlerts;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
