/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML layout and hides the
 * navigation bar when shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditClubPage : ContentPage
    {
        public EditClubPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
