/*
 * Friend extends User with a TotalGrounds count, and RankedFriend adds a Ranking.
 */
namespace RalteLix.Common.Models.Tx
{
    public class Friend : User
    {
        public Friend()
        {
        }

        /// <summary>
        /// Copies only the listed User fields from u; PremiumExpiresOnUtc, EmailVerified, home
        /// location, DistanceType and IsDeleted keep their defaults.
        /// </summary>
        public Friend(User u)
        {
            AvatarId = u.AvatarId;
            Club = u.Club;
            EmailAddress = u.EmailAddress;
            FollowsMe = u.FollowsMe;
            FullName = u.FullName;
            Id = u.Id;
            IFollow = u.IFollow;
            RegionCode = u.RegionCode;
            TelephoneNumber = u.TelephoneNumber;
        }

        public int TotalGrounds { get; set; }
    }

    public class RankedFriend : Friend
    {
        public int Ranking { get; set; }
    }
}
