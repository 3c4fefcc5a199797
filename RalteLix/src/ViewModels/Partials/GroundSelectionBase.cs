/*
 * Keeps a flat list of editable ground visit rows in step with the visits service through
 * RefreshVisitsMessage. On a full refresh it fetches visits on a worker thread, then on the main
 * thread sets each row's visited flag, visit id and editability; other scopes only refresh
 * IsDirty. Unlike the grouped version, pending additions and removals are not consulted. IsSaving
 * is a bindable flag that nothing here sets, and back navigation unsubscribes and clears the
 * service's batch.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Prism.Navigation;
using Xamarin.Forms;
using RalteLix.Services.Interfaces;

namespace RalteLix.ViewModels.Partials
{
    public class GroundSelectionBase : PrismBaseViewModel
    {
        private TinyMessageSubscriptionToken _groundVisitChangedSubscriptionToken;

        private ObservableCollection<EditableVisitViewModel> _grounds;

        public GroundSelectionBase(INavigationService navigationService,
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
                        // The lookup is keyed by GroundId, so ToDictionary throws if two ToGround
                        // visits share a ground.
                        var visitLookup = v.Where(visit => visit.VisitType == (int)VisitSummaryType.ToGround).ToDictionary(visit => visit.GroundId);

                        Device.BeginInvokeOnMainThread(
                            delegate
                            {
                                EvaluateIfDirty();
                                foreach (var g in Grounds)
                                {
                                    g.SuppressMessages = true;
                                    g.Visited = visitLookup.ContainsKey(g.GroundId);

                                    // When the ground has no visit, VisitId keeps its earlier
                                    // value.
                                    if (visitLookup.ContainsKey(g.GroundId))
                                        g.VisitId = visitLookup[g.GroundId].Id;

                                    // A row stays editable unless its visit has matches. With no
                                    // visit it is editable; with a visit whose HasMatches is true
                                    // it is locked.
                                    g.IsEditable = (!visitLookup.ContainsKey(g.GroundId) || !visitLookup[g.GroundId].HasMatches);
                                    g.SuppressMessages = false;
                                }
                            }); ;
                    });
                }
                else
                {
                    // Other scopes update only the dirty flag.
                    Device.BeginInvokeOnMainThread(delegate { EvaluateIfDirty(); });
                }
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Forward navigation keeps the subscription, so the page still refreshes after it is
            // returned to.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                Messaging.Unsubscribe(_groundVisitChangedSubscriptionToken);
                Visits.BatchClear();
            }
        }

        public ObservableCollection<EditableVisitViewModel> Grounds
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

        private bool _isSaving;
        public bool IsSaving
        {
            get => _isSaving;
            set => SetProperty(ref _isSaving, value);
        }
    }
}
