using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// Gives TrueStyle for true and FalseStyle for anything else, so a selected row or label can
    /// switch its whole look from one bound flag (for example IsSelected in the region list).
    /// </summary>
    public class BoolToStyleConverter : IValueConverter
    {
        public Style TrueStyle { get; set; }

        public Style FalseStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueStyle : FalseStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Style s && s == TrueStyle;
        }
    }
}
