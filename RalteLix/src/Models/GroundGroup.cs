using RalteLix.ViewModels.Partials;
using System.Collections.Generic;

namespace RalteLix.Models
{
    /// <summary>
    /// One group of a grouped ground list: a club's grounds under the club's name.
    /// </summary>
    public class GroundGroup : List<VisitedGroundViewModel>
    {
        public GroundGroup(IEnumerable<VisitedGroundViewModel> grounds) : base(grounds)
        {
        }

        public string GroupName { get; set; }
    }
}
