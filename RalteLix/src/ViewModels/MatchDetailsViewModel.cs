/*
 * Shows one match, loaded by its id for a given user, and lets its owner edit or delete it.
 * OnNavigatedTo reads matchId and userId on a fresh navigation and reloads when the edit page
 * returns. LoadData fetches the visit off the UI thread and sets Match on the main thread, which
 * refreshes every derived display property at once. Deleting asks for confirmation, publishes
 * MatchDeletedMessage so lists can drop the row, then goes back.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// One match: score, clubs, ground, notes and photos. Its owner can edit or delete it from the
    /// options popup.
    /// </summary>
    public class MatchDetailsViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// Used only for the delete confirmation alert.
        /// </summary>
        private readonly IPageDialogService _dialogSvc;
        private VisitInstance _match;
        private bool _optionsVisible;

        public MatchDetailsViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            IPageDialogService pageDlgSvc,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _dialogSvc = pageDlgSvc;
            ViewImagesClickedCommand = new AsyncCommand(ViewImagesClicked);
            // Opening the popup needs no work, so the command just shows it and completes at once.
            ViewOptionsClickedCommand = new AsyncCommand(() => { OptionsVisible = true; return Task.CompletedTask; });
            EditMatchDetailsClickedCommand = new AsyncCommand(EditMatchDetailsClicked);
            DeleteMatchClickedCommand = new AsyncCommand(DeleteMatchClicked);
        }

        public ICommand ViewImagesClickedCommand { get; }
        public ICommand ViewOptionsClickedCommand { get; }
        public ICommand EditMatchDetailsClickedCommand { get; }
        public ICommand DeleteMatchClickedCommand { get; }

        public Guid MatchId { get; private set; }
        public int UserId { get; private set; }

        public VisitInstance Match
        {
            get => _match;
            private set
            {
                SetProperty(ref _match, value);
                // An empty property name tells bindings that every property changed, so the
                // read-only properties below, all derived from Match, refresh together.
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Until Match loads, these fall back to default, null or zero, so the page can bind to
        /// them straight away.
        /// </summary>
        public DateTime Date => Match?.Date ?? default;
        public string GroundName => Match?.Ground?.Name;
        public Club HomeClub => Match?.ClubHome;
        public Club VisitingClub => Match?.ClubVisiting;
        public int HomeGoals => Match?.HomeTeamGoals ?? 0;
        public int VisitorGoals => Match?.AwayTeamGoals ?? 0;
        public string Notes => Match?.Notes;
        public bool HasNotes => !string.IsNullOrEmpty(Notes);
        /// <summary>
        /// Null while Match is unset; otherwise the name of the enum member.
        /// </summary>
        public string MatchType => Match?.CompetitionType.ToString();
        public string MyPhoto => Match?.ImageUri;
        public int TotalPhotos => Match?.Photos?.Count() ?? 0;
        public bool HasPhotos => TotalPhotos > 0;
        /// <summary>
        /// The owner-only options depend on this comparison with the signed-in user.
        /// </summary>
        public bool IsMe => UserId == Authentication.CurrentUser.Id;

        public bool OptionsVisible
        {
            get => _optionsVisible;
            set => SetProperty(ref _optionsVisible, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                MatchId = parameters.GetValue<Guid>("matchId");
                // Without a userId, the match is looked up among the signed-in user's own visits.
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                LoadData();
            }
            // EditMatchPage comes back with "updatevisit" once the match is saved.
            else if (parameters.ContainsKey("updatevisit"))
            {
                LoadData();
            }

            // Logged on every arrival, returns included.
            LogScreenView("Match - Details");
        }

        private void LoadData()
        {
            IsLoading = true;
            // The fetch runs on a worker thread. Match is assigned back on the main thread because
            // its change notifications drive the bindings.
            Task.Run(async () =>
            {
                try
                {
                    var match = await Visits.VisitsInstance(UserId, MatchId);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Match = match;
                        IsLoading = false;
                    });
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    // On failure the page closes rather than showing an empty match.
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.GoBackAsync());
                }
            });
        }

        private async Task ViewImagesClicked()
        {
            // Without photos, the images page is never opened.
            if (!HasPhotos)
            {
                return;
            }

            var nav = new NavigationParameters();
            nav.Add("matchId", MatchId);
            await NavigationService.NavigateAsync("ImagesPage", nav);
        }

        private async Task EditMatchDetailsClicked()
        {
            // The popup is hidden first so it is not still showing over the next page or the
            // alert.
            OptionsVisible = false;
            var nav = new NavigationParameters();
            nav.Add("matchId", MatchId);
            await NavigationService.NavigateAsync("EditMatchPage", nav);
        }

        private async Task DeleteMatchClicked()
        {
            OptionsVisible = false;
            var result = await _dialogSvc.DisplayAlertAsync("Delete match", "Are you sure you want to delete this match?", "Delete", "Cancel");
            if (!result)
            {
                return;
            }

            // A false result leaves the page open and publishes nothing.
            if (await Visits.DeleteVisitInstance(MatchId))
            {
                // Published before going back so listening lists remove the row; the id is the
                // only data sent.
                Messaging.Publish(new MatchDeletedMessage { Id = MatchId });
                await NavigationService.GoBackAsync();
            }
        }
    }
}
