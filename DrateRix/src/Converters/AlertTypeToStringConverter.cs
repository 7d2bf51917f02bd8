/*
 * Ignores the incoming value, parameter and culture and yields an empty string for every input;
 * converting back is not supported.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using DrateRix.Enums;

namespace DrateRix.Converters
{
	class AlertTypeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
