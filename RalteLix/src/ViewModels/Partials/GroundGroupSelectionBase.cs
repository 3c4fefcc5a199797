/*
 * Keeps a list of grounds grouped by club, where each row shows whether the user has visited that
 * ground, and keeps those rows in step with the visits service. GroupByClub builds the groups from
 * clubs and visit summaries. The constructor subscribes one refresh handler to two message types.
 * On a full refresh the handler fetches visits off the UI thread, then re-marks every row on the
 * main thread from the fetched visits and the service's pending additions and removals. IsDirty
 * copies the service's dirty state after each message, and navigating back drops both
 * subscriptions and clears the service's batch.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Common.Utilities.Comparers;
using RalteLix.Models.Extensions;
using RalteLix.Utilities;
using System;
using System.Collections.Generic;
using RalteLix.Messages;
using RalteLix.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Prism.Navigation;
using Xamarin.Forms;
using RalteLix.Services.Interfaces;

namespace RalteLix.ViewModels.Partials
{
    public class GroundGroupSelectionBase : PrismBaseViewModel
    {
        private TinyMessageSubscriptionToken _groundVisitChangedSubscriptionToken;
        private TinyMessageSubscriptionToken _groundsVisitedChangedSubscriptionToken;

        private ObservableCollection<GroundGroup> _grounds;

        public GroundGroupSelectionBase(INavigationService navigationService,
            IAnalyticsLoggingService analyticsLoggingService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // The handler is held in a local so the GroundsVisitedChangedMessage subscription can
            // call it with a scope of All.
            Action<RefreshVisitsMessage> refreshVisits = m =>
            {
                if (m.Scope == RefreshVisitsScope.All)
                {
                    // The fetch runs on a worker thread, and the row updates go back to the main
                    // thread because Grounds and its rows are bound to the UI.
                    Task.Run(async () =>
                    {
                        var v = await Visits.Visits(false);
                        // Only ToGround visits are indexed, keyed on the visit's own GetHashCode.
                        // A row matches when its ToVisitCompact value hashes the same.
                        // ToDictionary throws if two of these visits share a hash.
                        var visitLookup = v.Where(visit => visit.VisitType == (int)VisitSummaryType.ToGround).ToDictionary(visit => visit.GetHashCode());

                        Device.BeginInvokeOnMainThread(
                            delegate
                            {
                                EvaluateIfDirty();
                                foreach (var g in Grounds)
                                {
                                    foreach (var row in g)
                                    {
                                        row.SuppressMessages = true;
                                        var targetHash = row.ToVisitCompact((int)VisitSummaryType.ToGround).GetHashCode();
                                        // A row counts as visited when the visit was fetched or is
                                        // pending addition, unless it is pending removal. For
                                        // example, a fetched visit that is also pending removal
                                        // shows as not visited.
                                        row.VisitedMatch = (visitLookup.ContainsKey(targetHash) || Visits.GetPendingAdditions().ContainsKey(targetHash)) && !Visits.GetPendingRemovals().ContainsKey(targetHash);

                                        // With no fetched visit, MatchVisitId keeps whatever value
                                        // it had before.
                                        if (visitLookup.ContainsKey(targetHash))
                                        {
                                            row.MatchVisitId = visitLookup[targetHash].Id;
                                        }

                                        // HasMatches comes only from fetched visits, so a row
                                        // visited only through a pending addition shows false.
                                        row.HasMatches = (visitLookup.ContainsKey(targetHash) && visitLookup[targetHash].HasMatches);
                                        row.SuppressMessages = false;
                                    }
                                }
                            });
                    });
                }
                else
                {
                    // Other scopes only recompute IsDirty and leave the rows as they are.
                    Device.BeginInvokeOnMainThread(delegate { EvaluateIfDirty(); });
                }
            };
            _groundVisitChangedSubscriptionToken = messaging.Subscribe(refreshVisits);
            // A ground page saves its visits itself, so its message refreshes the rows as a commit does.
            _groundsVisitedChangedSubscriptionToken = messaging.Subscribe<GroundsVisitedChangedMessage>(m => refreshVisits(new RefreshVisitsMessage { Scope = RefreshVisitsScope.All }));
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Only back navigation tears down, so a page that navigates forward keeps receiving
            // refreshes while it stays in the stack.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                Messaging.Unsubscribe(_groundVisitChangedSubscriptionToken);
                Messaging.Unsubscribe(_groundsVisitedChangedSubscriptionToken);
                Visits.BatchClear();
            }
        }

        public ObservableCollection<GroundGroup> Grounds
        {
            get
            {
                return _grounds;
            }
            set
            {
                SetProperty(ref _grounds, value);
            }
        }

        /// <summary>
        /// Union puts the current ground first and drops repeats, so a ground listed as both
        /// current and previous appears once, because both entries are the same instance from the
        /// shared lookup.
        /// </summary>
        private IEnumerable<VisitedGroundViewModel> JoinGrounds(VisitedGroundViewModel g, IEnumerable<VisitedGroundViewModel> gs)
        {
            return new VisitedGroundViewModel[] { g }.Union(gs);
        }

        /// <summary>
        /// For example, ground 12 with visit type 1 gives "12_1".
        /// </summary>
        private string GetKey(int groundId, int visitType)
        {
            return $"{groundId}_{visitType}";
        }

        /// <summary>
        /// Each club as a group of its current ground and then its former ones, the rows marked
        /// from the user's visits.
        /// </summary>
        protected ObservableCollection<GroundGroup> GroupByClub(IEnumerable<Club> clubs, IEnumerable<VisitSummary> visits)
        {
            // ToDictionary throws if two summaries share the same ground and visit type.
            var dictionaryVisits = visits.ToDictionary(x => GetKey(x.GroundId, x.VisitType));

            var userId = Authentication.CurrentUser.GetUserId();

            // Builds one row per distinct ground under BasicGroundComparer. Each row gets the ids
            // of its type 1 and type 2 visits, or null when there are none, plus whether the type
            // 1 visit has matches. Rows are keyed by GroundCode.
            var uniqueGrounds = clubs.Select(c => c.CurrentGround).Union(clubs.SelectMany(c => c.PreviousGrounds)).Distinct(new BasicGroundComparer()).Select(s => new VisitedGroundViewModel(NavigationService, Visits, userId, s, dictionaryVisits.ItemIdOrNull(GetKey(s.Id, 1)), dictionaryVisits.ItemIdOrNull(GetKey(s.Id, 2)), dictionaryVisits.ContainsKey(GetKey(s.Id,1)) && dictionaryVisits[GetKey(s.Id, 1)].HasMatches)).ToDictionary(d => d.GroundCode);

            // Rows come from the shared lookup, so a ground named by several clubs is the same row
            // object in every group that lists it.
            return clubs.Select(c => new GroundGroup(JoinGrounds(uniqueGrounds[c.CurrentGround.Id], c.PreviousGrounds.Select(pg => {
                return uniqueGrounds[pg.Id];
            })))
            {
                GroupName = c.Name
            }).ToObservableCollection();
        }

        private void EvaluateIfDirty()
        {
            // IsDirty only changes when a refresh message arrives.
            IsDirty = Visits.IsDirty();
        }

        private bool _isDirty;
        public bool IsDirty
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value);
        }
    }
}
