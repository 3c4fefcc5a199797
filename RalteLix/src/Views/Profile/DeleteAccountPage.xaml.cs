/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML layout and hides the
 * navigation bar.
 */
using RalteLix.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountPage : ContentPage
    {
        public DeleteAccountPage()
        {
            InitializeComponent();

            // This attached property only takes effect when the page is shown inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
