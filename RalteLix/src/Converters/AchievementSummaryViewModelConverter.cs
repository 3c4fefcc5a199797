using System;
using System.Globalization;
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;

namespace RalteLix.Converters
{
    /// <summary>
    /// Splits a progress bar between its two columns. The whole AchievementSummaryViewModel is
    /// bound; the parameter "false" gives the filled column's width (Current) and "true" the
    /// remaining column's width (Max - Current), both as star widths, so 40 of 92 fills 40/92 of
    /// the bar. Current is kept between 0 and Max. With nothing to achieve (Max 0 or less) the
    /// bar is empty: the filled column gets 0* and the remaining one 1*.
    /// </summary>
    public class AchievementSummaryViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var remaining = IsTrue(parameter);

            if (!(value is AchievementSummaryViewModel summary) || summary.Max <= 0)
                return new GridLength(remaining ? 1 : 0, GridUnitType.Star);

            var current = Math.Max(0, Math.Min(summary.Current, summary.Max));
            return remaining
                ? new GridLength(summary.Max - current, GridUnitType.Star)
                : new GridLength(current, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool IsTrue(object parameter)
        {
            if (parameter is bool b)
                return b;

            return bool.TryParse(parameter as string, out var parsed) && parsed;
        }
    }
}
