/*
 * A contact's details: telephone number, name, avatar, club name, total grounds and a Following
 * flag; GetUserId returns UserId.
 */
namespace RalteLix.Common.Models.Tx
{
    public class ContactDetails : IUserCentricEntity
    {
        public string TelephoneNumber { get; set; }
        public int UserId { get; set; }
        public string AvatarId { get; set; }
        public bool Following { get; set; }
        public string Name { get; set; }
        public string ClubName { get; set; }
        public int TotalGrounds { get; set; }

        public int GetUserId()
        {
            return UserId;
        }
    }
}
