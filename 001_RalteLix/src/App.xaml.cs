using System;
using System.Threading.Tasks;
using RalteLix.Services.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace RalteLix
{
    /// <summary>
    /// App entry point
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Each createTab becomes one tab of MainPage, in this order; the NavigationPage| prefix
        /// wraps that tab in its own navigation stack.
        /// </summary>
        public const string APP_INITIALIZATION_URL = "/MainPage?" +
                    "createTab=ProfilePage&" +
                    "createTab=NavigationPage|AddGroundsPage&" +
                    "createTab=NavigationPage|AddMatchPage&" +
                    "createTab=RankingPage&" +
                    "createTab=FeedPage";

        private DateTime? lastLoggedOut;

        public App()
#pragma warning disable CS0618
            : this(null)
#pragma warning restore CS0618
        {
        }

        IMemoryCache memoryCache = new MemoryCache(new MemoryCacheOptions());
        /// <inheritdoc />
        public App(IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();
            
            // Must run before any Sharpnado collection view is built.
            Sharpnado.CollectionView.Initializer.Initialize(true, false);

            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            VersionTracking.Track();

            // A signed-in user goes straight to the tabs; anyone else starts at the intro screen.
            if (Container.Resolve<IAuthenticationService>().CurrentUser != null)
            {
                await NavigationService.NavigateAsync(APP_INITIALIZATION_URL);
            }
            else
            {
                await NavigationService.NavigateAsync("/IntroPage");
            }
        }

        public async Task RedirectToLogout()
        {
            if (lastLoggedOut != null)
            {
                // Redirects within 60 seconds of the previous one are dropped, so a burst of
                // failed calls opens the logout page once. The check uses local time, so a clock
                // change can shorten or lengthen the window.
                if (DateTime.Now.Subtract((DateTime)lastLoggedOut).TotalSeconds < 60) return;
            }

            // The time is stored before navigating, so a second call arriving while this
            // navigation is awaited is already suppressed.
            lastLoggedOut = DateTime.Now;

            await NavigationService.NavigateAsync("LogoutPage");
        }
        protected override void OnStart()
        {
            AppCenter.Start(
                "android=YOUR_APPCENTER_ANDROID_SECRET;" +
                "ios=YOUR_APPCENTER_IOS_SECRET;",
                typeof(Analytics),
                typeof(Crashes));
        }
    }
}
