/*
 * Maps a boolean alert-read flag to the image file name of the read or unread flag icon, one way
 * only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
	class AlertReadToIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The cast requires a bool value; null or any other type throws instead of falling
			// back to an icon.
			return (bool)value ? "ic_alerts_flag_read.png" : "ic_alerts_flag_unread.png";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
