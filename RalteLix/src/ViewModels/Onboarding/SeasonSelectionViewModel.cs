/*
 * Presents a user's seasons as a picker dialog and returns the chosen one to the page below it. On
 * a new navigation it reads the user id and fetches the seasons from the analytics service on a
 * worker thread. It orders them by end year, newest first, and on the main thread adds a
 * SeasonViewModel for each, subscribing to its Selected event. Tapping a season makes it the
 * single selected item and closes the dialog. Closing, whether by the close button or by a
 * selection, passes the selected season back under the selectedSeason key when one exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Common;
using Xamarin.CommunityToolkit.ObjectModel;
using Prism.Ioc;
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Prism.Services;
using RalteLix.Messages;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Microsoft.AppCenter.Crashes;

namespace RalteLix.ViewModels.Onboarding
{
    public class SeasonSelectionViewModel : PrismBaseViewModel, IHasCollectionViewModel
    {
        /// <summary>
        /// This service supplies the season list and is separate from the logging service held by
        /// the base class.
        /// </summary>
        private IAnalyticsService _analytics;
        /// <summary>
        /// The collection starts empty, and loading appends to this same instance rather than
        /// replacing it.
        /// </summary>
        private ObservableCollection<SeasonViewModel> _seasonOptions = new ObservableCollection<SeasonViewModel>();

        public SeasonSelectionViewModel(IAnalyticsService analytics,
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            CloseButtonClickedCommand = new AsyncCommand(CloseDialog);
            _analytics = analytics;
        }

        /// <summary>
        /// With no selection the key is left out, so the previous page receives no selectedSeason
        /// entry.
        /// </summary>
        private async Task CloseDialog()
        {
            var navParams = new NavigationParameters();
            if (SelectedSeason != null)
            {
                navParams.Add("selectedSeason", SelectedSeason);
            }

            await NavigationService.GoBackAsync(navParams);
        }

        public ObservableCollection<SeasonViewModel> SeasonOptions
        {
            get => _seasonOptions;
            set => SetProperty(ref _seasonOptions, value);
        }

        public ICommand CloseButtonClickedCommand { get; private set; }

        private async Task LoadSeasonOptions(string selectedSeason)
        {
            IsLoading = true;
            await Task.Run(async () =>
            {
                try
                {
                    var seasons = await _analytics.AvailableSeasons(UserId);

                    // Seasons with a later EndYear come first. The null-conditional leaves a null
                    // result as null instead of throwing.
                    seasons = seasons?.OrderByDescending(s => s.EndYear);

                    // Items are added on the main thread because the bound collection raises
                    // change events to the view.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        // A null result adds nothing, but IsLoading is still cleared.
                        if (seasons != null)
                        foreach (var season in seasons)
                        {
                            SeasonViewModel seasonViewModel = new SeasonViewModel(season);
                            seasonViewModel.Selected += SelectionChanged;
                            SeasonOptions.Add(seasonViewModel);
                        }
                        IsLoading = false;
                    });
                }
                catch (Exception e)
                {
                    // On failure the exception is reported and the loading flag is cleared on the
                    // main thread; any items already added stay in the list.
                    Crashes.TrackError(e);
                    await Device.InvokeOnMainThreadAsync(() => IsLoading = false);
                }
            });
        }

        /// <summary>
        /// The sender is the SeasonViewModel that raised Selected. The old selection is cleared,
        /// the sender becomes SelectedSeason, and the dialog closes at once with it.
        /// </summary>
        private void SelectionChanged(object sender, SeasonSelectedEventArgs e)
        {
            var seasonViewModel = sender as SeasonViewModel;
            if (SelectedSeason != null)
            {
                SelectedSeason.IsSelected = false;
            }
            SelectedSeason = seasonViewModel;

            CloseDialog();
        }

        /// <summary>
        /// At most one season stays flagged. Assigning a new value unflags the previous one and
        /// flags the new one, and assigning the current value again does nothing and raises no
        /// notification.
        /// </summary>
        public SeasonViewModel SelectedSeason
        {
            get => _selectedSeason;
            set
            {
                if (_selectedSeason == value)
                {
                    return;
                }

                if (_selectedSeason != null && _selectedSeason != value)
                {
                    _selectedSeason.IsSelected = false;
                }

                _selectedSeason = value;

                if (_selectedSeason != null)
                {
                    _selectedSeason.IsSelected = true;
                }
                RaisePropertyChanged(nameof(SelectedSeason));
            }
        }

        /// <summary>
        /// The view assigns itself here, which gives access to its CollectionView for scrolling.
        /// </summary>
        public IHasCollectionView View { get; set; }

        /// <summary>
        /// This does nothing until the view has attached itself through View.
        /// </summary>
        private void ScrollToItem(int index)
        {
            if (View != null)
            {
                View.CollectionView.ScrollTo(index, position: ScrollToPosition.MakeVisible, animate: false);
            }
        }

        /// <summary>
        /// This is read from the userId parameter. If the parameter is absent it stays 0, and that
        /// value is sent to AvailableSeasons.
        /// </summary>
        public int UserId { get; set; }

        private SeasonViewModel _selectedSeason;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Options load only on a new navigation. Because loading appends to SeasonOptions,
            // loading again on a back navigation would add the seasons a second time.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                string selectedSeason = string.Empty;

                if (parameters.ContainsKey("selectedSeason"))
                {
                    selectedSeason = parameters.GetValue<string>("selectedSeason");
                }

                if (parameters.ContainsKey("userId"))
                {
                    UserId = parameters.GetValue<int>("userId");
                }

                LoadSeasonOptions(selectedSeason);
            }

            LogScreenView("Select Season");
        }
    }

}
