using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// Gives TrueColour for true and FalseColour for anything else, for example a tick that turns
    /// blue once a comment can be sent. Both colours are set where the converter is declared.
    /// </summary>
    public class BoolToColourConverter : IValueConverter
    {
        public Color TrueColour { get; set; } = Color.Default;

        public Color FalseColour { get; set; } = Color.Default;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueColour : FalseColour;
        }

        /// <summary>
        /// Only TrueColour maps back to true; any other colour gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color c && c == TrueColour;
        }
    }
}
