/*
 * Builds a XAML-compiled page from its markup and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyEmailPage : ContentPage
    {
        public VerifyEmailPage()
        {
            InitializeComponent();
            // The bar stays hidden only while a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
