/*
 * A notification about an activity: the acting user's id, name and avatar, the activity type and
 * target Guid, optional content and date, and separate Seen and Read flags.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class Notification
    {
        public int Id { get; set; }

        public string ActivityId { get; set; }

        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserAvatarId { get; set; }

        public string ActivityType { get; set; }

        public Guid TargetId { get; set; }

        public string Content { get; set; }

        public bool Seen { get; set; }

        public bool Read { get; set; }

        public string Verb { get; set; }

        public DateTime? Date { get; set; }
    }
}
