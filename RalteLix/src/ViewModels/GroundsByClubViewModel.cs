/*
 * Lists the grounds of a competition's clubs, grouped by club, and saves pending visit changes. On
 * a new navigation, OnNavigatedTo reads competitionId and competitionName from the parameters and
 * starts LoadGrounds. LoadGrounds fetches the visits and that competition's clubs on a worker
 * thread, passes both to GroupByClub and assigns the result to Grounds on the main thread.
 * SaveClickedCommand runs SaveChanges, which commits queued visit changes through the visits
 * service. On success it clears IsDirty and raises a toast that can switch to the profile tab.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Common.Utilities.Comparers;
using RalteLix.Models;
using RalteLix.Models.Extensions;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    public class GroundsByClubViewModel : GroundGroupSelectionBase
    {
        #region Services

        private IFollowsService FollowsSvc;
        private IContactsService ContactsSvc;
        private IErrorService ToastSvc;

        #endregion

        #region Collections
        Dictionary<string, VisitedGroundViewModel> GroundMatchesToRemove = new Dictionary<string, VisitedGroundViewModel>();
        Dictionary<string, VisitedGroundViewModel> GroundToursToRemove = new Dictionary<string, VisitedGroundViewModel>();
        Dictionary<string, VisitedGroundViewModel> GroundToursToAdd = new Dictionary<string, VisitedGroundViewModel>();
        Dictionary<string, VisitedGroundViewModel> GroundMatchesToAdd = new Dictionary<string, VisitedGroundViewModel>();
        #endregion

        #region Commands
        public System.Windows.Input.ICommand SaveClickedCommand { get; }
        #endregion

        #region Constructor
        public GroundsByClubViewModel(IAnalyticsLoggingService analyticsLoggingService, IErrorService toastService, IContactsService contacts, IFollowsService follows, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, TinyMessenger.ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            FollowsSvc = follows;
            ContactsSvc = contacts;
            ToastSvc = toastService;
            
            SaveClickedCommand = new AsyncCommand(SaveChanges);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Do appropriate things when navigating from this page.
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        #endregion

        #region Properties



        public int CompetitionId { get; set; }

        public string CompetitionName
        {
            get => _competitionName;
            set => SetProperty(ref _competitionName, value);
        }


        private void LoadGrounds()
        {
            try
            {
                // The try around Task.Run catches only errors raised while starting the task. A
                // failure inside the task is handled by the continuation, which clears IsLoading.
                IsLoading = true;

                // The task is not awaited, so LoadGrounds returns at once and the caller continues
                // while loading is still in progress.
                Task.Run(async () => {
                    var visits = await Visits.Visits(false);

                    // The clubs are requested for the CompetitionId set from the navigation
                    // parameters, so LoadGrounds must run after that assignment.
                    var clubs = await Clubs.Clubs(CompetitionId);

                    var groundGroups = GroupByClub(clubs, visits);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Grounds is replaced wholesale on the UI thread, together with clearing
                        // IsLoading.
                        Grounds = groundGroups;
                        IsLoading = false;
                    });
                }).ContinueWith(t =>
                {
                    // Reading t.Exception marks the fault as observed. Only IsLoading is reset, so
                    // Grounds keeps whatever it held before.
                    var error = t.Exception;
                    Device.BeginInvokeOnMainThread(() => { IsLoading = false; });
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception)
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Commits every pending visit change in one call. IsDirty is reset only after a
        /// successful commit; a failure resets IsSaving and keeps IsDirty.
        /// </summary>
        private async Task SaveChanges()
        {
            IsSaving = true;
            try
            {
                // An exception from BatchCommit propagates through the awaited Task.Run into the
                // catch below, so the success block never runs and IsDirty stays set.
                await Task.Run(async () =>
                {
                    await Visits.BatchCommit();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.IsDirty = false;
                        this.IsSaving = false;
                        // The toast's action selects the profile tab through SwitchToProfile.
                        ToastSvc.RaiseSuccess("Your grounds have been updated", "", async () => { await SwitchToProfile(); });
                    });
                });
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() => { this.IsSaving = false; });
            }
        }

        private async Task SwitchToProfile()
        {
            await NavigationService.SelectTabAsync("ProfilePage");
        }

        private string _competitionName;
        /// <summary>
        /// view analytics.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only a new navigation reads the parameters and reloads. Returning to this page keeps
            // the earlier competition and its loaded Grounds.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // A missing "competitionId" parameter gives GetValue's default, 0, which is then
                // passed to Clubs.
                CompetitionId = parameters.GetValue<int>("competitionId");
                CompetitionName = parameters.GetValue<string>("competitionName");
                LoadGrounds();
            }
            // Logged on every navigation, returns included, with the stored competition name and
            // id; the name may be null if the parameter was absent.
            LogScreenView("Browse By Club", new Dictionary<string, string>() { { "raltelix_competition_name", CompetitionName }, { "raltelix_competition_id", CompetitionId.ToString() } });
        }

        #endregion
    }
}
