using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// View model behind a single ground's overview page. It loads the ground and the current
    /// user's visits and matches there, along with the top reviews and photos. It lets the user
    /// switch the ground between visited-as-match and visited-as-tour, manage a favourite and open
    /// or change reviews. TinyMessenger messages from other pages keep its lists in step without a
    /// full reload.
    /// </summary>
    public class GroundOverviewViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// Assigned only at the end of LoadData's main-thread block. LogGroundStat, AddMatchClicked
        /// and AddReviewClicked read its Name, so they depend on a load having finished.
        /// </summary>
        private GroundViewModel _groundVm;
        public GroundViewModel GroundVm
        {
            get => _groundVm;
            set => SetProperty(ref _groundVm, value);
        }

        /// <summary>
        /// Raises the success and error toasts shown after returning from other pages and after
        /// SaveChanges.
        /// </summary>
        private IErrorService ToastSvc;
        /// <summary>
        /// Tokens for the data-change subscriptions made on the first visit to the page. They are
        /// released only when the page is left by going back.
        /// </summary>
        List<TinyMessageSubscriptionToken> _subscriptions = new List<TinyMessageSubscriptionToken>();

        /// <summary>
        /// Replaced wholesale by LoadMatches and changed in place by the match message handlers. It
        /// stays null until LoadMatches has run on the main thread.
        /// </summary>
        private ObservableCollection<MatchViewModel> _matches;
        public ObservableCollection<MatchViewModel> Matches
        {
            get => _matches;
            set => SetProperty(ref _matches, value);
        }

        /// <summary>
        /// Set only when LoadMatches finds at least one match. The add and delete message handlers
        /// change Matches without updating this count.
        /// </summary>
        private int _totalMatches;
        public int TotalMatches
        {
            get => _totalMatches;
            set => SetProperty(ref _totalMatches, value);
        }

        /// <summary>
        /// Turned on by ShowReviewOptions and turned off again by both EditReviewClicked and
        /// DeleteReviewClicked.
        /// </summary>
        private bool _reviewOptionsVisible;
        public bool ReviewOptionsVisible
        {
            get => _reviewOptionsVisible;
            set => SetProperty(ref _reviewOptionsVisible, value);
        }

        private bool _displayAd;
        public bool DisplayAd
        {
            get => _displayAd;
            set => SetProperty(ref _displayAd, value);
        }

        /// <summary>
        /// String forms of the visit Guids returned by the last add in SaveChanges. A failed add
        /// stores an empty string, and so does any removal.
        /// </summary>
        private string MatchVisitId, TourVisitId;
        private IReviewsService _reviewsService;
        private IPageDialogService _dialogSvc;
        private IFavouritesService _favouritesService;
        private int _totalReviews;
        private bool _isDirty = false;
        private bool _isFavourite;
        /// <summary>
        /// The clubId navigation parameter, or -1 when none was given. It is kept so that reloads
        /// triggered by messages can pass it back to LoadData.
        /// </summary>
        private int ClubId;
        /// <summary>
        /// Taken from the loaded ground rather than the navigation parameter, so it holds the
        /// resolved id even when the page was opened by club. It is 0 until a load completes.
        /// </summary>
        private int GroundId;
        /// <summary>
        /// Ids of the visits the server already holds for this ground. Null or empty means no such
        /// visit. SaveChanges parses them as Guids when removing a visit.
        /// </summary>
        private string OriginalMatchId;
        private string OriginalTourId;
        private bool _hasMatches;
        private double _rating;
        private bool _hasReviews;
        /// <summary>
        /// Set when the navigation parameters contain "InNav". BackClicked reads it to choose how
        /// to leave the page.
        /// </summary>
        public bool InNav { get; set; }
        private bool _currentUserHasReviewed;
        private bool _hasPhotos;
        private int _totalPhotos;
        private List<Photo> _photos;
        private bool _asMatch;
        private bool _asTour;
        /// <summary>
        /// Baseline the AsMatch and AsTour flags are compared against in CheckIfDirty. SaveChanges
        /// moves the baseline only for changes it applies.
        /// </summary>
        private bool OriginalVisitedAsMatch;
        private bool OriginalVisitedAsTour;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="analyticsLoggingService"></param>
        /// <param name="dialogSvc"></param>
        /// <param name="favouritesService"></param>
        /// <param name="reviewsService"></param>
        /// <param name="toastService"></param>
        /// <param name="navigationService"></param>
        /// <param name="authentication"></param>
        /// <param name="userRegions"></param>
        /// <param name="profiles"></param>
        /// <param name="avatars"></param>
        /// <param name="clubs"></param>
        /// <param name="visits"></param>
        public GroundOverviewViewModel(IAnalyticsLoggingService analyticsLoggingService, IPageDialogService dialogSvc, IFavouritesService favouritesService, IReviewsService reviewsService, IErrorService toastService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
        : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _reviewsService = reviewsService;
            _dialogSvc = dialogSvc;
            _favouritesService = favouritesService;

            // The page starts in the loading state, which only LoadData clears, on success or
            // failure.
            IsLoading = true;
            ToastSvc = toastService;

            // Each command wraps one of the async handlers below, so the views bind to the
            // commands and never call the handlers directly.
            SaveClickedCommand = new AsyncCommand(SaveChanges);
            AddMatchClickedCommand = new AsyncCommand(AddMatchClicked);
            AddReviewClickedCommand = new AsyncCommand(AddReviewClicked);
            ViewMatchesCommand = new AsyncCommand(ViewMatchesClicked);
            ViewReviewsClickedCommand = new AsyncCommand(ViewReviewsClicked);
            ViewAllImagesClickedCommand = new AsyncCommand(ViewAllImagesClicked);
            AddFavouriteClickedCommand = new AsyncCommand(AddFavouriteClicked);
            RemoveFavouriteClickedCommand = new AsyncCommand(RemoveFavouriteClicked);
            EditReviewClickedCommand = new AsyncCommand(EditReviewClicked);
            DeleteReviewClickedCommand = new AsyncCommand(DeleteReviewClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);

            // Bool representing whether we should load ads
            DisplayAd = !Authentication.CurrentUser.IsPremium;
        }

        /// <summary>
        /// Back button clicked, handle accordingly
        /// </summary>
        /// <returns></returns>
        private async Task BackClicked()
        {
            // When the page was reached with the "InNav" flag, it leaves through a relative "../"
            // navigation; otherwise it uses the service's plain go-back.
            if (InNav)
                await NavigationService.NavigateAsync("../");
            else
                await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Delete a users review. Prompt for confirmation first
        /// </summary>
        /// <returns></returns>
        private async Task DeleteReviewClicked()
        {
            // The result is true only for the "Delete" button. The options panel closes whichever
            // button is chosen.
            var option = await _dialogSvc.DisplayAlertAsync("Delete review", "Are you sure you want to delete this review?", "Delete", "Cancel");
            ReviewOptionsVisible = false;
            if (option)
                DeleteReview();
        }

        public string AdvertId => "ca-app-pub-0000000000000000/0000000000";

        /// <summary>
        /// Delete a review from the site
        /// </summary>
        private void DeleteReview()
        {
            // The row is removed locally first, so it disappears at once. The server delete runs
            // in the background; on success the reviews, photos and rating are fetched again and
            // other pages are told through ReviewsChangedMessage.
            Reviews.Remove(FocusedReviewItem);
            Task.Run(async () =>
            {
                var deleted = await _reviewsService.Delete(FocusedReviewItem.Id);
                // The follow-up work touches bound properties, so it is posted back to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (deleted)
                    {
                        LoadReviewsAndPhotos();
                        Messaging.PublishAsync(new ReviewsChangedMessage() { UserId = Authentication.CurrentUser.Id });
                    }

                });
            });
        }

        /// <summary>
        /// Edit a review by id 
        /// </summary>
        /// <returns></returns>
        private async Task EditReviewClicked()
        {
            // The user's own review id from the ground call is preferred over the focused row.
            // AddReviewClicked calls this only when CurrentUserHasReviewed is true, and that
            // implies UserReviewId has a value, so the focused row is not needed on that path.
            ReviewOptionsVisible = false;
            var nav = new NavigationParameters();
            // know it exists, but if the reviewVm is from the users current review sent in the ground call
            // then set to it.
            if (UserReviewId.HasValue)
                nav.Add("reviewId", UserReviewId.Value);
            else
                // set to the focused review item id, as we know it will already exist 
                nav.Add("reviewId", FocusedReviewItem.Id);

            // EditReviewPage receives the review id chosen above as its "reviewId" parameter.
            await NavigationService.NavigateAsync("EditReviewPage", nav);
        }

        /// <summary>
        /// Shows all reviews for a given ground
        /// </summary>
        /// <returns></returns>
        private async Task ViewReviewsClicked()
        {
            // ReviewsPage receives the resolved ground id, not the one from the navigation
            // parameters.
            var nav = new NavigationParameters();
            nav.Add("groundId", GroundId);
            await NavigationService.NavigateAsync("ReviewsPage", nav);
        }

        /// <summary>
        /// Invoked when an cell in the reviews list has its word button clicked
        /// </summary>
        /// <param name="reviewItemViewModel"></param>
        private void ShowReviewOptions(ReviewItemViewModel reviewItemViewModel)
        {
            // Stores the row whose options were opened; the edit and delete handlers act on it
            // afterwards.
            FocusedReviewItem = reviewItemViewModel;
            ReviewOptionsVisible = true;
        }

        /// <summary>
        /// Detects page navigation, useful for adding/removing subscriptions
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // First time hitting the page, set subscriptions
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Detect if we got to this page via the add matches flow or ground nav. Set flag to handle back click accordingly
                if (parameters.ContainsKey("InNav"))
                    InNav = true;

                // Setup subscriptions to track changes to data 
                #region Subscriptions

                _subscriptions.Add(Messaging.Subscribe<MatchAddedMessage>(mam => // Match was added by a user
                {
                    // The sender is cast to a MatchViewModel. Only matches at this ground are
                    // handled: an existing list gets the match appended, and an empty list
                    // triggers a full reload so that flags and counts are set from the server.
                    var match = mam.Sender as MatchViewModel;
                    // Check if its this page
                    if (match.GroundId == GroundId)
                    {
                        // The list was already loaded with more than 0 items, add it and exit
                        if (Matches.Count() > 0)
                        {
                            Matches.Add(match);
                        }
                        else
                        {
                            // Otherwise, reload from the server as this is the user's first
                            LoadData(GroundId, ClubId, false);
                        }
                    }
                }));

                // With more than one listed match, the deleted match is removed by id, and an id
                // not in the list changes nothing. With one or no matches the whole page reloads,
                // so HasMatches and the visit flags are worked out again from the server.
                _subscriptions.Add(Messaging.Subscribe<MatchDeletedMessage>(mdm => // Match was deleted by a user
                {
                    if (Matches.Count > 1)
                    {
                        var matchId = mdm.Id;
                        var matchToDelete = Matches.Where(m => m.Id == matchId).FirstOrDefault();
                        if (matchToDelete != null)
                            Matches.Remove(matchToDelete);
                    }
                    else
                        LoadData(GroundId, ClubId, false);
                }));

                // Just update this single match to be 
                _subscriptions.Add(Messaging.Subscribe<MatchUpdatedMessage>(mvm =>
                {
                    // The existing row is updated in place through ApplyChangesFrom, so the bound
                    // item refreshes without the collection being replaced.
                    var vm = mvm.Sender as MatchViewModel;
                    // Check if its this page
                    if (vm.GroundId == GroundId)
                    {
                        var oldm = Matches.Where(m => m.Id == vm.Id).FirstOrDefault();
                        if(oldm != null)
                            oldm.ApplyChangesFrom(vm);
                    }
                }));


                // Review changes for this ground refresh only the reviews, photos and rating, not
                // the visit flags or matches.
                _subscriptions.Add(Messaging.Subscribe<ReviewsChangedMessage>(mvm =>
                {
                    if(mvm.GroundId == GroundId)
                    {
                        LoadReviewsAndPhotos();
                    }
                }));

                #endregion

                // Load the ground given by the navigation parameters
                var clubId = parameters.ContainsKey("clubId") ? parameters.GetValue<int>("clubId") : -1; // click navigation parameters
                // A missing parameter becomes -1. LoadData treats any groundId of 0 or less as
                // absent, so opening the page with only clubId 12 loads the current ground of club
                // 12.
                var groundId = parameters.ContainsKey("groundId") ? parameters.GetValue<int>("groundId") : -1;

                // On the first visit, the view is logged once the load finishes; on later returns
                // the else branch below logs it again.
                LoadData(groundId, clubId, logStat: true);
            }
            else
            {
                // Pages navigating back here set these keys to ask for a confirmation toast.
                if (parameters.ContainsKey("showReviewAdded"))
                    ToastSvc.RaiseSuccess("Your review has been saved");

                if (parameters.ContainsKey("showMatchAdded"))
                    ToastSvc.RaiseSuccess("Your match has been saved");

                // Returning to the page logs another view, but only once GroundVm has been loaded.
                if (GroundVm != null)
                    LogGroundStat();
            }

            // Unlike the tokens in _subscriptions, this subscription is made on every arrival and
            // dropped on every departure. Review-option taps are therefore handled only while this
            // page is showing.
            _reviewSubscription = Messaging.Subscribe<ReviewItemOptionsMessage>(m =>
            {
                ShowReviewOptions(m.Sender as ReviewItemViewModel);
            });

            // The base class is called last, after the subscriptions and the load are set up.
            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Unsubs from all subscriptions when navigating back from the page
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Navigating back from this page, Unsub from all subscriptions
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                _subscriptions.ForEach(s => Messaging.Unsubscribe(s));
            // The data subscriptions are released only when going back, so the page keeps
            // receiving match and review changes while pages pushed on top of it, such as
            // AddMatchPage, are open.
            Messaging.Unsubscribe(_reviewSubscription);
        }

        /// <summary>
        /// Total number of reviews for the ground from ItemsTotal, which can exceed the five rows
        /// shown in Reviews.
        /// </summary>
        public int TotalReviews
        {
            get => _totalReviews;
            set => SetProperty(ref _totalReviews, value);
        }

        /// <summary>
        /// Bound to the save action, which sends the AsMatch and AsTour changes to the server.
        /// </summary>
        public ICommand SaveClickedCommand { get; }
        public ICommand AddMatchClickedCommand { get; }
        public ICommand AddReviewClickedCommand { get; }

        #region Ground Type Switches
        /// <summary>
        /// True when AsMatch or AsTour differs from its baseline. SaveChanges reads it to decide
        /// whether to call the server and which toast to show.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value);
        }
        #endregion

        #region Favourites
        /// <summary>
        /// Loaded from the ground's IsBookmarked value, or false when that is null. The favourite
        /// handlers change it only after the service confirms.
        /// </summary>
        public bool IsFavourite
        {
            get => _isFavourite;
            set => SetProperty(ref _isFavourite, value);
        }
        #endregion

        #region Matches
        /// <summary>
        /// Set both by LoadData, from the visit summary, and by LoadMatches, from the fetched list;
        /// whichever runs last wins.
        /// </summary>
        public bool HasMatches
        {
            get => _hasMatches;
            set => SetProperty(ref _hasMatches, value);
        }
        /// <summary>
        /// Matches for a user, filter by date descending
        /// </summary>
        private void LoadMatches()
        {
            // Reads GroundId, so it is only started after LoadData has assigned it. Any exception
            // is caught and ignored, which leaves Matches as it was.
            Task.Run(async () =>
            {
                try
                {
                    var visits = await Visits.VisitsInstancesByGround(Authentication.CurrentUser.Id, GroundId);
                    // Newest first. The Select is deferred, so the MatchViewModel objects are
                    // created when ToObservableCollection runs on the main thread.
                    var matches = visits.OrderByDescending(d => d.Date)
                                        .Select(vi => new MatchViewModel(vi, NavigationService));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Matches = matches.ToObservableCollection();
                        // When matches exist, the visit counts as a match visit, and both the flag
                        // and its baseline are set true.
                        if (Matches.Count > 0)
                        {
                            HasMatches = true;
                            TotalMatches = Matches.Count();
                            AsMatch = true;
                            OriginalVisitedAsMatch = true;
                            // Any non-empty value makes SaveChanges treat a match visit as already
                            // present, so ticking AsMatch does not add another one. A visit id that
                            // LoadData found is kept, as removing the visit needs it.
                            if (string.IsNullOrEmpty(OriginalMatchId))
                                OriginalMatchId = "placeholder";
                            // The AsMatch setter ran CheckIfDirty before the baseline was updated.
                            // Checking again now that both are true clears any dirty state that
                            // step produced.
                            CheckIfDirty();
                        }

                        else
                            HasMatches = false;
                    });


                }
                catch { }

            });
        }
        #endregion

        #region Reviews
        /// <summary>
        /// Average rating taken from the ground call and refreshed whenever reviews change.
        /// </summary>
        public double Rating
        {
            get => _rating;
            set => SetProperty(ref _rating, value);
        }

        public bool HasReviews
        {
            get => _hasReviews;
            set => SetProperty(ref _hasReviews, value);
        }

        /// <summary>
        /// True only when the ground call returned a review id that is neither null nor Guid.Empty.
        /// </summary>
        public bool CurrentUserHasReviewed
        {
            get => _currentUserHasReviewed;
            set => SetProperty(ref _currentUserHasReviewed, value);
        }
        public bool HasPhotos
        {
            get => _hasPhotos;
            set => SetProperty(ref _hasPhotos, value);
        }

        public int TotalPhotos
        {
            get => _totalPhotos;
            set => SetProperty(ref _totalPhotos, value);
        }

        /// <summary>
        /// Summary photos from the ground call; an empty list when none are returned, so HasPhotos
        /// can always read Count.
        /// </summary>
        public List<Photo> Photos
        {
            get => _photos;
            set => SetProperty(ref _photos, value);
        }

        /// <summary>
        /// Load reviews and photos for a ground, for updates to rating 
        /// </summary>
        private void LoadReviewsAndPhotos()
        {
            // Fetches the ground again by GroundId and rebuilds only the review, photo and rating
            // fields that LoadData sets. Favourites, visits and GroundVm are left alone, and any
            // failure leaves the current values in place.
            Task.Run(async () =>
            {
                try
                {
                    var ground = await Clubs.Ground(GroundId);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // At most five rows are built. For example, seven returned items give five
                        // rows, while TotalReviews shows 7.
                        Reviews = ground.TopReviews?.Items?.Select(i => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, i, true, false))
                                                       .Take(5) // safeguard, if current logic isnt in place to limit to 5 reviews 
                                                       .ToObservableCollection() ?? new ObservableCollection<ReviewItemViewModel>();
                        // Only the last row hides its separator; an empty list has nothing to
                        // change.
                        if (Reviews != null && Reviews.Count > 0)
                            Reviews.Last().ShowSeperator = false;

                        Photos = ground.SummaryPhotos?.ToList() ?? new List<Photo>();
                        HasPhotos = Photos.Count > 0;

                        Rating = ground.Rating;
                        // The raw id is kept in UserReviewId even when it is Guid.Empty, but such
                        // an id does not count as a review here.
                        CurrentUserHasReviewed = ground.UsersReviewId.HasValue && ground.UsersReviewId != Guid.Empty;
                        UserReviewId = ground.UsersReviewId;
                        TotalReviews = ground.TopReviews?.ItemsTotal ?? 0;
                        HasReviews = TotalReviews > 0;
                        TotalPhotos = ground.TotalPhotos;
                    });
                }
                catch (Exception ex)
                {

                }
            });
        }

        /// <summary>
        /// Helper property for if the user has reviewed before we know the currentuser already contains a review (from ground call)
        /// </summary>
        public Guid? UserReviewId { get; set; }
        #endregion

        #region Query/load data

        /// <summary>
        /// Load either from a deep dive (push notification) or nav to this page
        /// The reviews WILL already be loaded for the ground regardless
        /// </summary>
        private void LoadData(int groundId, int clubId, bool logStat = false)
        {
            // IsLoading is set on the calling thread before the background work starts; both
            // outcomes below clear it on the main thread.
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    // First try and load the current ground at this club from the ground currents call
                    Ground ground;
                    // A positive groundId loads that ground; otherwise the club's current ground
                    // is requested by clubId.
                    if (groundId > 0)
                        ground = await Clubs.Ground(groundId);
                    else
                        ground = await Clubs.CurrentGround(clubId);


                    // The resolved ids are stored before LoadMatches starts, because it reads
                    // GroundId.
                    GroundId = ground.Id;
                    ClubId = clubId;

                    // Load current users visits here
                    var visits = await Visits.Visits(false);

                    // Runs in parallel with the rest of this load, and its main-thread update may
                    // land before or after the block below.
                    LoadMatches();

                    // All bound properties are set on the main thread. GroundVm and IsLoading come
                    // last, so the page appears only once every field is filled.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Reviews = ground.TopReviews?.Items?.Select(i => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, i, true, false))
                                                           .Take(5)
                                                           .ToObservableCollection() ?? new ObservableCollection<ReviewItemViewModel>();
                        if (Reviews != null && Reviews.Count > 0)
                            Reviews.Last().ShowSeperator = false;

                        Photos = ground.SummaryPhotos?.ToList() ?? new List<Photo>();
                        HasPhotos = Photos.Count > 0;

                        Rating = ground.Rating;
                        CurrentUserHasReviewed = ground.UsersReviewId.HasValue && ground.UsersReviewId != Guid.Empty;
                        UserReviewId = ground.UsersReviewId;
                        TotalReviews = ground.TopReviews?.ItemsTotal ?? 0;
                        HasReviews = TotalReviews > 0;
                        TotalPhotos = ground.TotalPhotos;
                        IsFavourite = ground.IsBookmarked ?? false;

                        // Visit type 1 is a match and 2 is a tour, as in ApplyUpdatesToServer. The
                        // first match visit at this ground supplies the id and the HasMatches
                        // flag.
                        var currentMatch = visits.Where(vs => vs.GroundId == ground.Id && vs.VisitType == 1).FirstOrDefault();
                        if (currentMatch != null)
                        {
                            OriginalMatchId = currentMatch.Id.ToString();
                            HasMatches = currentMatch.HasMatches;
                        }

                        // Null when the user has no tour visit at this ground.
                        OriginalTourId = visits.Where(vs => vs.GroundId == ground.Id && vs.VisitType == 2).Select(vs => vs.Id.ToString()).FirstOrDefault();

                        // The baseline is set before AsMatch and AsTour, so the CheckIfDirty calls
                        // in their setters compare equal values and the page opens clean.
                        OriginalVisitedAsMatch = OriginalMatchId != null;
                        OriginalVisitedAsTour = OriginalTourId != null;

                        MatchVisitId = OriginalMatchId == null ? null : OriginalMatchId.ToString();
                        TourVisitId = OriginalTourId == null ? null : OriginalTourId.ToString();

                        AsMatch = OriginalVisitedAsMatch;
                        AsTour = OriginalVisitedAsTour;

                        // Created only after all other fields are set; LogGroundStat below needs
                        // it.
                        GroundVm = new GroundViewModel(ground);
                        IsLoading = false;

                        if (logStat)
                            LogGroundStat();
                    });

                }
                catch (Exception ex)
                {
                    // The error goes to App Center crash reporting, and the loading state is
                    // cleared so the page leaves it even when nothing loaded.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });

        }

        /// <summary>
        /// Log stat of a ground being viewed
        /// </summary>
        private void LogGroundStat()
        {
            // Needs GroundVm to be non-null; both callers ensure that by checking it or by running
            // after it is set.
            LogScreenView("Ground", new Dictionary<string, string>
            {
                { "raltelix_ground_name", GroundVm.Name },
                { "raltelix_ground_id", GroundVm.Id.ToString() }
            });
        }
        #endregion

        #region Visited grounds flags

        /// <summary>
        /// Every change recomputes IsDirty, including changes made in code by the load methods.
        /// </summary>
        public bool AsMatch
        {
            get => _asMatch;
            set
            {
                SetProperty(ref _asMatch, value);
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Same as AsMatch: each set, whether from the user or from code, recomputes IsDirty.
        /// </summary>
        public bool AsTour
        {
            get
            {
                return _asTour;
            }
            set
            {
                SetProperty(ref _asTour, value);
                CheckIfDirty();
            }
        }

        /// <summary>
        /// For example, a match-only ground has baselines match true and tour false. Ticking AsTour
        /// makes the page dirty, and unticking it makes it clean again.
        /// </summary>
        private void CheckIfDirty()
        {
            if (AsTour != OriginalVisitedAsTour ||
                AsMatch != OriginalVisitedAsMatch)
                IsDirty = true;
            else
                IsDirty = false;
        }
        #endregion

        /// <summary>
        /// Starts as an empty collection, so bindings have a list before the first load. Loads
        /// replace it; DeleteReview removes from it in place.
        /// </summary>
        private ObservableCollection<ReviewItemViewModel> _reviews = new ObservableCollection<ReviewItemViewModel>();

        public ObservableCollection<ReviewItemViewModel> Reviews
        {
            get => _reviews; set => SetProperty(ref _reviews, value);
        }

        /// <summary>
        /// Change visit types
        /// </summary>
        private async Task SaveChanges()
        {
            // IsSaving is cleared on the main thread at the end of the background work.
            IsSaving = true;
            await Task.Run(async () =>
            {
                // Tour changes are applied before match changes, each only when the flag differs
                // from its original. A failed add returns an empty string, which leaves the type
                // unvisited, so the page stays dirty.
                if (IsDirty)
                {
                    // Originally wasn't visited as a tour, but now is. Add
                    if (string.IsNullOrEmpty(OriginalTourId) && AsTour is true)
                    {
                        // The new visit's id becomes the baseline. An empty string marks a failed
                        // add and keeps the baseline false.
                        TourVisitId = await ApplyUpdatesToServer(2, true);
                        OriginalVisitedAsTour = !string.IsNullOrEmpty(TourVisitId);
                        OriginalTourId = TourVisitId;
                    }

                    // Originally was visited as a tour, but now isn't. Remove
                    else if (!string.IsNullOrEmpty(OriginalTourId) && AsTour is false)
                    {
                        // ApplyUpdatesToServer returns an empty string for removals. The baseline
                        // is cleared without looking at the result, so afterwards the tour side
                        // reads as clean.
                        TourVisitId = await ApplyUpdatesToServer(2, false);
                        OriginalVisitedAsTour = false;
                        OriginalTourId = null;
                    }

                    // Originally wasnt visited as a match, but now is. Add
                    if (string.IsNullOrEmpty(OriginalMatchId) && AsMatch is true)
                    {
                        MatchVisitId = await ApplyUpdatesToServer(1, true);
                        OriginalVisitedAsMatch = !string.IsNullOrEmpty(MatchVisitId);
                        OriginalMatchId = MatchVisitId;
                    }
                    // Originally was visited as a match, but now isn't. Remove
                    else if (!string.IsNullOrEmpty(OriginalMatchId) && AsMatch is false)
                    {
                        MatchVisitId = await ApplyUpdatesToServer(1, false);
                        OriginalVisitedAsMatch = false;
                        // Empty here, while the tour branch uses null; the IsNullOrEmpty checks
                        // above treat both as having no visit.
                        OriginalMatchId = string.Empty;
                    }
                }
                // Update the user's visits after changing
                await Visits.Visits(true);


                // Update matches/medals on home page.
                // Matches/medals are based on tagged grounds, so need to update here as well.
                Messaging.PublishAsync(new GroundsVisitedChangedMessage());

                // The toast is chosen from IsDirty after the baselines were moved: clean gives
                // success and dirty gives error.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // IsDirty is worked out again on the main thread after saving, so a failed add
                    // leaves the page dirty and is reported as an error.
                    CheckIfDirty();
                    IsSaving = false;
                    if (IsDirty)
                        ToastSvc.RaiseError("Sorry, please try that again");
                    else
                        ToastSvc.RaiseSuccess("Your grounds have been updated");
                });
            });
        }

        /// <summary>
        /// Switches the enclosing tabbed page to its "ProfilePage" tab through Prism's tab
        /// extension.
        /// </summary>
        private async Task SwitchToProfile()
        {
            await NavigationService.SelectTabAsync("ProfilePage");
        }

        /// <summary>
        /// Add/Remove visits 
        /// </summary>
        /// <param name="type">1 = match, 2 = tour</param>
        /// <param name="add">true = add, false = delete</param>
        /// <returns></returns>
        private async Task<string> ApplyUpdatesToServer(int type, bool add)
        {
            // Builds a visit stamped with the current UTC time. An add returns the new id as a
            // string; a removal, a failed add, or any exception returns an empty string.
            try
            {
                var v = new VisitCompact()
                {
                    VisitType = type,
                    GroundId = GroundId,
                    UserId = Authentication.CurrentUser.Id,
                    Date = DateTime.UtcNow
                };

                if (!add)
                    v.Id = type == 1 ? Guid.Parse(OriginalMatchId) : Guid.Parse(OriginalTourId);

                var visitType = type == 1 ? "Match" : "Tour";
                if (add)
                {
                    var guid = await Visits.Add(v);
                    // Guid.Empty signals a failed add, which falls through to the empty-string
                    // return; only a real id is tracked as an analytics event.
                    if (guid != Guid.Empty)
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Visit added",
                   new Dictionary<string, string>()
                   {
                        { "Ground", GroundVm.Name },
                        { "Club", GroundVm.PrimaryClubName},
                        { "Type", visitType }
                   });
                        return guid.ToString();
                    }
                }
                else if (await Visits.Remove(v))
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Visit removed",
                   new Dictionary<string, string>()
                   {
                        { "Ground", GroundVm.Name },
                        { "Club", GroundVm.PrimaryClubName },
                        { "Type", visitType }
                   });
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return string.Empty;
        }

        #region Command methods


        private async Task AddMatchClicked()
        {
            // canGoBack is passed to AddMatchPage; the ground id and name are sent, so that page
            // does not have to look them up.
            var nav = new NavigationParameters();
            nav.Add("groundId", GroundId);
            nav.Add("canGoBack", true);

            // Prefers the ground's first current club and falls back to its first historic club;
            // without either, no home club is passed.
            var club = GroundVm.CurrentClubs?.FirstOrDefault() ?? GroundVm.HistoricClubs?.FirstOrDefault();
            if (club != null)
                nav.Add("homeClub", club);

            // Add ground name so add match doesnt have to query for it.
            nav.Add("ground", new GroundBasic()
            {
                Id = GroundId,
                Name = GroundVm?.Name
            });
            await NavigationService.NavigateAsync("AddMatchPage", nav);
        }

        private async Task AddFavouriteClicked()
        {
            // The service call runs off the main thread. A non-null bookmark means success, and
            // only then are IsFavourite and the FavouritesChangedMessage updated. Exceptions are
            // ignored, which leaves the state unchanged.
            await Task.Run(async () =>
            {
                try
                {
                    Bookmark bm = null;
                    bm = await _favouritesService.AddFavourite(GroundId);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (bm != null)
                        {
                            IsFavourite = true;

                            Messaging.PublishAsync<FavouritesChangedMessage>(new FavouritesChangedMessage());
                        }
                    });

                }
                catch (Exception ex)
                {
                }
            });
        }

        private async Task RemoveFavouriteClicked()
        {
            await Task.Run(async () =>
            {
                try
                {
                    bool removed = false;
                    // The result is copied into a local that the main-thread callback captures; a
                    // false result leaves IsFavourite set.
                    removed = await _favouritesService.RemoveFavourite(GroundId);
                    var r = removed;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (r)
                        {
                            IsFavourite = false;
                            Messaging.PublishAsync<FavouritesChangedMessage>(new FavouritesChangedMessage());
                        }
                    });

                }
                catch (Exception ex)
                {
                }
            });
        }

        private ReviewItemViewModel _focusedReviewItem;
        /// <summary>
        /// The review row whose options panel was opened last. DeleteReview and EditReviewClicked
        /// act on it.
        /// </summary>
        public ReviewItemViewModel FocusedReviewItem
        {
            get => _focusedReviewItem;
            set => SetProperty(ref _focusedReviewItem, value);
        }

        private TinyMessageSubscriptionToken _reviewSubscription;
        private double _initialRating;

        /// <summary>
        /// Setting a value above zero starts AddReviewClicked straight away without awaiting it;
        /// zero or a negative value is only stored.
        /// </summary>
        public double InitialRating
        {
            get => _initialRating;
            set
            {
                SetProperty(ref _initialRating, value);
                if (value > 0)
                    AddReviewClicked();
            }
        }

        /// <summary>
        /// Add a review for a ground, we know this will be nested on the groundpage
        /// </summary>
        /// <returns></returns>
        private async Task AddReviewClicked()
        {
            // Users who already have a review are sent to edit it instead of adding a second; that
            // call is not awaited.
            if (CurrentUserHasReviewed)
                EditReviewClicked();
            else
            {
                var nav = new NavigationParameters();
                nav.Add("groundId", GroundId);
                // Reads the backing field directly, so the ground must already be loaded; the
                // rating stored in InitialRating is passed to AddReviewPage.
                nav.Add("groundName", this._groundVm.Name);
                nav.Add("rating", InitialRating);

                await NavigationService.NavigateAsync("AddReviewPage", nav);
            }
        }

        private async Task ViewMatchesClicked()
        {
            // MatchesPage receives both the current user and the ground, so it lists that user's
            // matches at this ground.
            var nav = new NavigationParameters();
            nav.Add("userId", Authentication.CurrentUser.Id);
            nav.Add("groundId", GroundId);
            await NavigationService.NavigateAsync("MatchesPage", nav);
        }

        private async Task ViewAllImagesClicked()
        {
            // Does nothing while the ground has no summary photos.
            if (HasPhotos)
            {
                var nav = new NavigationParameters();
                nav.Add("userId", Authentication.CurrentUser.Id);
                nav.Add("groundId", GroundId);
                await NavigationService.NavigateAsync("ImagesPage", nav);
            }
        }
        #endregion

        #region commands
        /// <summary>
        /// Bound by the view; each is assigned once in the constructor and wraps the handler of the
        /// matching name.
        /// </summary>
        public ICommand ViewMatchesCommand { get; }
        public ICommand ViewAllImagesClickedCommand { get; }
        public ICommand AddFavouriteClickedCommand { get; }
        public ICommand RemoveFavouriteClickedCommand { get; }
        public ICommand EditReviewClickedCommand { get; }
        public ICommand ViewReviewsClickedCommand { get; }
        public ICommand DeleteReviewClickedCommand { get; }
        #endregion

    }
}
