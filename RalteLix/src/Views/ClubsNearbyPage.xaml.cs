/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML layout and hides the
 * navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubsNearbyPage : ContentPage
    {
        public ClubsNearbyPage()
        {
            InitializeComponent();

            // This takes effect only while the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
