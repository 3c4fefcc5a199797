/*
 * Code-behind for the add-review page, which builds its XAML-compiled content and hides the
 * navigation bar when it is shown inside a NavigationPage.
 */
namespace RalteLix.Views
{
    using RalteLix.Utilities;
    using RalteLix.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddReviewPage : ContentPage
    {
        public AddReviewPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
