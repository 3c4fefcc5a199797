using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// Gives the word that follows a count: Singular for exactly 1 and Plural for any other
    /// number, so "Seen 1 time" and "Seen 3 times" read correctly. A value that is not a number
    /// gives Plural.
    /// </summary>
    public class CountToSuffixConverter : IValueConverter
    {
        public string Singular { get; set; } = string.Empty;

        public string Plural { get; set; } = string.Empty;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            var isOne = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var count)
                        && count == 1d;

            return isOne ? Singular : Plural;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
