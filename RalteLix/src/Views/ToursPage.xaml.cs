/*
 * Builds a Xamarin.Forms page from its compiled XAML and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalteLix.ViewModels;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToursPage : ContentPage
    {
        public ToursPage()
        {
            InitializeComponent();
            // This attached setting only has an effect when the page is shown inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
