/*
 * Links a user to a ground with a creation time; GetUserId returns the CreatedById field rather
 * than CreatedBy.Id, so it works even when CreatedBy is null.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class Bookmark : IUserCentricEntity
    {
        public Guid Id { get; set; }

        public DateTime CreatedUtc { get; set; }

        public User CreatedBy { get; set; }
        public int CreatedById { get; set; }

        public Ground Ground { get; set; }
        public int GroundId { get; set; }

        public int GetUserId()
        {
            return CreatedById;
        }
    }
}
