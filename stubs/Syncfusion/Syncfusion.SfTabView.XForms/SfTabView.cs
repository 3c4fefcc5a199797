// Stand-in for Syncfusion's SfTabView (Syncfusion.SfTabView.XForms): keeps its tabs (Items) and SelectedIndex; only the selected tab is visible.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>
    /// Tabs without a renderer. It is a Grid whose children are its <see cref="Items"/>; only the
    /// tab at <see cref="SelectedIndex"/> has IsVisible true. A host lists the tab titles and
    /// "taps" tab i with <see cref="SendItemTapped"/>.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class SfTabView : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfTabView)b).UpdateVisibility());

        /// <summary>
        /// This stub only stores the value and nothing here reads it, whereas in Syncfusion's
        /// SfTabView it sets how many tab headers are shown across the header bar at once.
        /// </summary>
        public static readonly BindableProperty VisibleHeaderCountProperty =
            BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty =
            BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfTabView), null);

        public SfTabView()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Items = new TabItemCollection();
            Items.CollectionChanged += OnItemsChanged;
            SelectionIndicatorSettings = new SelectionIndicatorSettings();
        }

        /// <summary>The tabs, in header order.</summary>
        public TabItemCollection Items { get; }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public int VisibleHeaderCount
        {
            get => (int)GetValue(VisibleHeaderCountProperty);
            set => SetValue(VisibleHeaderCountProperty, value);
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }

        /// <summary>What a finger's tap on the header of tab <paramref name="index"/> does: selects it.</summary>
        public void SendItemTapped(int index)
        {
            if (IsEnabled && index >= 0 && index < Items.Count && Items[index].IsEnabled)
            {
                SelectedIndex = index;
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            foreach (var item in Items)
            {
                Children.Add(item);
            }

            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                Items[i].IsVisible = i == SelectedIndex;
            }
        }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    /// <summary>One tab: its header <see cref="Title"/> and its <see cref="ContentView.Content"/>.</summary>
    public class SfTabItem : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), null);

        /// <summary>
        /// This stub only stores this value, like the title font size, title colour and
        /// SelectionColor below, because it draws no headers; Syncfusion's control uses these
        /// values to paint each tab's header.
        /// </summary>
        public static readonly BindableProperty TitleFontAttributesProperty =
            BindableProperty.Create(nameof(TitleFontAttributes), typeof(FontAttributes), typeof(SfTabItem), FontAttributes.None);

        public static readonly BindableProperty TitleFontSizeProperty =
            BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(SfTabItem), 14d);

        public static readonly BindableProperty TitleFontColorProperty =
            BindableProperty.Create(nameof(TitleFontColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public static readonly BindableProperty SelectionColorProperty =
            BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public FontAttributes TitleFontAttributes
        {
            get => (FontAttributes)GetValue(TitleFontAttributesProperty);
            set => SetValue(TitleFontAttributesProperty, value);
        }

        public double TitleFontSize
        {
            get => (double)GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        public Color TitleFontColor
        {
            get => (Color)GetValue(TitleFontColorProperty);
            set => SetValue(TitleFontColorProperty, value);
        }

        public Color SelectionColor
        {
            get => (Color)GetValue(SelectionColorProperty);
            set => SetValue(SelectionColorProperty, value);
        }
    }

    public enum SelectionIndicatorPosition
    {
        Bottom,
        Fill
    }

    /// <summary>How the selected tab's header is marked; kept as values.</summary>
    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public static readonly BindableProperty StrokeThicknessProperty =
            BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(SelectionIndicatorSettings), 2d);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(SelectionIndicatorPosition), typeof(SelectionIndicatorSettings), SelectionIndicatorPosition.Bottom);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public SelectionIndicatorPosition Position
        {
            get => (SelectionIndicatorPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }
    }
}
