/*
 * Shows a list of reviews for one season, ground or user, and lets the user sort them and edit or
 * delete one. On a new navigation OnNavigatedTo reads the scope from the navigation parameters and
 * calls LoadData, which fetches on a background task and then replaces Items and reapplies the
 * current sort on the main thread. Review options flow through ShowReviewOptions, which records
 * FocusedReviewItem; the edit and delete commands then act on that item. Subscriptions to option
 * and change messages are added on each arrival and removed by OnNavigatedFrom, with the change
 * subscriptions kept while navigating forward.
 */
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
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
    public class ReviewsViewModel : BaseSortableItemsViewModel
    {
        private bool _reviewOptionsVisible;
        private IPageDialogService _dialogSvc;
        private IReviewsService _reviewsService;
        private ObservableCollection<ReviewItemViewModel> _items;
        /// <summary>
        /// Change-message tokens, kept across forward navigation so the list can refresh while
        /// another page is on top, and removed when leaving with back navigation.
        /// </summary>
        private List<TinyMessageSubscriptionToken> _subscriptions = new List<TinyMessageSubscriptionToken>();
        /// <summary>
        /// Option-message token, replaced on each arrival and unsubscribed on every departure.
        /// </summary>
        private TinyMessageSubscriptionToken _reviewSubscription;

        public ReviewsViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            IPageDialogService pageDlgSvc,
            INavigationService navigationService,
            IReviewsService reviewsService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(analyticsLoggingService, pageDlgSvc, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _dialogSvc = pageDlgSvc;
            _reviewsService = reviewsService;
            // Starting with "Newest first" makes the ApplySort call at the end of the first load
            // order the reviews newest first.
            SortOrder = "Newest first";

            EditReviewClickedCommand = new AsyncCommand(EditReviewClicked);
            DeleteReviewClickedCommand = new AsyncCommand(DeleteReviewClicked);
            ReviewOptionsClickedCommand = new AsyncCommand<ReviewItemViewModel>(ShowReviewOptions);
        }

        public ICommand DeleteReviewClickedCommand { get; }

        /// <summary>
        /// The options panel is hidden whatever the answer, and the delete runs only when the user
        /// picks "Delete".
        /// </summary>
        private async Task DeleteReviewClicked()
        {
            var result = await _dialogSvc.DisplayAlertAsync("Delete review", "Are you sure you want to delete this review?", "Delete", "Cancel");
            ReviewOptionsVisible = false;
            if (result)
            {
                DeleteReview();
            }
        }

        private void DeleteReview()
        {
            // The item leaves the visible list at once, before the service call, so the list does
            // not wait on the network.
            Items.Remove(FocusedReviewItem);
            // The service call runs on the thread pool, and the message is published back on the
            // main thread.
            Task.Run(async () =>
            {
                var success = await _reviewsService.Delete(FocusedReviewItem.Id);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (success)
                    {
                        // This page's own change handler reloads only when the message's GroundId
                        // equals this page's GroundId.
                        Messaging.PublishAsync(new ReviewsChangedMessage()
                        {
                            UserId = Authentication.CurrentUser.Id
                        });
                    }
                });
            });
        }

        private async Task EditReviewClicked()
        {
            ReviewOptionsVisible = false;
            // The focused review's Id goes to EditReviewPage under the key "reviewId".
            var nav = new NavigationParameters
            {
                { "reviewId", FocusedReviewItem.Id }
            };
            await NavigationService.NavigateAsync("EditReviewPage", nav);
        }

        private async Task ShowReviewOptions(ReviewItemViewModel reviewItemViewModel)
        {
            // Both the options command and ReviewItemOptionsMessage come through here, so edit and
            // delete always target the last item whose options were opened.
            FocusedReviewItem = reviewItemViewModel;
            ReviewOptionsVisible = true;
            await Task.FromResult(true);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Change subscriptions survive forward navigation, for example to EditReviewPage, so a
            // change published there still triggers a reload here.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                _subscriptions.ForEach(s => { Messaging.Unsubscribe(s); });
            }
            // OnNavigatedTo subscribes again on every arrival, so this token is removed on every
            // departure.
            Messaging.Unsubscribe(_reviewSubscription);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Scope parameters are read only on new navigation; returning to the page keeps the
            // earlier scope and list. A missing key leaves that scope null.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                GroundId = parameters.ContainsKey("groundId") ? parameters.GetValue<int>("groundId") : (int?)null;
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : (int?)null;
                seasonStartYear = parameters.ContainsKey("seasonStartYear") ? parameters.GetValue<int>("seasonStartYear") : (int?)null;
                LoadData();
            }

            // The screen name follows the same order as LoadData: season first, then ground, then
            // the user comparison.
            if (seasonStartYear != null)
            {
                LogScreenView("Season - Reviews");
            }
            else if (GroundId != null || GroundId != null)
            {
                LogScreenView("Ground - Reviews");
            }
            else if (UserId != Authentication.CurrentUser.Id)
            {
                LogScreenView("Other Profile - Reviews");
            }
            else
            {
                LogScreenView("Profile - Reviews");
            }

            _reviewSubscription = Messaging.Subscribe<ReviewItemOptionsMessage>(async m =>
            {
                // The `as` cast yields null when the sender is not a ReviewItemViewModel.
                await ShowReviewOptions(m.Sender as ReviewItemViewModel);
            });

            // Earlier change subscriptions are removed before adding a new one, so repeated
            // returns do not stack handlers.
            _subscriptions.ForEach(s => { Messaging.Unsubscribe(s); });
            _subscriptions.Clear();
            _subscriptions.Add(Messaging.Subscribe<ReviewsChangedMessage>(mvm =>
            {
                // Only changes for this page's ground cause a reload, and the reload passes
                // refreshData as true.
                if (mvm.GroundId == GroundId)
                {
                    LoadData(true);
                }
            }));
        }

        public bool ReviewOptionsVisible
        {
            get => _reviewOptionsVisible;
            set => SetProperty(ref _reviewOptionsVisible, value, nameof(ReviewOptionsVisible));
        }

        public int? GroundId { get; set; }
        public int? UserId { get; set; }
        public int? seasonStartYear { get; set; }

        /// <summary>
        /// IsLoading is set before the background fetch. The scopes are checked in order season,
        /// ground, user, and with no scope the list is empty. A null result or null Items collapses
        /// to an empty list through the ?. chain.
        /// </summary>
        protected override void LoadData(bool refreshData = false)
        {
            IsLoading = true;

            Task.Run(async () =>
            {
                List<ReviewItemViewModel> reviews;
                if (seasonStartYear != null)
                {
                    // A season fetches from offset 0 with a size of 1000, while ground and user
                    // fetch 20 from offset 0.
                    reviews = (await _reviewsService.ReviewsBySeason(seasonStartYear.Value, 0, 1000))?.Items?
                        .Select(r => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, r, true, false))?.ToList();
                    if (reviews == null)
                    {
                        reviews = new List<ReviewItemViewModel>();
                    }
                }
                else if (GroundId != null)
                {
                    reviews = (await _reviewsService.ReviewsByGround(GroundId.Value, 0, 20))?.Items?
                        .Select(r => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, r, true, false))?.ToList();
                    if (reviews == null)
                    {
                        reviews = new List<ReviewItemViewModel>();
                    }
                }
                else if (UserId != null)
                {
                    reviews = (await _reviewsService.ReviewsByUser(UserId.Value, 0, 20))?.Items?
                        .Select(r => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, r, false, true))?.ToList();
                    if (reviews == null)
                    {
                        reviews = new List<ReviewItemViewModel>();
                    }
                }
                else
                {
                    reviews = new List<ReviewItemViewModel>();
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Items is replaced on the main thread because it is the bound collection.
                    Items = new ObservableCollection<ReviewItemViewModel>(reviews);
                    // Sorting is offered only when at least one review loaded.
                    CanSort = reviews.Count > 0;
                    // Reapplying the stored SortOrder keeps the user's chosen order after a
                    // reload.
                    ApplySort(SortOrder);
                    IsLoading = false;
                });
            }).ContinueWith(t =>
            {
                var error = t.Exception;
                Device.BeginInvokeOnMainThread(() => IsLoading = false);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public ICommand ReviewOptionsClickedCommand { get; }
        public ICommand EditReviewClickedCommand { get; }

        public ObservableCollection<ReviewItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value, nameof(Items));
        }

        /// <summary>
        /// Set only by ShowReviewOptions.
        /// </summary>
        public ReviewItemViewModel FocusedReviewItem { get; private set; }

        protected override async Task ChangeSortClicked()
        {
            var result = await PgDlgService.DisplayActionSheetAsync("Sort by:", "Cancel", "", new[] { "Newest first", "Oldest first" });
            // An empty result or "Cancel" leaves the order unchanged; any other choice is applied.
            if (!string.IsNullOrEmpty(result) && result != "Cancel")
            {
                ApplySort(result);
            }
        }

        /// <summary>
        /// Items is replaced with a newly sorted collection rather than reordered in place, and
        /// SortOrder is recorded so later loads reuse it.
        /// </summary>
        private void ApplySort(string action)
        {
            Items = Sort(Items, action);
            SortOrder = action;
        }

        private ObservableCollection<ReviewItemViewModel> Sort(ObservableCollection<ReviewItemViewModel> matches, string action)
        {
            switch (action)
            {
                case "Newest first":
                    return matches.OrderByDescending(m => m.Date).ToObservableCollection();
                case "Oldest first":
                    return matches.OrderBy(m => m.Date).ToObservableCollection();
                // Any unrecognised action falls back to newest first, the same as "Newest first".
                default:
                    return matches.OrderByDescending(m => m.Date).ToObservableCollection();
            }
        }
    }
}
