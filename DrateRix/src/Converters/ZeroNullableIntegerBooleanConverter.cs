using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Nullable int value to boolean converter; true when the value is zero.
    /// </summary>
    class ZeroNullableIntegerBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-zero value give false. Unboxing throws if the value is a boxed type
            // other than int.
            return ((int?)value).HasValue && ((int?)value).Value == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
