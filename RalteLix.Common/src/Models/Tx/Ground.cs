/*
 * Ground describes a venue with its location, history, photos, clubs, reviews and statistics. Its
 * equality is based on Id through IEquatable, and GetHashCode returns that Id, so grounds behave
 * consistently as set members and dictionary keys. GroundBasic is a lightweight listing form, and
 * GroundStatistics holds match and visit counts plus the club that visits most.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Ground : IEquatable<Ground>
    {
        public Int32 Id { get; set; }

        public String Name { get; set; }

        public Int32 Capacity { get; set; }

        public Int32 YearOpened { get; set; }

        public String PitchDimensions { get; set; }

        public Int32 YearClosed { get; set; }

        public String Address { get; set; }

        public String TelephoneTickets { get; set; }

        /// <summary>
        /// A free-text location, held separately from the numeric Latitude and Longitude.
        /// </summary>
        public String Location { get; set; }

        public Double Latitude { get; set; }

        public Double Longitude { get; set; }

        public Boolean IsActive { get; set; }

        public string PhotoUri { get; set; }

        public IEnumerable<Photo> SummaryPhotos { get; set; }

        public Int32 TotalPhotos { get; set; }

        public IEnumerable<Club> Clubs { get; set; }

        public IEnumerable<Club> HistoryClubs { get; set; }

        /// <summary>
        /// Reviews wrapped in ItemsSummary, so they come with filters and a total count alongside
        /// the items.
        /// </summary>
        public ItemsSummary<Review> TopReviews { get; set; }

        public double Rating { get; set; }

        public Int32 HomeOfClubId { get; set; }

        public Club HomeOfClub { get; set; }

        /// <summary>
        /// Nullable, so null is distinct from an explicit false.
        /// </summary>
        public bool? IsBookmarked { get; set; }

        public Guid? UsersReviewId { get; set; }

        public Competition PrimaryCompetition { get; set; }

        public GroundStatistics Statistics { get; set; }

        /// <summary>
        /// Null gives false and the same reference gives true; otherwise two grounds are equal when
        /// their Ids match, whatever their other fields hold.
        /// </summary>
        public bool Equals(Ground other)
        {
            if (other == null)
                return false;

            if (Object.ReferenceEquals(this, other))
                return true;

            return Id.Equals(other.Id);
        }

        /// <summary>
        /// Kept consistent with Equals: for example, two Ground objects with Id 42 both hash to 42.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id;
        }
    }

    public class GroundBasic
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string HomeOf { get; set; }

        public bool IsActive { get; set; }
    }
    
    public class GroundStatistics
    {
        public int MatchesRecorded { get; set; }

        public int VisitsRecorded { get; set; }

        public Club MostVisitedBy { get; set; }
    }
}
