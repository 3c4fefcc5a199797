/*
 * Shows a contacts list that filters by the search box and offers an invite prompt when nothing
 * matches. The search handler swaps the list's ItemsSource between filtered results and the view
 * model's Contacts. The not-found button then asks for a number and opens an invite popup built
 * from it.
 */
using RalteLix.Sources.Popups;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using RalteLix.Views.Popups;
using Prism.Ioc;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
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
            contactsList.ItemSelected += async (o, e) => await this.Button_Request(e);
            notFound.Clicked += async (o, e) => await inviteContactPopup();
            search.TextChanged += Search_TextChanged;
            // Pressing the search button reruns the same filter as typing.
            search.SearchButtonPressed += Search_TextChanged;
        }

        private async Task inviteContactPopup()
        {
            var pageService = ContainerLocator.Container.Resolve<IPageDialogService>();
            // Input is capped at 10 characters on a telephone keyboard; a cancelled or empty reply
            // opens nothing.
            var resp = await pageService.DisplayPromptAsync("RalteLix", AppResources.txtAdd, AppResources.txtYes, AppResources.txtNo, AppResources.txtNumInvID, 10, KeyboardType.Telephone, "");
            if (!string.IsNullOrEmpty(resp))
            {
                var popup = new InvitePopUpViewModel(resp, "", "");
                // The popup is pushed without animation.
                await ContainerLocator.Container.Resolve<IPopupNavigation>()?.PushAsync(new InvitePopupView(popup), false);
            }
        }

        void Search_TextChanged(object sender, EventArgs e)
        {
            // Filtering starts from whatever the list currently shows, so successive searches
            // narrow earlier results; only an empty box brings back the full list.
            if (contactsList?.ItemsSource is IEnumerable<ContactViewModel> query && !string.IsNullOrEmpty(search.Text))
            {
                var results = query.Where((v) => search.Text.Matches(v.Contact.Name));
                // The not-found button appears only when no contact matches.
                notFound.IsVisible = results?.Any() == false;
                contactsList.ItemsSource = results;
            }
            else
            {
                // The view model's Contacts are restored whenever the search box is empty.
                if (contactsList != null)
                {
                    ContactsViewModel view = BindingContext as ContactsViewModel;
                    contactsList.ItemsSource = view.Contacts;
                }
                notFound.IsVisible = false;
                contactsList.SelectedItem = null;
            }
        }
    }
}
