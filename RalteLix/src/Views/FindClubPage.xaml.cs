/*
 * Xamarin.Forms page code-behind that builds its XAML-defined interface and hides the navigation
 * bar.
 */
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindClubPage : ContentPage
    {
        public FindClubPage()
        {
            this.InitializeComponent();
            // Takes effect only when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
