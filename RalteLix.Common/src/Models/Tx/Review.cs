/*
 * A user's review of a ground with a title, content, a numeric rating, an Archived flag and
 * attached photos; CreatedById and GroundId hold the ids next to the navigation objects.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Review
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public DateTime CreatedUtc { get; set; }

        public User CreatedBy { get; set; }
        public int CreatedById { get; set; }

        public string Content { get; set; }

        public Ground Ground { get; set; }
        public int GroundId { get; set; }

        public Double Rating { get; set; }

        public bool Archived { get; set; }

        public IEnumerable<Photo> Photos { get; set; }
    }
}
