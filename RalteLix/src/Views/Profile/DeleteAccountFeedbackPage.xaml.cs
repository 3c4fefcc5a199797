/*
 * Content page whose constructor loads its compiled XAML layout and then hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountFeedbackPage : ContentPage
    {
        public DeleteAccountFeedbackPage()
        {
            InitializeComponent();
            // This only takes effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
