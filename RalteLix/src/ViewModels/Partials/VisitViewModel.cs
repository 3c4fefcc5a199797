using Prism.Navigation;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// One visited ground in a list, with the league its club plays in.
    /// </summary>
    public class VisitViewModel : GroundSummaryViewModel
    {
        public VisitViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public string League { get; set; }
    }
}
