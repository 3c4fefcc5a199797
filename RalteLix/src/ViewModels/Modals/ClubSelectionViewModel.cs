/*
 * Lets the user search clubs in a modal and hands the chosen club back to the page that opened it.
 * SearchCommand sends SearchTerm to the club data service off the main thread, then wraps each
 * result in a ClubViewModel on the main thread and updates ClubResults and DisplayNoResults. A
 * selection does not arrive through a command but as a ClubSelectedMessage on the messenger hub.
 * The subscription made in OnNavigatedTo goes back with the message sender under ReturnValueKey,
 * and OnNavigatedFrom removes that subscription. CloseButtonClickedCommand goes back without a
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RalteLix.ViewModels.Modals
{
    public class ClubSelectionViewModel : PrismBaseViewModel
    {
        private bool _displayResults;
        private string _searchTerm;
        private List<ClubViewModel> _clubResults;
        private bool _displayNoResults;
        /// <summary>
        /// Token for the ClubSelectedMessage subscription, set in OnNavigatedTo and used by
        /// UnsubscribeAllMessages to remove the handler.
        /// </summary>
        private TinyMessageSubscriptionToken _clubSelectedSubscriptionToken;
        /// <summary>
        /// Key under which the chosen club is passed back to the caller; the caller can override it
        /// with a "returnValueKey" navigation parameter.
        /// </summary>
        public string ReturnValueKey { get; set; } = "selectedClub";

        public ClubSelectionViewModel(IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            CloseButtonClickedCommand = new AsyncCommand(CloseDialog);
            SearchCommand = new AsyncCommand(async () =>
            {
                await UpdateResults(SearchTerm);
            });
        }

        private void UnsubscribeAllMessages()
        {
            try
            {
                // Any exception thrown while unsubscribing is caught and ignored, so navigating
                // away carries on.
                Messaging.Unsubscribe(_clubSelectedSubscriptionToken);
            }
            catch (Exception e) {}
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The handler reads ReturnValueKey when a message arrives, not when it subscribes, so
            // the override set below still applies. If the sender is not a ClubViewModel, the
            // value passed back is null.
            _clubSelectedSubscriptionToken = Messaging.Subscribe<ClubSelectedMessage>(async (m) =>
            {
                var navigationParams = new NavigationParameters();
                navigationParams.Add(ReturnValueKey, m.Sender as ClubViewModel);
                await NavigationService.GoBackAsync(navigationParams);
            });

            if (parameters.ContainsKey("returnValueKey"))
            {
                ReturnValueKey = parameters.GetValue<string>("returnValueKey");    
            }
            
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            UnsubscribeAllMessages();
        }

        private async Task CloseDialog()
        {
            // Going back with empty parameters means the caller finds no entry under
            // ReturnValueKey.
            var navigationParams = new NavigationParameters();
            await NavigationService.GoBackAsync(navigationParams);
        }

        public bool DisplayResults
        {
            get => _displayResults;
            set => SetProperty(ref _displayResults, value);
        }
        
        public string SearchTerm
        {
            get => _searchTerm;
            set => SetProperty(ref _searchTerm, value);
        }

        private async Task UpdateResults(string searchTerm)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // If Search throws, the catch below ignores the exception, and ClubResults and
                    // DisplayNoResults keep their previous values.
                    var clubs = await Clubs.Search(searchTerm);

                    // The ClubViewModels and the bound properties are created and set on the main
                    // thread; each item gets the messenger, the visits service and the current
                    // user's id.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (clubs != null)
                        {
                            ClubResults = clubs
                                .Select(c => new ClubViewModel(Messaging, Visits, Authentication.CurrentUser.Id, c))
                                .ToList();
                        }
                        else
                        {
                            // A null search result empties any existing list in place rather than
                            // replacing it.
                            ClubResults?.Clear();
                        }

                        // Example: three clubs give false; a null result with no earlier list
                        // gives true.
                        DisplayNoResults = ClubResults == null || ClubResults.Count == 0;
                    });
                }
                catch (Exception e)
                {
                    
                }
            });
        }
        
        public List<ClubViewModel> ClubResults
        {
            get => _clubResults;
            set => SetProperty(ref _clubResults, value);
        }
        
        public ICommand CloseButtonClickedCommand { get; }
        
        public ICommand SearchCommand { get; }

        public bool DisplayNoResults
        {
            get => _displayNoResults;
            set => SetProperty(ref _displayNoResults, value);
        }
    }
}
