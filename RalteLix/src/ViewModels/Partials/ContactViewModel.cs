/*
 * Wraps a Friend for a contacts list and adds invite, follow and unfollow actions. Membership is
 * read from the id once, at construction. Follow changes go to the follows service, and only a
 * reported success is broadcast as a FollowsChangedMessage. An invite sends the stored telephone
 * number to the contacts service.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// A contact or followed user. A contact who is not a member (no user id) can be invited by
    /// text message; a member can be followed or unfollowed.
    /// </summary>
    public class ContactViewModel : FriendViewModel
    {
        private readonly IContactsService _contacts;
        private readonly ITinyMessengerHub _messaging;
        private readonly IFollowsService _follows;

        public ContactViewModel(IContactsService contacts,
                                ITinyMessengerHub messaging,
                                IAuthenticationService authentication,
                                IAvatarService avatars,
                                INavigationService navigationService,
                                IFollowsService follows,
                                Friend f) : base(authentication, avatars, navigationService, f)
        {
            _contacts = contacts;
            _messaging = messaging;
            _follows = follows;
            // Any id of 0 or below counts as a non-member, and the value is fixed for the life of
            // the row.
            IsActiveUser = f.Id > 0;
            TelephoneNumber = f.TelephoneNumber;

            InviteFriendCommand = new AsyncCommand(InviteFriend);
            FollowCommand = new AsyncCommand(() => ChangeFollow(true));
            UnfollowCommand = new AsyncCommand(() => ChangeFollow(false));
        }

        private async Task InviteFriend()
        {
            await _contacts.InviteFriend(TelephoneNumber);
        }

        private async Task ChangeFollow(bool follow)
        {
            // Nothing is published when the service returns false, so listeners only see changes
            // the service confirmed; exceptions are not caught here.
            var done = follow ? await _follows.FollowUser(UserId) : await _follows.UnfollowUser(UserId);
            if (done)
            {
                // This row keeps no follow state of its own; the message carries the new state to
                // subscribers.
                _messaging.Publish(new FollowsChangedMessage { UserId = UserId, IsFollowed = follow });
            }
        }

        public ICommand InviteFriendCommand { get; }

        public ICommand FollowCommand { get; }

        public ICommand UnfollowCommand { get; }
    }
}
