using DrateRix.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Policy type to boolean converter.
    /// </summary>
    class PolicyTypeIsNotMotorConverter : IValueConverter
    {
        /// <summary>
        /// Converts PolicyType to a Boolean flag that is true when the policy is not a motor policy.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the value is null or not a PolicyType, so bind this only to a
            // non-null PolicyType. Every value except Motor, including Other, gives true.
            return (PolicyType)value != PolicyType.Motor;
        }

        /// <summary>
        /// One-way converter: the flag cannot be mapped back to a single policy type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
