/*
 * Shows the user's favourite grounds as a sortable list. LoadData fetches them off the UI thread,
 * wraps each in a FavouriteGroundViewModel and publishes the sorted result on the main thread.
 * SortOrder is shared state: the constructor starts it at "Name A-Z", and ChangeSortClicked and
 * every reload apply it again, so a refresh keeps the user's chosen order. Removal updates the
 * list at once and calls the service in the background. A new navigation loads the list and
 * subscribes to FavouritesChangedMessage so that changes elsewhere trigger a reload, and a Back
 * navigation unsubscribes.
 */
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using TinyMessenger;
using RalteLix.Common.Models.Tx;

namespace RalteLix.ViewModels
{
    public class FavouritesViewModel : BaseSortableItemsViewModel
    {
		private IFavouritesService _favouritesService;
		private ObservableCollection<FavouriteGroundViewModel> _favourites;
        /// <summary>
        /// Holds the tokens from subscriptions made in OnNavigatedTo, so that OnNavigatedFrom can
        /// unsubscribe when the page is popped.
        /// </summary>
        List<TinyMessageSubscriptionToken> _subscriptions = new List<TinyMessageSubscriptionToken>();
        public FavouritesViewModel(IAnalyticsLoggingService analyticsLoggingService, IPageDialogService pageDlgSvc, IFavouritesService favouritesService, IContactsService contacts, IFollowsService follows, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging) : base(analyticsLoggingService, pageDlgSvc, navigationService,  authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _favouritesService = favouritesService;
            RemoveFavouriteClickedCommand = new AsyncCommand<FavouriteGroundViewModel>(RemoveFavouriteClicked);
            SortOrder = "Name A-Z";
        }

		public System.Windows.Input.ICommand RemoveFavouriteClickedCommand { get; }
		public ObservableCollection<FavouriteGroundViewModel> Favourites 
		{
			get => _favourites;
			set => SetProperty(ref _favourites, value);
		}

		private async Task RemoveFavouriteClicked(FavouriteGroundViewModel fav)
		{
			// The item leaves the list before the service call, so the UI updates at once; if the
			// service call fails the exception is swallowed and the item stays out of the list
			// until the next reload.
			Favourites.Remove(fav);
			// An empty list has nothing to sort, so the sort control is disabled.
			if(Favourites.Count == 0) CanSort = false;
			await Task.Run(async () =>
			{
				try
				{
					await _favouritesService.RemoveFavourite(fav.Id);
				}
				catch { }
			});

		}

		/// <summary>
		/// The outer try covers only the synchronous start of the background task; an exception thrown
		/// inside Task.Run is caught there and clears IsLoading on the main thread.
		/// </summary>
		protected override void LoadData(bool forceRefresh)
		{
			try
			{
				IsLoading = true;

				Task.Run(async () =>
				{
					try
					{
					var favourites = (await _favouritesService.GetFavourites()).Select(r => new FavouriteGroundViewModel(r, NavigationService)).ToObservableCollection();

					Device.BeginInvokeOnMainThread(() =>
					{
						// This sets the backing field without a change notification; ApplySort
						// then assigns the sorted copy through the property, so bindings see one
						// update that is already in SortOrder order.
						_favourites = favourites;
                        ApplySort(SortOrder);
                        CanSort = favourites.Count > 0;
						IsLoading = false;
					});
					}
					catch (Exception)
					{
						Device.BeginInvokeOnMainThread(() => IsLoading = false);
					}
				});
			}
			catch (Exception)
			{
				IsLoading = false;
			}
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
            if(parameters.GetNavigationMode() == NavigationMode.New)
            {
                LoadData(true);
                // Each FavouritesChangedMessage triggers a full reload with forceRefresh set.
                _subscriptions.Add(Messaging.Subscribe<FavouritesChangedMessage>(mvm => LoadData(true)));
            }
            base.LogScreenView("Grounds - Favourites");
        }


        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                _subscriptions.ForEach(s => Messaging.Unsubscribe(s));
            }
        }

        protected override async Task ChangeSortClicked()
        {
            var action = await PgDlgService.DisplayActionSheetAsync("Sort by:", "Cancel", "", "Name A-Z", "Name Z-A");

            // A dismissed sheet can return null or empty, and Cancel means no change; in both
            // cases the current order stays as it is.
            if (!string.IsNullOrEmpty(action) && action != "Cancel")
            {
                ApplySort(action);
            }
        }

        private void ApplySort(string action)
        {
            Favourites = Sort(Favourites, action);
            SortOrder = action;
        }

        ObservableCollection<FavouriteGroundViewModel> Sort(ObservableCollection<FavouriteGroundViewModel> favourites, string action)
        {
            switch (action)
            {
                case "Name A-Z":
                    // Example: Oval, Arena, Park become Arena, Oval, Park here, and Z-A gives
                    // Park, Oval, Arena.
                    return favourites.OrderBy(m => m.Name).ToObservableCollection();
                case "Name Z-A":
                    return favourites.OrderByDescending(m => m.Name).ToObservableCollection();
                // Any other text falls back to A-Z ordering.
                default:
                    return favourites.OrderBy(m => m.Name).ToObservableCollection();
            }
        }
    }
}
