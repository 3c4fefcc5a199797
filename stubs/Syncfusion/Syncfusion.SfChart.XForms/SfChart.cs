// Stand-in for Syncfusion's SfChart (Syncfusion.SfChart.XForms): keeps its Title, axes and Series; each series turns its ItemsSource into (X, Y) points through XBindingPath/YBindingPath.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// A chart without a renderer. Nothing is drawn; a host prints <see cref="Title"/> and, per
    /// series, <see cref="ChartSeries.GetPoints"/>. The chart hands its BindingContext on to its
    /// title, axes and series so that their bindings work.
    /// </summary>
    public class SfChart : View
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(ChartTitle), typeof(SfChart), null,
                propertyChanged: (b, o, n) => ((SfChart)b).Adopt((BindableObject)n));

        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null,
                propertyChanged: (b, o, n) => ((SfChart)b).Adopt((BindableObject)n));

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null,
                propertyChanged: (b, o, n) => ((SfChart)b).Adopt((BindableObject)n));

        public SfChart()
        {
            Series = new ChartSeriesCollection();
            Series.CollectionChanged += OnSeriesChanged;
        }

        public ChartTitle Title
        {
            get => (ChartTitle)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        public ChartSeriesCollection Series { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Adopt(Title);
            Adopt(PrimaryAxis);
            Adopt(SecondaryAxis);
            foreach (var series in Series)
            {
                Adopt(series);
            }
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ChartSeries series in e.NewItems)
                {
                    Adopt(series);
                }
            }
        }

        private void Adopt(BindableObject child)
        {
            if (child != null)
            {
                SetInheritedBindingContext(child, BindingContext);
            }
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartTitle), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public abstract class ChartAxis : BindableObject
    {
    }

    /// <summary>An axis whose values are categories (labels), shown in data order.</summary>
    public class CategoryAxis : ChartAxis
    {
    }

    /// <summary>An axis whose values are numbers.</summary>
    public class NumericalAxis : ChartAxis
    {
    }
}
