/*
 * Builds the page from XAML, sets the popup's content template, and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchDetailsPage : ContentPage
    {
        public MatchDetailsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns popupLayout from the XAML.
            popupLayout.PopupView.ContentTemplate = CreateMatchOptionsTemplate();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
