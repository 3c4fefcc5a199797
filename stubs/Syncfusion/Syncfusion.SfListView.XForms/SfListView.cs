// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms): keeps ItemsSource, builds a view per item through ItemTemplate (or a DataTemplateSelector), plus header and footer, and handles item taps and selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// A list without a renderer. Its Content is a StackLayout holding the header view, one view
    /// per item (in <see cref="ItemViews"/>, each with the item as BindingContext) and the footer
    /// view; the lists are rebuilt when ItemsSource, its contents or a template change. A host
    /// "taps" item i with <see cref="SendItemTapped"/>.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).Rebuild());

        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).Rebuild());

        public static readonly BindableProperty FooterTemplateProperty =
            BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).Rebuild());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfListView)b).SelectionChanged?.Invoke(b, new ItemSelectionChangedEventArgs(o, n)));

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);

        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));

        public static readonly BindableProperty HeaderSizeProperty =
            BindableProperty.Create(nameof(HeaderSize), typeof(double), typeof(SfListView), 40d);

        private readonly StackLayout _panel = new StackLayout { Spacing = 0 };
        private readonly List<View> _itemViews = new List<View>();
        private readonly List<object> _items = new List<object>();

        public SfListView()
        {
            Content = _panel;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The template of each item; a DataTemplateSelector picks one per item.</summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Built once, with the list's own BindingContext.</summary>
        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>Built once, with the list's own BindingContext.</summary>
        public DataTemplate FooterTemplate
        {
            get => (DataTemplate)GetValue(FooterTemplateProperty);
            set => SetValue(FooterTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public Thickness ItemSpacing
        {
            get => (Thickness)GetValue(ItemSpacingProperty);
            set => SetValue(ItemSpacingProperty, value);
        }

        public double HeaderSize
        {
            get => (double)GetValue(HeaderSizeProperty);
            set => SetValue(HeaderSizeProperty, value);
        }

        /// <summary>The views built for the items, in item order.</summary>
        public IReadOnlyList<View> ItemViews => _itemViews;

        /// <summary>The view built from HeaderTemplate, or null.</summary>
        public View HeaderView { get; private set; }

        /// <summary>The view built from FooterTemplate, or null.</summary>
        public View FooterView { get; private set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// What a finger's tap on item <paramref name="index"/> does: selects the item, then
        /// raises ItemTapped with it.
        /// </summary>
        public void SendItemTapped(int index)
        {
            if (!IsEnabled || index < 0 || index >= _items.Count)
            {
                return;
            }

            var item = _items[index];
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(_itemViews[index], item));
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifier)
            {
                oldNotifier.CollectionChanged -= OnCollectionChanged;
            }

            if (newSource is INotifyCollectionChanged newNotifier)
            {
                newNotifier.CollectionChanged += OnCollectionChanged;
            }

            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            _panel.Children.Clear();
            _itemViews.Clear();
            _items.Clear();

            HeaderView = Build(HeaderTemplate, null, false);
            if (HeaderView != null)
            {
                _panel.Children.Add(HeaderView);
            }

            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var view = Build(ItemTemplate, item, true) ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                _items.Add(item);
                _itemViews.Add(view);
                _panel.Children.Add(view);
            }

            FooterView = Build(FooterTemplate, null, false);
            if (FooterView != null)
            {
                _panel.Children.Add(FooterView);
            }
        }

        private View Build(DataTemplate template, object item, bool isItem)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(isItem ? item : BindingContext, this);
            }

            var content = template?.CreateContent();
            return content is ViewCell cell ? cell.View : content as View;
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(View itemView, object itemData)
        {
            ItemView = itemView;
            ItemData = itemData;
        }

        /// <summary>The view built for the tapped item.</summary>
        public View ItemView { get; }

        /// <summary>The tapped item of ItemsSource.</summary>
        public object ItemData { get; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(object oldItem, object newItem)
        {
            RemovedItems = oldItem == null ? new List<object>() : new List<object> { oldItem };
            AddedItems = newItem == null ? new List<object>() : new List<object> { newItem };
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }
}
