/*
 * Defines a Xamarin.Forms page built from compiled XAML; its constructor loads the layout and then
 * turns off the navigation bar.
 */
using RalteLix.Common.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFriendsPage : ContentPage
    {
        public AddFriendsPage()
        {
            InitializeComponent();
            // This setting only has an effect when the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private CollectionView contactsList;

        private sealed partial class ContactTemplate { internal object[] parentValues; internal AddFriendsPage root; }
    }
}
