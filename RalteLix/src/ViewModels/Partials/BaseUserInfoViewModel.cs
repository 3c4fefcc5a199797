/*
 * Represents a person shown beside a list item. Its data is fixed at construction, except
 * TotalGrounds, and the image sources and club details are worked out on each read. The User
 * overload copies the id, avatar id, name and club from the model into the main constructor.
 * Tapping the user sends their id to ProfilePage.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Mvvm;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// A user as shown beside an item: avatar, name and club badge. Tapping the user opens their
    /// profile.
    /// </summary>
    public class BaseUserInfoViewModel : BindableBase
    {
        protected readonly IAuthenticationService Authentication;
        protected readonly IAvatarService Avatars;
        protected readonly INavigationService NavigationService;

        private readonly string _avatarId;
        private readonly Club _club;

        /// <summary>
        /// This overload leaves TotalGrounds at 0; u must not be null, because its members are read
        /// in the constructor chain.
        /// </summary>
        public BaseUserInfoViewModel(IAuthenticationService authentication, IAvatarService avatars, INavigationService navigationService, User u)
            : this(authentication, avatars, navigationService, u.Id, u.AvatarId, u.FullName, u.Club)
        {
        }

        /// <summary>
        /// Club and totalGrounds are optional, so callers without them can omit them; a null club
        /// gives a null ClubName and ClubBadgeUri.
        /// </summary>
        public BaseUserInfoViewModel(IAuthenticationService authentication,
                                     IAvatarService avatars,
                                     INavigationService navigationService,
                                     int userId,
                                     string avatarId,
                                     string fullName,
                                     Club club = null,
                                     int totalGrounds = 0)
        {
            Authentication = authentication;
            Avatars = avatars;
            NavigationService = navigationService;
            UserId = userId;
            _avatarId = avatarId;
            FullName = fullName;
            _club = club;
            TotalGrounds = totalGrounds;

            UserClickedCommand = new AsyncCommand(UserClicked);
        }

        private async Task UserClicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("ProfilePage", p);
        }

        public int UserId { get; }

        public string FullName { get; }

        /// <summary>
        /// Evaluated on each read against the current signed-in user, so it follows changes in who
        /// is signed in.
        /// </summary>
        public bool IsMe => UserId == Authentication.CurrentUser.Id;

        /// <summary>
        /// Each read asks the avatar service for a new ImageSource.
        /// </summary>
        public ImageSource AvatarSource => Avatars.ProfileImage(_avatarId);

        public ImageSource BestFallbackAvatarSource => Avatars.BestFallbackProfileImage(_avatarId, UserId);

        public string ClubName => _club?.Name;

        public string ClubBadgeUri => _club?.BadgeUri;

        private int _totalGrounds;
        /// <summary>
        /// The only value with change notification, so it can be updated after the row is shown.
        /// </summary>
        public int TotalGrounds
        {
            get => _totalGrounds;
            set => SetProperty(ref _totalGrounds, value);
        }

        public ICommand UserClickedCommand { get; }
    }
}
