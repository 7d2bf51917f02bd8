using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Converts language code (string) to integer (index of option in view), and backwards
    /// </summary>
    class ProfileLanguageIntegerConverter : IValueConverter
    {
        /// <summary>
        /// Returns the picker index for a language code. Any other code, or null, gives -1, which
        /// leaves no option selected.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((string)value)
            {
                case "en-GB": return 0; // en-GB -> English
                // en-US shares index 0 with en-GB, so after a round trip through ConvertBack it
                // comes back as en-GB.
                case "en-US": return 0; // en-US -> English
                case "es-ES": return 1; // es-ES -> Spanish
                case "ca-ES": return 2; // ca-ES -> Català
                case "pt-PT": return 3; // pt-PT -> Português
                default: return -1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws unless the value is a boxed int. Indexes outside 0–3 give null.
            switch ((int)value)
            {
                case 0: return "en-GB"; // en-GB
                case 1: return "es-ES"; // es-ES
                case 2: return "ca-ES"; // ca-ES
                case 3: return "pt-PT"; // pt-PT
                default: return null;
            }
        }
    }
}
