/*
 * Popup page whose layout comes from compiled XAML, with the navigation bar hidden when it is
 * created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace RalteLix.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchAddedPage : PopupPage
    {
        public MatchAddedPage()
        {
            // Builds the controls declared in the paired XAML.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
