using RalteLix.Common.Models.Tx;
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
    /// <summary>
    /// Same refresh scheme as GroundSelectionBase, but for grouped rows: each GroundGroup is
    /// enumerated and every item inside it is updated.
    /// </summary>
    public class GroundGroupSelectionBase : PrismBaseViewModel
    {
        private TinyMessageSubscriptionToken _groundVisitChangedSubscriptionToken;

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
            _groundVisitChangedSubscriptionToken = messaging.Subscribe<RefreshVisitsMessage>(m =>
            {
                if (m.Scope == RefreshVisitsScope.All)
                {
                    Task.Run(async () =>
                    {
                        var v = await Visits.Visits(false);
                        // Only ground visits are kept, keyed by each visit's hash code;
                        // ToDictionary throws if two of them give the same hash.
                        var visitLookup = v.Where(v_innerloop => v_innerloop.VisitType == (int)VisitSummaryType.ToGround).ToDictionary(v_innerloop => v_innerloop.GetHashCode());

                        Device.BeginInvokeOnMainThread(
                            delegate
                            {
                                EvaluateIfDirty();
                                foreach (var g in Grounds)
                                {
                                    foreach (var g_loop in g)
                                    {
                                        g_loop.SuppressMessages = true;
                                        // The row is turned into a compact ground visit so that
                                        // its hash can be matched against the keys above.
                                        var targetHash = g_loop.ToVisitCompact((int)VisitSummaryType.ToGround).GetHashCode();
                                        // A row counts as visited if the visit is saved or is a
                                        // pending addition, but a pending removal overrides both.
                                        // For example, saved plus pending removal gives false, and
                                        // unsaved plus pending addition gives true.
                                        g_loop.VisitedMatch = (visitLookup.ContainsKey(targetHash) || Visits.GetPendingAdditions().ContainsKey(targetHash)) && !Visits.GetPendingRemovals().ContainsKey(targetHash);

                                        if (visitLookup.ContainsKey(targetHash))
                                        {
                                            // MatchVisitId is only written when a saved visit
                                            // exists; otherwise the previous value stays.
                                            g_loop.MatchVisitId = visitLookup[targetHash].Id;
                                        }

                                        // HasMatches needs a saved visit, so a pending addition
                                        // alone gives false.
                                        g_loop.HasMatches = (visitLookup.ContainsKey(targetHash) && visitLookup[targetHash].HasMatches);
                                        g_loop.SuppressMessages = false;
                                    }
                                }
                            });
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(delegate { EvaluateIfDirty(); });
                }
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Teardown only on back navigation, as in GroundSelectionBase.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                Messaging.Unsubscribe(_groundVisitChangedSubscriptionToken);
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

        private void EvaluateIfDirty()
        {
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
