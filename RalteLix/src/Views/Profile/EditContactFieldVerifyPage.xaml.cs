/*
 * Builds the page from its compiled XAML and hides the navigation bar an enclosing NavigationPage
 * would show.
 */
using RalteLix.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditContactFieldVerifyPage : ContentPage
    {
        public EditContactFieldVerifyPage()
        {
            InitializeComponent();

            // The setting is attached to this page only, so other pages on the navigation stack
            // keep their bar.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
