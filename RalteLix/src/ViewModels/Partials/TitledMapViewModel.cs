/*
 * Pairs a title with a set of map locations, as plain properties with no change notification.
 */
using System.Collections.Generic;

using Xamarin.Forms.BetterMaps;

namespace RalteLix.ViewModels.Partials
{
    public class TitledMapViewModel
    {

        public string Title { get; set; }

        public IEnumerable<MapLocationViewModel> Locations { get; set; }
    }
}
