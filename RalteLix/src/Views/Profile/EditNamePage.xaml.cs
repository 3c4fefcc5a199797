/*
 * Code-behind for a page that loads its compiled XAML layout and hides the navigation bar.
 */
using RalteLix.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNamePage : ContentPage
    {
        public EditNamePage()
        {
            this.InitializeComponent();

            // This takes effect only when the page is shown inside a NavigationPage.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

    }
}
