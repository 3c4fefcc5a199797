/*
 * Sets up a page from its compiled XAML and hides the bar that a hosting navigation stack would
 * show.
 */
using RalteLix.Controls.Shimmers;
using RalteLix.Converters;
using RalteLix.Services;
using RalteLix.ViewModels;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchesPage : ContentPage
	{
        public MatchesPage()
        {
            InitializeComponent();

            // Only takes effect when this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
