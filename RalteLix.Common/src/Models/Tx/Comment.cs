/*
 * A comment attached to an activity through activityId, with the author's id, name and avatar
 * stored alongside the text and an optional date; GetUserId returns UserId.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class Comment : IUserCentricEntity
    {
        public int Id { get; set; }
        public string activityId { get; set; }

        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserAvatarId { get; set; }
        public string Content { get; set; }
        public DateTime? Date { get; set; }

        public int GetUserId()
        {
            return UserId;
        }
    }
}
