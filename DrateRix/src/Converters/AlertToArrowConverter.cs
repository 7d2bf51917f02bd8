/*
 * Chooses the trailing icon of an alert row from the alert's action type and read state, one way
 * only.
 */
using DrateRix.Enums;
using DrateRix.Models;
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DrateRix.Converters
{
	class AlertToArrowConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			var alert = value as Alert;
			if (alert == null || alert.ActionType == ActionType.None)
			{
				return null;
			}

			// Web and phone links get their own icons; every other action type falls back to the
			// list arrow. Each case returns the unread variant while Read is false.
			switch (alert.ActionType)
			{
				case ActionType.WebLink:
					return alert.Read ? "ic_world.png" : "ic_world_yellow.png";

				case ActionType.PhoneLink:
					return alert.Read ? "ic_phone.png" : "ic_phone_orange.png";

				default:
					return alert.Read ? "ic_list_arrow.png" : "ic_list_arrow_yellow.png";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
