using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// True when the value is a sequence with at least one item, so a strip of photos can hide
    /// while there are none. Null gives false. A sequence of another item type than T is still
    /// counted, item by item, so the type argument set in XAML does not have to match the list.
    /// </summary>
    public class IEnumerableHasItemsConverter<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable<T> typed)
                return typed.Any();

            if (value is IEnumerable items)
                return items.GetEnumerator().MoveNext();

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
