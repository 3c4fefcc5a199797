/*
 * A user account with contact details, follow flags, region, club, home location and premium
 * expiry. IsPremium and WasPremium are derived by comparing PremiumExpiresOnUtc with the current
 * UTC time.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class User : IUserCentricEntity
    {
        public int Id { get; set; }

        public string FullName { get; set; }

        public string TelephoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public bool? EmailVerified { get; set; }

        public string AvatarId { get; set; }

        public string RegionCode { get; set; }

        public bool IFollow { get; set; }

        public bool FollowsMe { get; set; }

        public DateTime? PremiumExpiresOnUtc { get; set; }

        public bool IsPremium
        {
            get
            {
                // A null expiry gives false; an expiry later than now gives true.
                return this.PremiumExpiresOnUtc == null ? false : this.PremiumExpiresOnUtc > DateTime.UtcNow;
            }
        }

        public bool WasPremium
        {
            get
            {
                // True only once a set expiry has passed; a null expiry makes both flags false,
                // and an expiry exactly equal to now also leaves both false.
                return this.PremiumExpiresOnUtc == null ? false : this.PremiumExpiresOnUtc < DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Starts as NotSet until a home location type is assigned.
        /// </summary>
        public HomeLocationTypeEnum HomeLocationType { get; set; } = HomeLocationTypeEnum.NotSet;

        public MapPoint HomeLocation { get; set; }

        public DistanceTypeEnum DistanceType { get; set; }

        public bool IsDeleted { get; set; }

        public Club Club { get; set; }

        public int GetUserId()
        {
            return Id;
        }
    }
}
