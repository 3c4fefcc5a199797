/*
 * Code-behind for a compiled XAML page that loads its layout and hides the navigation bar.
 */
using RalteLix.ViewModels.Subscription;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RalteLix.Views.Subscription
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSubscriptionPage : ContentPage
    {
        public EditSubscriptionPage()
        {
            InitializeComponent();
            // Only a hosting NavigationPage reads this flag, so the bar stays hidden whenever one
            // pushes this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
