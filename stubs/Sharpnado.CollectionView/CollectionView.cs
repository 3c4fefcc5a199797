// Stand-in for Sharpnado's CollectionView (Sharpnado.CollectionView): keeps ItemsSource, follows its collection changes and builds one view per item through ItemTemplate (a DataTemplate or DataTemplateSelector).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.CollectionView.RenderedViews")]

namespace Sharpnado.CollectionView.RenderedViews
{
    public enum CollectionViewLayout
    {
        Horizontal,
        Vertical
    }

    public enum SnapStyle
    {
        None,
        Start,
        Center
    }

    /// <summary>
    /// A layout whose children are the item views, one per item of ItemsSource, in order, each built from
    /// ItemTemplate with BindingContext = the item (a template that yields a ViewCell gives the cell's View).
    /// The views are rebuilt when ItemsSource, ItemTemplate or the source collection changes. A host reads them
    /// through <see cref="ItemViews"/> (or Children) and runs a tap with <see cref="SendTapped"/>.
    /// </summary>
    public class CollectionView : Layout<View>
    {
        private readonly List<View> _itemViews = new List<View>();

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView),
                propertyChanged: (b, o, n) => ((CollectionView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CollectionView),
                propertyChanged: (b, o, n) => ((CollectionView)b).BuildItemViews());

        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(CollectionView), 0d);

        public static readonly BindableProperty ItemWidthProperty =
            BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(CollectionView), 0d);

        public static readonly BindableProperty CollectionLayoutProperty =
            BindableProperty.Create(nameof(CollectionLayout), typeof(CollectionViewLayout), typeof(CollectionView), CollectionViewLayout.Horizontal);

        public static readonly BindableProperty SnapStyleProperty =
            BindableProperty.Create(nameof(SnapStyle), typeof(SnapStyle), typeof(CollectionView), SnapStyle.None);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(CollectionView));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public CollectionViewLayout CollectionLayout
        {
            get => (CollectionViewLayout)GetValue(CollectionLayoutProperty);
            set => SetValue(CollectionLayoutProperty, value);
        }

        public SnapStyle SnapStyle
        {
            get => (SnapStyle)GetValue(SnapStyleProperty);
            set => SetValue(SnapStyleProperty, value);
        }

        /// <summary>Run with the tapped item as parameter (see <see cref="SendTapped"/>).</summary>
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>The built item views, in the order of ItemsSource; each one's BindingContext is its item.</summary>
        public IReadOnlyList<View> ItemViews => _itemViews;

        /// <summary>What a finger tap on an item does: runs TapCommand with the item, if it can execute.</summary>
        public void SendTapped(object item)
        {
            var command = TapCommand;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            BuildItemViews();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildItemViews();
        }

        private void BuildItemViews()
        {
            _itemViews.Clear();
            Children.Clear();
            var source = ItemsSource;
            if (source == null)
                return;

            var items = new List<object>();
            foreach (var item in source)
                items.Add(item);

            foreach (var item in items)
            {
                var view = CreateItemView(item);
                if (view == null)
                    continue;
                _itemViews.Add(view);
                Children.Add(view);
            }
        }

        private View CreateItemView(object item)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);

            object content = template?.CreateContent();
            if (content == null && item is View itemView)
                content = itemView;

            View view = content as View;
            if (content is ViewCell cell)
            {
                view = cell.View;
                if (view != null)
                    cell.View = null;
            }

            if (view == null)
                return null;

            view.BindingContext = item;
            return view;
        }
    }
}
