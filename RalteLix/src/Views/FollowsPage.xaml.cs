/*
 * Builds a Xamarin.Forms page from its compiled XAML and hides the navigation bar for it.
 */
using RalteLix.ViewModels;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowsPage : ContentPage
    {
        public FollowsPage() 
        {
            InitializeComponent();
            // This attached property only takes effect when the page is hosted inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private sealed partial class ActiveContactTemplate { internal object[] parentValues; internal FollowsPage root; }
    }
}
