/*
 * Modal for searching grounds by name and handing the chosen ground back to the page that opened
 * it. The search command runs Clubs.SearchGrounds off the UI thread, then on the main thread maps
 * the results into BasicGroundViewModel items and sets DisplayNoResults. Selecting a ground goes
 * back with it under ReturnValueKey. Closing goes back with no parameters, so the opener sees no
 * result key.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Essentials;

namespace RalteLix.ViewModels.Modals
{
    public class GroundSelectionViewModel : PrismBaseViewModel
    {
        private bool _displayResults; private string _searchTerm; private List<BasicGroundViewModel> _groundResults;
        private TinyMessageSubscriptionToken _groundSelectedSubscriptionToken;
        private bool _displayNoResults;
        /// <summary>
        /// The opener must look for the result under this same key; changing the key on only one
        /// side loses the selection.
        /// </summary>
        public string ReturnValueKey { get; set; } = "selectedGround";

        public GroundSelectionViewModel(IAnalyticsLoggingService analyticsLoggingService
            , INavigationService navigationService
            , IAuthenticationService authentication
            , IUserRegionService userRegions
            , IProfileService profiles
            , IAvatarService avatars
            , IClubDataService clubs
            , IVisitsService visits
            , ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            CloseButtonClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(CloseDialog);
            GroundSelectedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand<BasicGroundViewModel>(GroundSelected);
            // SearchTerm is read when the command runs, so the latest bound text is what gets
            // searched.
            SearchCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(async () => await UpdateResults(SearchTerm));
        }

        /// <summary>
        /// vm is the tapped row passed in by the command, and it is returned as is rather than
        /// converted back into a ground model.
        /// </summary>
        private async Task GroundSelected(BasicGroundViewModel vm)
        {
            var navParms = new NavigationParameters();
            navParms.Add(ReturnValueKey, vm);
            await NavigationService.GoBackAsync(navParms);
        }

        public override void OnNavigatedTo(INavigationParameters parameters) { }
        public override void OnNavigatedFrom(INavigationParameters parameters) { }
        private async Task CloseDialog()
        {
            var navParms = new NavigationParameters();
            await NavigationService.GoBackAsync(navParms);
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
            // Task.Run moves the search off the calling thread, and the property changes are sent
            // back through MainThread because the bound UI must be updated on that thread.
            await Task.Run(async () =>
            {
                // Any exception from the search is caught and discarded, so GroundResults and
                // DisplayNoResults keep their previous values.
                try
                {
                    var grounds = await Clubs.SearchGrounds(searchTerm);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (grounds != null)
                        {
                            // Each result keeps its Name and Id, and HomeOf is copied to
                            // ClubNames.
                            GroundResults = grounds?.Select(g => new BasicGroundViewModel
                            {
                                Name = g.Name,
                                Id = g.Id,
                                ClubNames = g.HomeOf
                            })?.ToList() ?? new List<BasicGroundViewModel>();
                        }
                        else
                        {
                            // A null response empties the existing list in place instead of
                            // replacing it.
                            GroundResults?.Clear();
                        }

                        // True when no search has produced a list yet or the latest search found
                        // zero matches.
                        DisplayNoResults = GroundResults == null || GroundResults.Count == 0;
                    });
                }
                catch (Exception) { }
            });
        }

        public List<BasicGroundViewModel> GroundResults
        {
            get => _groundResults;
            set => SetProperty(ref _groundResults, value);
        }

        public System.Windows.Input.ICommand CloseButtonClickedCommand { get; }
        public System.Windows.Input.ICommand GroundSelectedCommand { get; }
        public System.Windows.Input.ICommand SearchCommand { get; }
        public bool DisplayNoResults
        {
            get => _displayNoResults;
            set => SetProperty(ref _displayNoResults, value);
        }
    }
}
