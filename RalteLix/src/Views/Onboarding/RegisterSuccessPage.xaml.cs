/*
 * Builds a XAML-compiled page and hides its navigation bar when shown inside a NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterSuccessPage : ContentPage
    {
        public RegisterSuccessPage()
        {
            InitializeComponent();
            // Without this, a NavigationPage host shows its default bar above the page content.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
