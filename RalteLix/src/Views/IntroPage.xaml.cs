/*
 * Builds a XAML-defined content page and hides the navigation bar that a hosting NavigationPage
 * would otherwise show above it.
 */
using RalteLix.Models;
using RalteLix.ViewModels;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroPage : ContentPage
    {
        public IntroPage()
        {
            InitializeComponent();
            // This attached property only affects the bar when the page sits inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
