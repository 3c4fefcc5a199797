/*
 * Base for the app's Prism view models. It holds the services every page shares and the busy,
 * loading, saving and title flags that views bind to. It also provides empty navigation hooks that
 * subclasses override. BackClickedCommand routes to GoBack, and LogScreenView sends a screen_view
 * analytics event.
 */
using RalteLix.Services.Interfaces;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Implements Prism's navigation-aware and destructible hooks with empty bodies, so subclasses
    /// override only the ones they need.
    /// </summary>
    public abstract class PrismBaseViewModel : BindableBase, INavigationAware, IDestructible
    {
        public INavigationService NavigationService;
        public IAnalyticsLoggingService AnalyticsLoggingService { get; }

        public IAuthenticationService Authentication;
        public IAvatarService Avatars;
        public IClubDataService Clubs;
        public IVisitsService Visits;
        public IProfileService Profiles;
        public IUserRegionService UserRegions;

        public TinyMessenger.ITinyMessengerHub Messaging;

        private bool isBusy = false;
        /// <summary>
        /// isLoading starts true, so views show loading until a subclass clears it.
        /// </summary>
        private bool isLoading = true;
        private string title = string.Empty;
        private bool isSaving;

        public PrismBaseViewModel(
            INavigationService navigationService,
            IAnalyticsLoggingService analyticsLoggingService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            TinyMessenger.ITinyMessengerHub messaging)
        {
            AnalyticsLoggingService = analyticsLoggingService;
            NavigationService = navigationService;
            UserRegions = userRegions;
            Authentication = authentication;
            Profiles = profiles;
            Avatars = avatars;
            Clubs = clubs;
            Visits = visits;
            Messaging = messaging;
            // The back command is created here, so every subclass shares the same back behaviour
            // unless it replaces the command.
            BackClickedCommand = new AsyncCommand(BackClicked);
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }

        public bool IsSaving
        {
            get { return isSaving; }
            set { SetProperty(ref isSaving, value); }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public virtual void Destroy()
        {
        }

        public ICommand BackClickedCommand { get; set; }

        private async Task BackClicked()
        {
            await GoBack();
        }

        /// <summary>
        /// First tries relative navigation to the parent page. When Prism reports that this failed,
        /// it falls back to a plain GoBackAsync.
        /// </summary>
        public async Task GoBack()
        {
            var goBackResult = await this.NavigationService.NavigateAsync("../");
            if (!goBackResult.Success)
            {
                await this.NavigationService.GoBackAsync();
                
            }
        }

        /// <summary>
        /// screen_name and screen_class are both set to screenName unless the caller already
        /// supplied screen_name. A dictionary passed in gets these keys added in place.
        /// </summary>
        public void LogScreenView(string screenName, Dictionary<string, string> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }
            if (!parameters.ContainsKey("screen_name"))
            {
                parameters.Add("screen_name", screenName);
                parameters.Add("screen_class", screenName);
            }
            // Every call sends the same event name, screen_view; only the parameters differ
            // between screens.
            AnalyticsLoggingService.LogEvent("screen_view", parameters);
        }
    }
}
