/*
 * A Xamarin.Forms page built from compiled XAML that hides the navigation bar when shown inside a
 * NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Subscription
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribedPage : ContentPage
    {
        #region Constructors
        public SubscribedPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion
    }
}
