using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// Gives TrueText for true and FalseText for anything else, for example "home of " for a
    /// ground that is still in use and "historic home of " for one that is not.
    /// </summary>
    public class BoolToStringConverter : IValueConverter
    {
        public string TrueText { get; set; } = string.Empty;

        public string FalseText { get; set; } = string.Empty;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueText : FalseText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string s && s == TrueText;
        }
    }
}
