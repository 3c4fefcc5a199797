// Stand-in for Xamarin.CommunityToolkit's InvertedBoolConverter (Xamarin.CommunityToolkit.Converters): true becomes false and false becomes true, both ways.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        private static bool Invert(object value)
        {
            if (value is bool b)
                return !b;
            throw new ArgumentException("InvertedBoolConverter needs a bool.", nameof(value));
        }
    }
}
