/*
 * Collects the text of a status update, keeps the character count and submit state in step with
 * it, and posts it through the feed service. A successful post closes the page and passes the new
 * update back. A failed one, meaning a null result, keeps the user on the page with the text
 * intact.
 */
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Posts a status update and returns it to the feed as the "statusUpdate" parameter. Empty text
    /// is not sent.
    /// </summary>
    public class StatusUpdateViewModel : PrismBaseViewModel
    {
        private IFeedService FeedSvc;

        public StatusUpdateViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc) : base(navigationService,
                                         analyticsLoggingService,
                                         authentication,
                                         userRegions,
                                         profiles,
                                         avatars,
                                         clubs,
                                         visits,
                                         messaging)
        {
            FeedSvc = feedSvc;
            SubmitCommentClickedCommand = new AsyncCommand(Submit);
        }

        /// <summary>
        /// MaxLengthReached turns true at 280 characters or more, and nothing here trims the text
        /// to that length.
        /// </summary>
        public int MaximumCharacters => 280;

        private string _statusUpdate;
        public string StatusUpdate
        {
            get { return _statusUpdate; }
            set
            {
                SetProperty(ref _statusUpdate, value);
                // The three derived properties read StatusUpdate, so each is raised after every
                // change for its bindings to refresh.
                RaisePropertyChanged(nameof(CharacterCount));
                RaisePropertyChanged(nameof(MaxLengthReached));
                RaisePropertyChanged(nameof(CanSubmitComment));
            }
        }

        /// <summary>
        /// A null text counts as 0 characters.
        /// </summary>
        public int CharacterCount => StatusUpdate?.Length ?? 0;

        public bool MaxLengthReached => CharacterCount >= MaximumCharacters;

        /// <summary>
        /// Text made only of spaces or line breaks counts as empty and cannot be submitted.
        /// </summary>
        public bool CanSubmitComment => !string.IsNullOrWhiteSpace(StatusUpdate);

        public ICommand SubmitCommentClickedCommand { get; }

        private async Task Submit()
        {
            // IsSaving stops a second tap from posting the same text again while a post is still
            // running.
            if (!CanSubmitComment || IsSaving)
                return;

            IsSaving = true;
            var update = await FeedSvc.AddStatusUpdate(StatusUpdate);
            IsSaving = false;

            if (update != null)
            {
                await NavigationService.GoBackAsync(new NavigationParameters { { "statusUpdate", update } });
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            LogScreenView("StatusUpdate");
        }
    }
}
