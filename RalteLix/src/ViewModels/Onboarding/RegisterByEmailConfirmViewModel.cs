/*
 * Runs the shared confirm step of RegisterConfirmViewModel for a code sent by email, and shows the
 * address it went to.
 */
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using TinyMessenger;

namespace RalteLix.ViewModels.Onboarding
{
    /// <summary>
    /// The registration step that RegisterViewModel opens: the code went to the email address.
    /// </summary>
    public class RegisterByEmailConfirmViewModel : RegisterConfirmViewModel
    {
        public RegisterByEmailConfirmViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(analyticsLoggingService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
        }

        /// <summary>
        /// Switches the base class onto its email verification path.
        /// </summary>
        protected override bool VerifyByEmail => true;

        public string Email => User?.EmailAddress;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Email is derived from User, so its change is raised only after base.OnNavigatedTo
            // has run.
            base.OnNavigatedTo(parameters);
            RaisePropertyChanged(nameof(Email));
        }
    }
}
