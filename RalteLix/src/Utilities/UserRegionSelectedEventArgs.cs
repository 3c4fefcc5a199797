/*
 * Event data that carries the user region that was selected; the value is set once, in the
 * constructor.
 */
using RalteLix.Common.Models.Tx;

namespace RalteLix.Utilities
{
    public class UserRegionSelectedEventArgs
    {
        public UserRegionSelectedEventArgs(UserRegion selectedRegion)
        {
            SelectedRegion = selectedRegion;
        }

        public UserRegion SelectedRegion { get; private set; }
    }
}
