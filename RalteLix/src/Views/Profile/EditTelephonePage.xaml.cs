/*
 * Code-behind that builds a compiled XAML page and hides its navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTelephonePage : ContentPage
    {
        public EditTelephonePage()
        {
            InitializeComponent();
            // Only takes effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
