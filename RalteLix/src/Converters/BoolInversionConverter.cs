using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// Turns true into false and false into true, both ways, so an element can show while a flag
    /// is off (for example a list that is visible while IsLoading is false). A value that is not a
    /// bool (null included) counts as false and gives true.
    /// </summary>
    public class BoolInversionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
