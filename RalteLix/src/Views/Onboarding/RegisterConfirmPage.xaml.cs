/*
 * Defines a Xamarin.Forms content page built from compiled XAML and shown without a navigation
 * bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterConfirmPage : ContentPage
    {
        public RegisterConfirmPage()
        {
            InitializeComponent();
            // Takes effect only when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
