using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateRix.Converters
{
    /// <summary>
    /// Text wrapper converter.
    /// Word-wraps text on Windows Phone; on iOS and Android the text is returned unchanged.
    /// </summary>
    class TextWrapperConverter : IValueConverter
    {
        /// <summary>
        /// Max length for one line of text.
        /// </summary>
        private const int _lineMaxLength = 25;

        /// <summary>
        /// Breaks each line into chunks of at most 25 characters at the last space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var originalText = value as string;
            // Arguments are iOS, Android, Windows Phone, so wrapping happens only on Windows
            // Phone. Null or empty text is returned as is.
            if (string.IsNullOrEmpty(originalText) || Device.OnPlatform<bool>(true, true, false))
            {
                return originalText;
            }

            var wrappedText = new System.Text.StringBuilder();
            // Lines are trimmed, and blank lines produce no output, so they are dropped.
            foreach (var line in originalText.Split('\n'))
            {
                var text = line.Trim();
                while (text.Length > 0)
                {
                    var word = GetWordWrappedText(text, _lineMaxLength);
                    wrappedText.AppendLine(word);
                    text = text.Substring(word.Length).Trim();
                }
            }
            var resultString = wrappedText.ToString();
            // Strips the last line break that AppendLine added; blank text gives an empty string.
            return resultString.TrimEnd('\r', '\n');
        }

        /// <summary>
        /// "The quick brown fox jumps over" at 25 gives "The quick brown fox", cut at the last
        /// space, at index 19. With no space in the first 25 characters, the word is cut hard at
        /// 25.
        /// </summary>
        private static string GetWordWrappedText(string text, int length)
        {
            if (text.Length <= length)
                return text;
            var pos = text.Substring(0, length).LastIndexOf(' ');
            if (pos == -1)
                pos = length;
            return text.Substring(0, pos);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
