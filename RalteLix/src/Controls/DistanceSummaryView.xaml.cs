/*
 * A Xamarin.Forms content view whose XAML is compiled at build time, exposing two integer
 * distances, an icon string and a command as bindable properties so a page can bind data and
 * actions onto it.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DistanceSummaryView : ContentView
    {
        /// <summary>
        /// Each property here defaults to two-way binding and has no change callback, so setting a
        /// value runs no code in this class.
        /// </summary>
        public static readonly BindableProperty MatchesDistanceProperty =
            BindableProperty.Create(nameof(MatchesDistance), typeof(int), typeof(DistanceSummaryView), 0,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        public static readonly BindableProperty GroundsDistanceProperty =
            BindableProperty.Create(nameof(GroundsDistance), typeof(int), typeof(DistanceSummaryView), 0,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty IconUriProperty =
            BindableProperty.Create(nameof(IconUri), typeof(string), typeof(DistanceSummaryView), string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        /// <summary>
        /// Defaults to null, so no command is attached until one is bound or set.
        /// </summary>
        public static readonly BindableProperty ClickedProperty =
            BindableProperty.Create(nameof(Clicked), typeof(ICommand), typeof(DistanceSummaryView), default(ICommand),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        public DistanceSummaryView()
        {
            // Builds the child elements declared in the XAML; they do not exist before this call.
            InitializeComponent();
        }

        public string IconUri
        {
            get => (string) GetValue(IconUriProperty);

            set => SetValue(IconUriProperty, value);
        }

        public ICommand Clicked
        {
            get => (ICommand) GetValue(ClickedProperty);

            set => SetValue(ClickedProperty, value);
        }

        /// <summary>
        /// The getter's cast to int relies on the property being registered with type int.
        /// </summary>
        public int MatchesDistance
        {
            get => (int) GetValue(MatchesDistanceProperty);

            set => SetValue(MatchesDistanceProperty, value);
        }

        public int GroundsDistance
        {
            get => (int) GetValue(GroundsDistanceProperty);

            set => SetValue(GroundsDistanceProperty, value);
        }
    }
}
