/*
 * Defines a page that builds its compiled XAML layout, then hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalteLix.Converters;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusUpdatePage : ContentPage
    {
        public StatusUpdatePage()
        {
            InitializeComponent();
            // Takes effect only while this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
