/*
 * Supplies the two navigation commands that let a match screen pick clubs and a ground, and is the
 * base of the editable-match view model. Each command only pushes a selection page. The chosen
 * value comes back later through navigation parameters, which derived classes read in
 * OnNavigatedTo. Ground picking can be switched off with a public flag, while club picking has no
 * such switch.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.Views;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Unity;
using Syncfusion.SfRating.XForms;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// Adds the picking commands on top of PrismBaseViewModel and passes every injected service
    /// straight to it.
    /// </summary>
    public class BaseClubSelectionViewModel : PrismBaseViewModel
    {
        public BaseClubSelectionViewModel(IAnalyticsLoggingService analyticsLoggingService,
                                                    INavigationService navigationService,
                                                    IAuthenticationService authentication,
                                                    IUserRegionService userRegions,
                                                    IProfileService profiles,
                                                    IAvatarService avatars,
                                                    IClubDataService clubs,
                                                    IVisitsService visits,
                                                    ITinyMessengerHub messaging)
                                                    : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            PickClubCommand = new AsyncCommand<string>(PickClubClicked);
            PickGroundCommand = new AsyncCommand(PickGroundClicked);
        }
        /// <summary>
        /// When false, PickGroundCommand still executes but returns without navigating, because the
        /// flag is checked inside the handler and is not part of the command's CanExecute.
        /// </summary>
        public bool GroundChangeEnabled = true;

        private async Task PickGroundClicked()
        {
            if (!GroundChangeEnabled)
            {
                return;
            }
            NavigationParameters navigationParams = new NavigationParameters();
            await NavigationService.NavigateAsync("GroundSelectionPage", navigationParams);
        }


        /// <summary>
        /// The command parameter is forwarded unchanged as "returnValueKey", so one command can
        /// serve more than one club picker that differs only by the key each binds.
        /// </summary>
        private async Task PickClubClicked(string returnValueKey)
        {
            NavigationParameters navigationParams = new NavigationParameters();
            navigationParams.Add("returnValueKey", returnValueKey);
            await NavigationService.NavigateAsync("ClubSelectionPage", navigationParams);
        }

        public ICommand PickClubCommand { get; }
        public ICommand PickGroundCommand { get; }

    }
}
