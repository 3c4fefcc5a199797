/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML, then hides the navigation
 * bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundsByClubPage : ContentPage
    {
        public GroundsByClubPage()
        {
            InitializeComponent();

            // This only has an effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
