/*
 * Code-behind for a page whose compiled XAML is loaded at construction, with the navigation bar
 * hidden inside a NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDistanceTypePage : ContentPage
    {
        public EditDistanceTypePage()
        {
            // Builds the page from its XAML; named elements stay null until this call runs.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
