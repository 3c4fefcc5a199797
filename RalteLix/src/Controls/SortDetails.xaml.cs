/*
 * Exposes a sort order string and a click command as bindable properties that a page can bind to
 * this XAML-defined view.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortDetails : ContentView
    {
        /// <summary>
        /// Two-way mode lets a sort order changed inside the view flow back to the bound source;
        /// the default is an empty string.
        /// </summary>
        public static readonly BindableProperty SortOrderProperty =
            BindableProperty.Create(
                nameof(SortOrder),
                typeof(string),
                typeof(SortDetails),
                string.Empty,
                BindingMode.TwoWay);

        /// <summary>
        /// Starts as null, so the view has no command until one is bound or set.
        /// </summary>
        public static readonly BindableProperty SortClickedCommandProperty =
            BindableProperty.Create(
                nameof(SortClickedCommand),
                typeof(ICommand),
                typeof(SortDetails),
                null,
                BindingMode.TwoWay
            );

        public SortDetails()
        {
            InitializeComponent();
        }

        public string SortOrder
        {
            // Both accessors go through the bindable property store, so values from bindings and
            // from code share one slot.
            get => (string)GetValue(SortOrderProperty);
            set => SetValue(SortOrderProperty, value);
        }

        public ICommand SortClickedCommand
        {
            get => (ICommand)GetValue(SortClickedCommandProperty);
            set => SetValue(SortClickedCommandProperty, value);
        }
    }
}
