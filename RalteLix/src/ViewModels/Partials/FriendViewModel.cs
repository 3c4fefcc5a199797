/*
 * Extends the shared user view model for friend lists, adding the friend's ground total, a stored
 * telephone number, and flags choosing which follow button to show.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Navigation;

namespace RalteLix.ViewModels.Partials
{
    public class FriendViewModel : BaseUserInfoViewModel
    {
        private string _telePhoneNumber;

        public FriendViewModel(IAuthenticationService authentication, IAvatarService avatars, INavigationService navigationService, Friend f) : base(authentication, avatars, navigationService, f)
        {
            // TotalGrounds is inherited and copied here from the Friend model.
            TotalGrounds = f.TotalGrounds;
        }

        /// <summary>
        /// The unfollow flag is the negation of this one, so exactly one of the two buttons shows.
        /// Neither flag raises a notification when IsActiveUser changes.
        /// </summary>
        public bool ShowFollowButton { get => IsActiveUser; }

        public bool ShowUnFollowButton { get => !ShowFollowButton; }

        public bool IsActiveUser { get; set; }

        /// <summary>
        /// Plain stored value with no change notification.
        /// </summary>
        public string TelephoneNumber
        {
            get => _telePhoneNumber;
            set
            {
                _telePhoneNumber = value;
            }
        }
    }
}
