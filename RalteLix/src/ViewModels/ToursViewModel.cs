/*
 * Reuses the grounds list with two changes: the visits shown are the profile's tour visits, and
 * screen views are logged under the name Tours.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using TinyMessenger;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// The grounds a user has toured, listed and sorted as the grounds list is.
    /// </summary>
    public class ToursViewModel : GroundsViewModel
    {
        public ToursViewModel(IAnalyticsLoggingService analyticsLoggingService, IPageDialogService pageDialogService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
            : base(analyticsLoggingService, pageDialogService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
        }

        /// <summary>
        /// Only ToursVisits is read from the profile, and the profile's other visit lists are not
        /// shown here.
        /// </summary>
        protected override IEnumerable<VisitSummary> VisitsOf(Common.Models.Tx.Profile profile) => profile.ToursVisits;

        protected override string ScreenName => "Tours";
    }
}
