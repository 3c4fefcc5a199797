/*
 * Friend view model that also exposes a leaderboard position through IRankItem, reading Ranking
 * from the RankedFriend it wraps; all other behaviour comes from FriendViewModel.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.ViewModels.Interfaces;
using Prism.Navigation;

namespace RalteLix.ViewModels.Partials
{
    public class RankedFriendViewModel : FriendViewModel, IRankItem
    {
        private readonly RankedFriend _rf;

        public RankedFriendViewModel(RalteLix.Services.Interfaces.IAuthenticationService authentication, RalteLix.Services.Interfaces.IAvatarService avatars, INavigationService navigationService, RankedFriend rf)
            : base(authentication, avatars, navigationService, rf)
        {
            _rf = rf;
        }

        /// <summary>
        /// Read from the wrapped model on each access; it raises no change notification.
        /// </summary>
        public int Ranking
        {
            get => _rf.Ranking;
        }
    }
}
