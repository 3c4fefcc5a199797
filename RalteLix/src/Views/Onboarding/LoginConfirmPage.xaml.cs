/*
 * Code-behind for a XAML page that builds its compiled markup and hides the navigation bar.
 */
using RalteLix.ViewModels.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginConfirmPage : ContentPage
    {
        public LoginConfirmPage()
        {
            InitializeComponent();
            // Takes effect only when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
