// Stand-in for Syncfusion's collection extension methods (Syncfusion.DataSource.Extensions): ForEach over any sequence and ToObservableCollection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs <paramref name="action"/> on each element, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>A new ObservableCollection holding the elements, in order.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
