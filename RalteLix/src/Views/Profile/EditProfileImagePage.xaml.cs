/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and hides the
 * navigation bar.
 */
using RalteLix.Views.Partials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]

    public partial class EditProfileImagePage : ContentPage
    {
        public EditProfileImagePage()
        {
            InitializeComponent();

            // This setting only takes effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
