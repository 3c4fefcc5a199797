/*
 * Content view, compiled from its XAML, that exposes a header text and a selection command as
 * bindable properties so a page can set or bind both.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderDropDown : ContentView
    {
        public string Text
        {
            // Reads from the bindable-property store rather than a field, so binding and code
            // updates share one value; when unset it returns the empty-string default.
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand SelectClickedCommand
        {
            // Returns null until a command is set or bound.
            get => (ICommand)GetValue(SelectClickedCommandProperty);
            set => SetValue(SelectClickedCommandProperty, value);
        }
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(HeaderDropDown), string.Empty);

        public static readonly BindableProperty SelectClickedCommandProperty =
            BindableProperty.Create("SelectClickedCommand", typeof(ICommand), typeof(HeaderDropDown), null);

        public HeaderDropDown()
        {
            InitializeComponent();
        }
    }
}
