/*
 * Content page whose layout comes from compiled XAML, shown without a navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundsBySearchPage : ContentPage
    {
        public GroundsBySearchPage()
        {
            InitializeComponent();

            // Only has a visible effect when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
