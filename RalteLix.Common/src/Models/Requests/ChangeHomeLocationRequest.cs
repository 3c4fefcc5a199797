/*
 * Request carrying a user's new home location as a MapPoint plus its location type; GetUserId
 * returns UserId through IUserCentricEntity.
 */
using RalteLix.Common.Models.Tx;

namespace RalteLix.Common.Models.Requests
{
    public class ChangeHomeLocationRequest : IUserCentricEntity
    {
        public int UserId { get; set; }

        public HomeLocationTypeEnum HomeLocatoinType { get; set; }

        public MapPoint Location { get; set; }

        public int GetUserId()
        {
            return UserId;
        }
    }
}
