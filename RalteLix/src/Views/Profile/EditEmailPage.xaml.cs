/*
 * Builds the compiled XAML email-editing page and hides its navigation bar when the page is
 * constructed.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditEmailPage : ContentPage
    {
       
        public EditEmailPage()
        {
            InitializeComponent();
            // The attached property takes effect only when this page is hosted inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
