using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            // The form header gives the page its heading.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
