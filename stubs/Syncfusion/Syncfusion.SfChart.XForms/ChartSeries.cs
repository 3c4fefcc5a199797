// Stand-in for Syncfusion's chart series (Syncfusion.SfChart.XForms): ColumnSeries and DoughnutSeries read (X, Y) points from their ItemsSource; data markers are kept as values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

        public static readonly BindableProperty XBindingPathProperty =
            BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty YBindingPathProperty =
            BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty DataMarkerProperty =
            BindableProperty.Create(nameof(DataMarker), typeof(ChartDataMarker), typeof(ChartSeries), null,
                propertyChanged: (b, o, n) =>
                {
                    if (n != null)
                    {
                        SetInheritedBindingContext((BindableObject)n, b.BindingContext);
                    }
                });

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Property path read on each item for its X value (category or number).</summary>
        public string XBindingPath
        {
            get => (string)GetValue(XBindingPathProperty);
            set => SetValue(XBindingPathProperty, value);
        }

        /// <summary>Property path read on each item for its Y value (a number).</summary>
        public string YBindingPath
        {
            get => (string)GetValue(YBindingPathProperty);
            set => SetValue(YBindingPathProperty, value);
        }

        public ChartDataMarker DataMarker
        {
            get => (ChartDataMarker)GetValue(DataMarkerProperty);
            set => SetValue(DataMarkerProperty, value);
        }

        /// <summary>The series' points: for each item of ItemsSource, its X and its Y as a double.</summary>
        public IReadOnlyList<(object X, double Y)> GetPoints()
        {
            var points = new List<(object X, double Y)>();
            if (ItemsSource == null)
            {
                return points;
            }

            foreach (var item in ItemsSource)
            {
                var y = Read(item, YBindingPath);
                points.Add((Read(item, XBindingPath), y == null ? 0d : Convert.ToDouble(y, CultureInfo.InvariantCulture)));
            }

            return points;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (DataMarker != null)
            {
                SetInheritedBindingContext(DataMarker, BindingContext);
            }
        }

        private static object Read(object item, string path)
        {
            var value = item;
            if (!string.IsNullOrEmpty(path))
            {
                foreach (var name in path.Split('.'))
                {
                    value = value?.GetType().GetProperty(name)?.GetValue(value);
                }
            }

            return value;
        }
    }

    /// <summary>One vertical bar per point.</summary>
    public class ColumnSeries : ChartSeries
    {
    }

    /// <summary>A ring with one slice per point; the slice at ExplodeIndex is pulled out.</summary>
    public class DoughnutSeries : ChartSeries
    {
        public static readonly BindableProperty ExplodeIndexProperty =
            BindableProperty.Create(nameof(ExplodeIndex), typeof(int), typeof(DoughnutSeries), -1);

        public int ExplodeIndex
        {
            get => (int)GetValue(ExplodeIndexProperty);
            set => SetValue(ExplodeIndexProperty, value);
        }
    }

    /// <summary>Whether each point shows a label, and in which style.</summary>
    public class ChartDataMarker : BindableObject
    {
        public static readonly BindableProperty ShowLabelProperty =
            BindableProperty.Create(nameof(ShowLabel), typeof(bool), typeof(ChartDataMarker), true);

        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create(nameof(LabelStyle), typeof(DataMarkerLabelStyle), typeof(ChartDataMarker), null);

        public bool ShowLabel
        {
            get => (bool)GetValue(ShowLabelProperty);
            set => SetValue(ShowLabelProperty, value);
        }

        public DataMarkerLabelStyle LabelStyle
        {
            get => (DataMarkerLabelStyle)GetValue(LabelStyleProperty);
            set => SetValue(LabelStyleProperty, value);
        }
    }

    public class DataMarkerLabelStyle : BindableObject
    {
    }
}
