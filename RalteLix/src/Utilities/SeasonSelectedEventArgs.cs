/*
 * Event data that carries the season a user selected; the value is set once, in the constructor.
 */
using RalteLix.Common.Models.Tx;

namespace RalteLix.Utilities
{
    public class SeasonSelectedEventArgs
    {
        public SeasonSelectedEventArgs(Season selectedSeason)
        {
            SelectedSeason = selectedSeason;
        }

        public Season SelectedSeason { get; private set; }
    }
}
