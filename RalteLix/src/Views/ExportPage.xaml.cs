/*
 * Code-behind for a popup page whose layout comes from XAML compiled at build time.
 */
using RalteLix.ViewModels.Modals;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportPage : PopupPage
    {
        public ExportPage()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
