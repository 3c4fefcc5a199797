/*
 * Shows the comments on one target entity, lets the user add and delete comments, and counts how
 * many were added or removed. OnNavigatedTo reads the target id and type from the navigation
 * parameters and starts LoadData, which replaces Comments with the fetched list sorted by date. A
 * comment is added to the list at once, before the server replies, and gets its real id only after
 * the server confirms it. A CommentOptionsMessage opens the options panel for the comment that
 * sent it, and deleting acts on that comment. When the page is left, the net change in comments is
 * handed back through the navigation parameters.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Models;
using RalteLix.Services;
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
    public class CommentViewModel : PrismBaseViewModel, IHasCollectionViewModel
    {
        private IFeedService FeedSvc;
        /// <summary>
        /// Kept so that OnNavigatedFrom can remove the handler registered in the constructor when
        /// the page is left by back navigation.
        /// </summary>
        private TinyMessageSubscriptionToken _CommentOptionsSubscriptionToken;
        private IPageDialogService _dialogSvc;

        public CommentViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc,
            IPageDialogService dialogService) : base(navigationService,
                                                    analyticsLoggingService,
                                                    authentication,
                                                    userRegions,
                                                    profiles,
                                                    avatars,
                                                    clubs,
                                                    visits,
                                                    messaging)
        {
            SubmitCommentClickedCommand = new AsyncCommand(SubmitComment);
            DeleteSelectedCommentCommand = new AsyncCommand(DeleteCommentClicked);
            FeedSvc = feedSvc;
            _dialogSvc = dialogService;
            // Each CommentOptionsMessage focuses the options panel on its sender, and a sender
            // that is not a SingleCommentViewModel gives a null focused comment through the as
            // cast.
            _CommentOptionsSubscriptionToken = Messaging.Subscribe<CommentOptionsMessage>(async (m) =>
            {
                ShowOptions(m.Sender as SingleCommentViewModel);
            });
        }

        /// <summary>
        /// The options panel is hidden whatever the user answers, and the focused comment is
        /// deleted only when the accept button ("Delete") makes DisplayAlertAsync return true.
        /// </summary>
        private async Task DeleteCommentClicked()
        {
            var result = await _dialogSvc.DisplayAlertAsync("Delete comment", "Are you sure you want to delete this comment?", "Delete", "Cancel");
            OptionsVisible = false;
            if (result)
            {
                DeleteComment();
            }
        }

        /// <summary>
        /// Set by ShowOptions and read by DeleteComment, so a delete acts on the comment whose
        /// options were opened last.
        /// </summary>
        private SingleCommentViewModel _focusedComment;

        private ObservableCollection<SingleCommentViewModel> _comments;
        public ObservableCollection<SingleCommentViewModel> Comments
        {
            get { return _comments; }
            set { SetProperty(ref _comments, value); }
        }

        private void ShowOptions(SingleCommentViewModel commentViewModel)
        {
            _focusedComment = commentViewModel;
            OptionsVisible = true;
        }

        private string _newComment;
        public string NewComment
        {
            get { return _newComment; }
            set
            {
                SetProperty(ref _newComment, value);
                // Recomputed on every edit so that submit availability follows the text; typing
                // only spaces, for example, leaves CanSubmitComment false.
                CanSubmitComment = CommentIsValid();
            }
        }

        private bool _canSubmitComment;
        public bool CanSubmitComment
        {
            get { return _canSubmitComment; }
            set { SetProperty(ref _canSubmitComment, value); }
        }

        /// <summary>
        /// Net count of server-confirmed additions minus deletions on this page, passed back as
        /// commentChangeCount; adding two comments and deleting one gives 1.
        /// </summary>
        public int CommentCountChange { get; set; }

        public ICommand SubmitCommentClickedCommand { get; set; }

        public ICommand DeleteSelectedCommentCommand { get; set; }

        private bool _optionsVisible;
        public bool OptionsVisible
        {
            get { return _optionsVisible; }
            set { SetProperty(ref _optionsVisible, value); }
        }

        /// <summary>
        /// The item leaves the list at once, and the server delete runs on a background thread. The
        /// count is decremented on the main thread only when the service reports success.
        /// </summary>
        public void DeleteComment()
        {
            Comments.Remove(_focusedComment);
            Task.Run(async () =>
            {
                var succeeded = await FeedSvc.DeleteComment(_focusedComment.CommentId);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (succeeded)
                        CommentCountChange--;
                });
            });
        }

        /// <summary>
        /// True only for text with at least one non-whitespace character: "hi" passes, while "" and
        /// " \t" fail.
        /// </summary>
        public bool CommentIsValid()
        {
            return !string.IsNullOrEmpty(NewComment) && !string.IsNullOrWhiteSpace(NewComment);
        }

        public async Task SubmitComment()
        {
            if (!CommentIsValid())
                return;

            // Built locally with id -1 and the current user's details so that it shows at once,
            // and IsSaving marks it as pending until the server replies.
            var commentToSave = new SingleCommentViewModel(-1, NewComment, Authentication.CurrentUser.Id, Authentication.CurrentUser.AvatarId, DateTime.UtcNow, Authentication.CurrentUser.FullName, Authentication, Avatars, NavigationService,Messaging);
            commentToSave.IsSaving = true;
            // Comments stays null until LoadData assigns it, so a comment submitted earlier starts
            // a new collection.
            if (Comments == null)
                Comments = new ObservableCollection<SingleCommentViewModel>();
            Comments.Add(commentToSave);
            // Clearing the text also sets CanSubmitComment to false through the NewComment setter.
            NewComment = "";
            ScrollToBottom();
            await Task.Run(async () =>
            {
                var commentId = 0;
                // Only a positive id counts as saved; any other result leaves the item in its
                // saving state and the count unchanged.
                commentId = await FeedSvc.Comment(TargetEntityId, commentToSave.Content, TargetEntityType);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (commentId > 0)
                    {
                        // The displayed times of all comments are refreshed before the new comment
                        // takes its real id and leaves the saving state.
                        foreach (var comment in Comments)
                        {
                            comment.RefreshTime();
                        }


                        commentToSave.CommentId = commentId;
                        commentToSave.IsSaving = false;
                        CommentCountChange++;
                    }
                });
            });
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public IHasCollectionView View { get; set; }

        /// <summary>
        /// Does nothing until the page sets View. Last throws on an empty list, which is why both
        /// callers ensure at least one comment first.
        /// </summary>
        private void ScrollToBottom()
        {
            if (View != null)
                View.CollectionView.ScrollTo(Comments.Last());
        }

        private void ScrollToItem(int index)
        {
            if (View != null)
                View.CollectionView.ScrollTo(index);
        }

        /// <summary>
        /// The fetch runs on a background thread and orders the comments oldest first by DateAdded.
        /// The whole collection is assigned on the main thread, so the list is replaced, not
        /// appended to. On an exception only the loading flag is cleared and the previous list
        /// stays.
        /// </summary>
        public void LoadData()
        {
            IsLoading = true;

            Task.Run(async () =>
            {
                try
                {
                    var comments = (await FeedSvc.ActivityComments(TargetEntityType, TargetEntityId))
                            .Select(c => { return new SingleCommentViewModel(c, Authentication, Avatars, NavigationService, Messaging); })
                            .OrderBy(c => c.DateAdded);

                    var ocomms = new ObservableCollection<SingleCommentViewModel>(comments);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Comments = ocomms;
                        IsLoading = false;
                        if (Comments.Count > 0)
                            ScrollToBottom();
                    });
                }
                catch (Exception)
                {
                    IsLoading = false;
                }
            });
        }

        private Guid TargetEntityId { get; set; }
        private string TargetEntityType { get; set; }
        /// <summary>
        /// The target is read only on a New navigation, so coming back to this page keeps the
        /// loaded comments. A targetEntityId that is not a valid Guid makes Guid.Parse throw. The
        /// screen view is logged on every arrival.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                TargetEntityId = Guid.Parse(parameters["targetEntityId"].ToString());
                TargetEntityType = parameters["targetEntityType"].ToString();
                if (parameters.ContainsKey("notificationId"))
                {
                    MarkNotificationAsRead(parameters["notificationId"].ToString());
                }
                LoadData();
            }
            LogScreenView("Comments");
        }

        private void MarkNotificationAsRead(string notificationId)
        {
            FeedSvc.ReadNotification(notificationId);
        }

        /// <summary>
        /// The unsubscribe happens only on back navigation, and its exceptions are swallowed so
        /// that the count and the target id are still added to the parameters for the previous
        /// page.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    Messaging.Unsubscribe(_CommentOptionsSubscriptionToken);
                }
            }
            catch (Exception)
            {
            }

            if (parameters == null)
                parameters = new NavigationParameters();

            parameters.Add("commentChangeCount", CommentCountChange);
            parameters.Add("targetEntityId", TargetEntityId);
        }
    }
}
