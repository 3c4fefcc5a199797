/*
 * Code-behind for a XAML page that loads its compiled layout and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundsByCountryPage : ContentPage
    {
        public GroundsByCountryPage()
        {
            InitializeComponent();

            // This only has an effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
