/*
 * A photo of a ground with its creator, URI, title, orientation and an optional date taken;
 * CreatedById and GroundId hold the ids next to the navigation objects.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class Photo 
    {
        public Guid Id { get; set; }

        public DateTime CreatedUtc { get; set; }

        public User CreatedBy { get; set; }
        public int CreatedById { get; set; }

        public string Uri { get; set; }

        public string Title { get; set; }

        public bool IsLandscape { get; set; }

        public DateTime? DateTaken { get; set; }

        public Ground Ground { get; set; }
        public int GroundId { get; set; }
    }
}
