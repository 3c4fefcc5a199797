/*
 * Gives list screens a shared sort button. SortClickedCommand runs the subclass's
 * ChangeSortClicked, which can use PgDlgService to offer choices. SortOrder and CanSort are
 * bindable values that the subclass sets to show the current order and whether sorting is offered.
 * The subclass also implements LoadData.
 */
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using Prism.Services;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// Base for list screens whose items can be re-ordered. Subclasses load the items and offer
    /// the sort choices; SortOrder holds the label of the order in use.
    /// </summary>
    public abstract class BaseSortableItemsViewModel : PrismBaseViewModel
    {
        private string _sortOrder;
        private bool _canSort;

        public BaseSortableItemsViewModel(IAnalyticsLoggingService analyticsLoggingService,
                                          IPageDialogService pageDialogService,
                                          INavigationService navigationService,
                                          IAuthenticationService authentication,
                                          IUserRegionService userRegions,
                                          IProfileService profiles,
                                          IAvatarService avatars,
                                          IClubDataService clubs,
                                          IVisitsService visits,
                                          ITinyMessengerHub messaging)
                                        : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // Stored only for subclasses; this class never calls it.
            PgDlgService = pageDialogService;
            SortClickedCommand = new AsyncCommand(ChangeSortClicked);
        }

        protected IPageDialogService PgDlgService { get; }

        public ICommand SortClickedCommand { get; }

        public string SortOrder
        {
            get => _sortOrder;
            // Set by the subclass after it reorders; this class never reads it.
            set => SetProperty(ref _sortOrder, value);
        }

        public bool CanSort
        {
            get => _canSort;
            set => SetProperty(ref _canSort, value);
        }

        /// <summary>
        /// This class never calls LoadData; each subclass decides when to call it and what
        /// refreshData changes.
        /// </summary>
        protected abstract void LoadData(bool refreshData);

        /// <summary>
        /// Reached only through SortClickedCommand; each subclass applies its own orderings.
        /// </summary>
        protected abstract Task ChangeSortClicked();
    }
}
