/*
 * Code-behind for a Xamarin.Forms page whose constructor loads its compiled XAML, then hides the
 * navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGroundsPage : ContentPage
    {
        public AddGroundsPage()
        {
            InitializeComponent();
            // Takes effect only when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
