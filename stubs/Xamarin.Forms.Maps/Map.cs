// Stand-in for Map and Pin of Xamarin.Forms.Maps and, compiled again with BETTERMAPS, of Xamarin.Forms.BetterMaps: a map keeps its pins (built from ItemsSource through ItemTemplate) and its visible region (BetterMaps' raises MapClicked when the host taps it); nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

#if !BETTERMAPS
namespace Xamarin.Forms.Maps
#else
namespace Xamarin.Forms.BetterMaps
#endif
{
#if !BETTERMAPS
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

#endif
    public class Pin : BindableObject
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

#if !BETTERMAPS
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
#else
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(Pin), Color.Default);
#endif

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

#if !BETTERMAPS
        public PinType Type
#else
        public Color TintColor
#endif
        {
#if !BETTERMAPS
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
#else
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
#endif
        }

        public override string ToString() => $"{Label} {Position}";
    }

#if BETTERMAPS
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class MapClickedEventArgs : System.EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

#endif
    /// <summary>
    /// Keeps <see cref="Pins"/> and <see cref="VisibleRegion"/>. When ItemsSource is set (or its collection
    /// changes) the pins are rebuilt: one per item, from ItemTemplate with BindingContext = the item, or the item
    /// itself when it is a Pin and there is no template.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map),
                propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map),
                propertyChanged: (b, o, n) => ((Map)b).BuildPins());

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

#if BETTERMAPS
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        /// <summary>A region to show, as a bindable value: setting it moves the map there.</summary>
        public static readonly BindableProperty SourceMapSpanProperty =
            BindableProperty.Create(nameof(SourceMapSpan), typeof(MapSpan), typeof(Map),
                propertyChanged: (b, o, n) => { if (n is MapSpan span) ((Map)b).MoveToRegion(span); });

#endif
        public Map()
        {
        }

        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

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

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

#if BETTERMAPS
        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public MapSpan SourceMapSpan
        {
            get => (MapSpan)GetValue(SourceMapSpanProperty);
            set => SetValue(SourceMapSpanProperty, value);
        }

        /// <summary>Raised by <see cref="SendMapClicked"/>.</summary>
        public event System.EventHandler<MapClickedEventArgs> MapClicked;

#endif
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region last moved to (null until then).</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
#if BETTERMAPS
        }

        /// <summary>What a finger tap on the map at <paramref name="position"/> does: raises MapClicked.</summary>
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
#endif
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            BuildPins();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildPins();
        }

        private void BuildPins()
        {
            Pins.Clear();
            if (ItemsSource == null)
                return;

            var items = new System.Collections.Generic.List<object>();
            foreach (var item in ItemsSource)
                items.Add(item);

            foreach (var item in items)
            {
                var template = ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, this);

                Pin pin;
                if (template != null)
                {
                    pin = template.CreateContent() as Pin;
                    if (pin == null)
                        continue;
                    pin.BindingContext = item;
                }
                else
                {
                    pin = item as Pin;
                    if (pin == null)
                        continue;
                }

                Pins.Add(pin);
            }
        }
    }
}
