/*
 * Code-behind for the edit-review page, which builds its compiled XAML layout and hides the
 * navigation bar.
 */
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReviewPage : ContentPage
    {
        public EditReviewPage()
        {
            InitializeComponent();

            // This takes effect only when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
