/*
 * Presents one activity from the feed for binding. The constructor maps the string Verb to a
 * FeedItemType, builds a user view model for social item types, creates one async command per tap
 * target, and sets HasImage and CanBeDeleted. Most display properties read straight through to the
 * wrapped EnhancedFeedItem, so they always show its current values but only notify bound views
 * where a setter or LikeClicked raises them. The commands navigate to the comment, likes, ground
 * and match pages, open the browser, store listing, email composer or share sheet, or publish an
 * options message on the messenger hub.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Partials
{
    public class FeedItemViewModel : BindableBase
    {
        /// <summary>
        /// Wrapped feed item, read by most properties and changed by the TotalComments setter and
        /// by LikeClicked.
        /// </summary>
        private readonly EnhancedFeedItem _fi;
        IAvatarService Avatars;
        INavigationService NavigationService;
        IFeedService Feed;
        public ITinyMessengerHub Messaging { get; }

        public FeedItemViewModel(
            IAuthenticationService authentication,
            IFeedService feed,
            IAvatarService avatars,
            INavigationService navigationService,
            ITinyMessengerHub messaging,
            EnhancedFeedItem fi)
        {
            _fi = fi;
            Feed = feed;
            Avatars = avatars;
            NavigationService = navigationService;
            Messaging = messaging;

            // A verb matching no case leaves Type at the enum's default value.
            switch (fi.Verb)
            {
                case "StatusUpdate":
                    Type = FeedItemType.StatusUpdate;
                    break;
                case "Visit":
                    Type = FeedItemType.Visited;
                    break;
                case "Join":
                    Type = FeedItemType.Joined;
                    break;
                case "Match":
                    Type = FeedItemType.Match;
                    break;
                case "Advert":
                    Type = FeedItemType.Advert;
                    break;
                case "Feedback":
                    Type = FeedItemType.Feedback;
                    break;
                case "Donate":
                    Type = FeedItemType.Donate;
                    break;
            }

            // Advert, donation and feedback items get no source user view model, so SourceUserVm
            // stays null for them.
            if (Type != FeedItemType.Advert
                    && Type != FeedItemType.Donate
                    && Type != FeedItemType.Feedback)
            {
                SourceUserVm = new BaseUserInfoViewModel(authentication, Avatars, NavigationService, _fi.SourceUser);
            }
            AdvertClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(AdvertClicked);
            SendFeedbackClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(SendFeedbackClicked);
            GroundClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(GroundClicked);
            MatchClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(MatchClicked);
            CommentClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(CommentClicked);
            LikeClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(LikeClicked);
            ViewLikesClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(ViewLikesClicked);
            ShareClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(ShareClicked);
            OptionsClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(OptionsClicked);

            // Computed once here and not refreshed if the image URI later changes.
            HasImage = !string.IsNullOrEmpty(fi.ImageUri);

            // Only a status update posted by the signed-in user can be deleted, decided by
            // comparing the source user's id with the current user's id.
            if (Type == FeedItemType.StatusUpdate && _fi.SourceUser.Id == authentication.CurrentUser.Id)
            {
                CanBeDeleted = true;
            }
        }

        /// <summary>
        /// Opens the email composer with a fixed subject and recipient. A device without email
        /// raises FeatureNotSupportedException, which is caught along with any other error.
        /// </summary>
        private async Task SendFeedbackClicked()
        {
            try
            {
                var message = new EmailMessage()
                {
                    Subject = "App feedback",
                    To = new List<string> { "hello@groundhop.example" }
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }

        public async Task OpenBrowser(Uri uri)
        {
            try
            {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                // An unexpected error occured. No browser may be installed on the device.
            }
        }

        /// <summary>
        /// Does nothing when the item has no ClickAction. A WebLink opens ExternalLink in the
        /// browser, but a link that new Uri cannot parse throws here, before OpenBrowser's catch is
        /// reached.
        /// </summary>
        async Task AdvertClicked()
        {
            if (_fi.ClickAction != null)
            {
                if (_fi.ClickAction.Type == ClickActionType.WebLink)
                {
                    await OpenBrowser(new Uri(_fi.ClickAction.ExternalLink));
                }
                else if (_fi.ClickAction.Type == ClickActionType.AppStore)
                {
                    // For the AppStore action, iOS gets one store identifier string and every
                    // other platform gets the other.
                    var appStoreId = Device.RuntimePlatform == Device.iOS ? "APP_STORE_ID" : "ANDROID_PACKAGE_ID";
                    Plugin.StoreReview.CrossStoreReview.Current.OpenStoreListing(appStoreId);
                }
            }
        }

        /// <summary>
        /// Publishes a message carrying this view model, so a subscriber can act on the item's
        /// options. The method itself then returns a completed task.
        /// </summary>
        private async Task OptionsClicked()
        {
            Messaging.PublishAsync(new FeedItemOptionsMessage(this));
            await Task.FromResult(true);
        }

        private async Task ShareClicked()
        {
            var sender = SourceUserVm.IsMe ? "I" : SourceUserName;

            // Only match, visit, status and join items produce a share request; any other type
            // falls through and nothing happens. The status text is fixed and ignores the sender.
            switch (Type)
            {
                case FeedItemType.Match:
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Text = sender + " logged a match at " + GroundName + " using ralteLix",
                        Uri = "www.groundhop.example",
                        Title = "Share your matches"
                    });
                    break;
                case FeedItemType.Visited:
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Text = sender + " just logged a visit for " + GroundName + " using ralteLix",
                        Uri = "www.groundhop.example",
                        Title = "Share your visit"
                    });
                    break;
                case FeedItemType.StatusUpdate:
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Text = "I'm using ralteLix to track my ground hopping",
                        Uri = "www.groundhop.example",
                        Title = "Spread the word about ralteLix"
                    });
                    break;
                case FeedItemType.Joined:
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Text = sender + " just joined " + ClubName + " using ralteLix",
                        Uri = "www.groundhop.example",
                        Title = "Share this activity"
                    });
                    break;
            }
        }

        /// <summary>
        /// Comments are keyed by the target entity id, with the raw verb as the entity type;
        /// ViewLikesClicked sends the same pair.
        /// </summary>
        private async Task CommentClicked()
        {
            var p = new NavigationParameters();
            p.Add("targetEntityId", _fi.TargetEntityId);
            p.Add("targetEntityType", Verb);
            await NavigationService.NavigateAsync("CommentPage", p);
        }

        private async Task ViewLikesClicked()
        {
            var p = new NavigationParameters();
            p.Add("targetEntityId", _fi.TargetEntityId);
            p.Add("targetEntityType", Verb);
            await NavigationService.NavigateAsync("LikesPage", p);
        }

        private BaseUserInfoViewModel _sourceUserVm;
        public BaseUserInfoViewModel SourceUserVm
        {
            get => _sourceUserVm;
            set => SetProperty(ref _sourceUserVm, value);
        }

        /// <summary>
        /// Singular only for exactly one. For example, 1 gives "1 comment" and 0 gives "0
        /// comments".
        /// </summary>
        public string CommentLabel
        {
            get
            {
                var s = TotalComments == 1 ? "comment" : "comments";
                return $"{TotalComments} {s}";
            }
        }

        public string LikeLabel
        {
            get
            {
                var s = TotalLikes == 1 ? "like" : "likes";
                return $"{TotalLikes} {s}";
            }
        }

        public string Content { get => _fi.Content; }

        public string ActivityId { get => _fi.ActivityId; }

        private BaseUserInfoViewModel _targetUserVm;
        public BaseUserInfoViewModel TargetUserVm
        {
            get => _targetUserVm;
            set => SetProperty(ref _targetUserVm, value);
        }

        /// <summary>
        /// GroundSource and AdvertImage both return the item's image, or null when there is no URI.
        /// </summary>
        public ImageSource GroundSource
        {
            get
            {
                if (_fi == null || string.IsNullOrEmpty(_fi.ImageUri))
                    return null;

                return new Uri(_fi.ImageUri);
            }
        }

        public ImageSource AdvertImage
        {
            get
            {
                if (_fi == null || string.IsNullOrEmpty(_fi.ImageUri))
                    return null;

                return new Uri(_fi.ImageUri);
            }
        }

        private bool _hasImage;
        public bool HasImage
        {
            get => _hasImage;
            set => SetProperty(ref _hasImage, value);
        }

        public bool _canBeDeleted;
        public bool CanBeDeleted
        {
            get => _canBeDeleted;
            set => SetProperty(ref _canBeDeleted, value);
        }

        /// <summary>
        /// These pass-through getters dereference SourceUser, Club, MatchInfo or Ground directly.
        /// Each one works only on items where that part is set.
        /// </summary>
        public int SourceUserId { get => _fi.SourceUser.Id; }

        public Guid TargetEntityId { get => _fi.TargetEntityId; }

        public string SourceUserName { get => _fi.SourceUser.FullName; }

        public string SourceAvatarId { get => _fi.SourceUser.AvatarId; }

        public ImageSource SourceAvatarSource
        {
            get => Avatars.ProfileImage(_fi.SourceUser.AvatarId);
        }

        public string Verb { get => _fi.Verb; }

        public DateTime? Date { get => _fi.ActivityDate; }

        public string ClubName { get => _fi.Club.Name; }

        public string AwayClubName { get => _fi.MatchInfo.AwayClub.Name; }

        public string AwayClubBadgeUrl { get => _fi.MatchInfo.AwayClub.BadgeUri; }

        public string ClubBadgeUrl { get => _fi.Club.BadgeUri; }

        public int HomeGoals { get => _fi.MatchInfo.HomeGoals; }

        public int AwayGoals { get => _fi.MatchInfo.AwayGoals; }

        public DateTime MatchDate { get => _fi.MatchInfo.MatchDate; }

        public int ClubId { get => _fi.Club.Id; }

        public int TotalLikes { get => _fi.TotalLikes; }

        /// <summary>
        /// Writes the count back into the wrapped item, and also raises CommentLabel because that
        /// label is derived from the count.
        /// </summary>
        public int TotalComments
        {
            get => _fi.TotalComments;
            set
            {
                _fi.TotalComments = value;
                RaisePropertyChanged(nameof(TotalComments));
                RaisePropertyChanged(nameof(CommentLabel));
            }
        }

        public bool CurrentUserLikes { get => _fi.LikedByCurrentUser; }

        public string ClubBadgeUri { get => _fi.Club.BadgeUri; }

        /// <summary>
        /// Converts the activity date to local time before formatting; with no date, it returns a
        /// fixed fallback phrase.
        /// </summary>
        public string TimeAgo
        {
            get
            {
                if (Date.HasValue)
                    return TimeAgoExtension.TimeAgo(Date.Value.ToLocalTime());
                else
                    return "Sometime in the past";
            }
        }

        /// <summary>
        /// Plain auto-property that the constructor does not set. GroundClicked takes the ground id
        /// from the wrapped item instead.
        /// </summary>
        public int GroundId { get; set; }

        public string GroundName { get => _fi.Ground.Name; }

        public string CompetitionType { get => _fi.MatchInfo.CompetitionType.AsString(); }

        public bool GroundIsActive { get => _fi.Ground.IsActive; }

        public FeedItemType Type { get; set; }

        public ICommand GroundClickedCommand { get; }

        public ICommand AdvertClickedCommand { get; }

        public ICommand SendFeedbackClickedCommand { get; }

        /// <summary>
        /// Sends 0 as the groundId when the item has no ground. clubId is read from Club without a
        /// null check.
        /// </summary>
        public async Task GroundClicked()
        {
            var p = new NavigationParameters();

            p.Add("groundId", _fi.Ground == null ? 0 : _fi.Ground.Id);
            p.Add("clubId", _fi.Club.Id);
            await NavigationService.NavigateAsync("GroundOverviewPage", p);
        }

        public ICommand MatchClickedCommand { get; }

        /// <summary>
        /// The match id is the item's target entity id, and the user id is the source user's id.
        /// </summary>
        public async Task MatchClicked()
        {
            var p = new NavigationParameters();

            p.Add("matchId", _fi.TargetEntityId);
            p.Add("userId", _fi.SourceUser.Id);
            await NavigationService.NavigateAsync("MatchDetailsPage", p);
        }

        public ICommand LikeClickedCommand { get; }

        /// <summary>
        /// Runs the request off the UI thread and calls LikeActivity only if the current user has
        /// not already liked the item, so a repeat tap does nothing. On success it updates the
        /// wrapped item on the main thread and raises the two properties that read it. For example,
        /// 4 likes become "5 likes".
        /// </summary>
        public async Task LikeClicked()
        {
            await Task.Run(async () =>
            {
                if (!_fi.LikedByCurrentUser)
                {
                    var success = await Feed.LikeActivity(_fi.TargetEntityId, _fi.Verb);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (success)
                        {
                            _fi.LikedByCurrentUser = true;
                            _fi.TotalLikes++;
                            RaisePropertyChanged(nameof(CurrentUserLikes));
                            RaisePropertyChanged(nameof(LikeLabel));
                        }
                    });
                }
            });
        }

        public ICommand ViewLikesClickedCommand { get; }

        public ICommand CommentClickedCommand { get; }

        public ICommand ShareClickedCommand { get; }

        /// <summary>
        /// Settable, unlike the other commands, although the constructor already assigns it.
        /// </summary>
        public ICommand OptionsClickedCommand { get; set; }
    }
}
