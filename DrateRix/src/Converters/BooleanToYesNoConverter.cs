/*
 * Shows a boolean as the localized Yes or No text from AppResources, in one direction only.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DrateRix.Converters
{
	class BooleanToYesNoConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The cast throws on null or non-bool input, so only bool properties can be bound.
			return (bool)value ? Resources.AppResources.Yes : Resources.AppResources.No;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
