/*
 * Hides the navigation bar's back button and sends the hardware back button to the bound view
 * model's command instead of the default back navigation.
 */
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMatchPage : ContentPage
    {
        public EditMatchPage ()
        {
            InitializeComponent ();
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as EditMatchPageViewModel).BackButtonClickedCommand.Execute(null);
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }
    }
}
