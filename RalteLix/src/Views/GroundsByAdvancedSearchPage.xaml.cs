/*
 * Code-behind for a compiled XAML page that loads its layout and hides the navigation bar.
 */
using RalteLix.ViewModels.Partials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundsByAdvancedSearchPage : ContentPage
    {
        public GroundsByAdvancedSearchPage()
        {
            InitializeComponent();

            // This only takes effect when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
