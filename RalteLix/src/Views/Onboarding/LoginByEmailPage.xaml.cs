/*
 * Code-behind for a login page whose layout comes from XAML compiled at build time; it builds that
 * layout and hides the navigation bar.
 */
using RalteLix.ViewModels.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace RalteLix.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginByEmailPage : ContentPage
    {
        public LoginByEmailPage()
        {
            InitializeComponent();

            // This attached setting only matters when the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);         
        }
    }
}
