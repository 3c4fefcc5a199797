/*
 * Wraps one Notification for display in a list. The constructor copies its content, date, activity
 * type and target id into bindable fields, builds a user view model for the sender, and wires a
 * click command. Clicking does something only for four activity types. For those it marks the
 * wrapped notification read, raises a change for IsRead, and opens the comments or likes page
 * depending on the notification's verb.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    public class NotificationViewModel : BindableBase
    {
        ITinyMessengerHub Messaging;
        INavigationService NavigationService;

        public ICommand NotificationClickedCommand { get; set; }

        private Notification _notification;

        private string _content;
        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        private BaseUserInfoViewModel _focusedUser;
        public BaseUserInfoViewModel FocusedUser
        {
            get => _focusedUser;
            set => SetProperty(ref _focusedUser, value);
        }

        private DateTime? _dateAdded;
        public DateTime? DateAdded
        {
            get => _dateAdded;
            set => SetProperty(ref _dateAdded, value);
        }

        public bool IsRead 
        {
            // IsRead reads straight from the wrapped notification and has no backing field, so
            // bindings only refresh when RaisePropertyChanged(nameof(IsRead)) is called, as
            // NotificationClicked does.
            get => _notification.Read;
        }

        public string TimeAgo
        {
            get
            {
                // TimeAgo is computed on each read and nothing raises a change for it, so setting
                // DateAdded later does not refresh a bound TimeAgo. A null date falls back to
                // fixed text.
                if(DateAdded != null)
                {
                    return DateAdded.Value.ToLocalTime().TimeAgo();
                } else
                {
                    return "Sometime in the past";
                }
            }
        }

        private Guid _thingId;

        public Guid ThingId
        {
            get => _thingId;
            set => SetProperty(ref _thingId, value);
        }

        private string _type;
        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public NotificationViewModel(Notification n, IAuthenticationService authentication, IAvatarService avatars, INavigationService navigationService, ITinyMessengerHub messaging)
        {
            // Fields are assigned directly rather than through the properties, so no
            // PropertyChanged events fire during construction.
            _content = n.Content;
            _dateAdded = n.Date;
            _type = n.ActivityType;
            _thingId = n.TargetId;
            _notification = n;
            NavigationService = navigationService;

            _focusedUser = new BaseUserInfoViewModel(authentication, avatars, navigationService, n.UserId, n.UserAvatarId, n.UserName, null, 0);
            Messaging = messaging;

            NotificationClickedCommand = new AsyncCommand(NotificationClicked);
        }

        private async Task NotificationClicked()
        {
            // Any other activity type makes the click a no-op: the notification stays unread and
            // no navigation happens.
            if (Type == "Visit" || Type == "Join" 
                || Type == "StatusUpdate"
                || Type == "Match")
            {
                // Only the in-memory notification object is changed here.
                _notification.Read = true;
                RaisePropertyChanged(nameof(IsRead));

                // The target id, type and activity id are passed on so the destination page can
                // load the entity and identify the notification.
                var parameter = new NavigationParameters();
                parameter.Add("targetEntityId", _thingId);
                parameter.Add("targetEntityType", Type);
                parameter.Add("notificationId", _notification.ActivityId);

                // For a matching type whose verb is neither Commented nor Liked, the notification
                // is still marked read but no page opens.
                if (_notification.Verb == ReactionType.Commented)
                {
                    await NavigationService.NavigateAsync("CommentPage", parameter);
                }
                else if (_notification.Verb == ReactionType.Liked)
                {
                    await NavigationService.NavigateAsync("LikesPage", parameter);
                }
            }
        }
    }
}
