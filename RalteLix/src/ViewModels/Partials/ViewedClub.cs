/*
 * Adds an integer Rank to the generic Viewed record for clubs.
 */
using RalteLix.Common.Models.Tx;

namespace RalteLix.ViewModels.Partials
{
    public class ViewedClub : Viewed<Club>
    {
        public int Rank { get; set; }
    }
}
