/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and hides the
 * navigation bar.
 */
using RalteLix.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTelephoneVerifyPage : ContentPage
    {
        public EditTelephoneVerifyPage()
        {
            InitializeComponent();
            // The attached property only has an effect while this page is hosted inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
