/*
 * Startup and resume logic for the Prism application. OnInitialized sets up the image cache,
 * culture, TLS, the Settings values and font names, then navigates to the loading page and starts
 * App Center, the Syncfusion license and the MonkeyCache id. StoreAPIKeys must run before the
 * license registration, which reads a value it fills in. OnResume uses a one-minute "appstatus"
 * cache entry to route the user without checking the network again on every resume.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using FFImageLoading;
using FFImageLoading.Config;
using MonkeyCache;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using Xamarin.Forms;
using RalteLix.Interfaces;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using RalteLix.Models;
using System.Net;
using Xamarin.Forms.Internals;

namespace RalteLix
{
    public partial class App : PrismApplication
    {
        protected override void OnInitialized()
        {
            // The memory cache limit is 12 * 1024 * 1024 = 12,582,912 bytes.
            var config = new Configuration
            {
                VerbosityLevel = VerbosityLevel.Info,
                MemoryCacheLimit = (12 * 1024 * 1024)
            };
            ImageService.Instance.Initialize(config);
            // The CultureInfo constructor throws if the stored culture name is not recognised,
            // which would abort startup here.
            SetCurrentCulture();
            // This is set before any navigation or service start in this method can open a
            // connection.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            StoreAPIKeys();
            LoadSettings();
            LoadFonts();
            InitializeComponent();
            // This call is not awaited, so the lines below run while navigation is still pending.
            NavigationService.NavigateAsync("LoadingPage");
         
            AppCenter.Start("android=YOUR-APPCENTER-ANDROID-SECRET;" +
                            "ios=ADD-HERE;" +
                            "uwp=ADD-HERE;", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));

            SyncfusionLicenseProvider.RegisterLicense(Helpers.Settings.SyncFusionLicense);
            // MonkeyCache uses this id for the location of its Barrel.Current store, which
            // OnResume reads.
            Barrel.ApplicationId = "RalteLix";
        }

        private void SetCurrentCulture()
        {
            var culture = new CultureInfo(Helpers.Settings.CurrentCultureInfo);

            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            // The DefaultThread values give threads created later the same culture, not just the
            // current thread.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        private void LoadFonts()
        {
            var projectName = GetType().Namespace;

            // Each name gets the resource prefix, e.g. "X" becomes "RalteLix.Resources.Fonts.X".
            // A second call would add the prefix twice.
            Helpers.AppSettingsHelper.DefaultBoldFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.DefaultBoldFontFamily}";
            Helpers.AppSettingsHelper.BoldFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.BoldFontFamily}";

            Helpers.AppSettingsHelper.DefaultMediumFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.DefaultMediumFontFamily}";
            Helpers.AppSettingsHelper.MediumFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.MediumFontFamily}";

            Helpers.AppSettingsHelper.DefaultRegularFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.DefaultRegularFontFamily}";
            Helpers.AppSettingsHelper.RegularFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.RegularFontFamily}";

            Helpers.AppSettingsHelper.DefaultLightFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.DefaultLightFontFamily}";
            Helpers.AppSettingsHelper.LightFontFamily = $"{projectName}.Resources.Fonts.{Helpers.AppSettingsHelper.LightFontFamily}";
        }

        private void LoadSettings()
        {
            Xamarin.Essentials.Preferences.Get("UserAccount", Helpers.Settings.InitialGameJson);
        }

        void StoreAPIKeys()
        {
            var MyAPPServices = "U3RyaXBlUHVibGlzaGFibGVLZXk= U3RyaXBlU2VjcmV0S2V5 R29vZ2xlTWFwc0FQSUtleQ== U3luY0Z1c2lvbkxpY2Vuc2U= SGVsaW9zVXJs QWNjb3VudEtpdElk QWNjb3VudEtpdEFQSUtleQ== QWRtb2JBd3dKZXRvbklEaW9zQm9hcmRHYW1lc0Fkcw== QWRtb2JBbmRyb2lkQXBwSUQ= QWRtb2JBZHM= U3RyaXBlVGVzdEtleQ== TGl2ZVN0cmlwZUtleQ==";

            // Each space-separated token is Base64-decoded in order, so each position in the
            // string maps to one index below.
            var APPKeys = MyAPPServices.Split(' ').Select(GetKey).ToList();

            // The highest index used is 11, so the string must split into at least twelve tokens
            // or this method throws.
            Helpers.Settings.StripePublishableKey = APPKeys[0];
            Helpers.Settings.StripeSecretKey = APPKeys[1];
            Helpers.Settings.GoogleMapAPIKey = APPKeys[2];
            Helpers.Settings.SyncFusionLicense = APPKeys[3];
            Helpers.Settings.AccountKitID = APPKeys[5];
            Helpers.Settings.AccountKitAPIKey = APPKeys[6];
            Helpers.Settings.AdmobAndroidQuiz = APPKeys[8];
            Helpers.Settings.AdmobId = APPKeys[9];
            Helpers.Settings.StripeTestKey = APPKeys[10];
            Helpers.Settings.StripeLiveKey = APPKeys[11];
        }

        private string GetKey(string apiKey)
        {
            // FromBase64String throws a FormatException on any token that is not valid Base64.
            byte[] data = Convert.FromBase64String(apiKey);
            string decodedString = Encoding.UTF8.GetString(data);

            return decodedString;
        }


        /// <summary>
        /// Prism calls this before OnInitialized, so every navigation name is registered before the
        /// first NavigateAsync.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();

            AppInitializer.Initialize(containerRegistry);

            RegisterForNavigation(containerRegistry);
        }

        private void RegisterForNavigation(IContainerRegistry containerRegistry)
        {
            var assembly = GetType().Assembly;
            // The search covers only this assembly, so types defined in other assemblies are not
            // registered here.
            var instances = assembly.GetTypes().GetSubclassesOf(typeof(Prism.Mvvm.BindableBase));

            foreach (var item in instances)
            {
                // Each type is keyed by its bare class name, so navigation strings must match that
                // name exactly.
                containerRegistry.RegisterForNavigation(item, item.Name);
            }            
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // The delay lets the app settle before routing; any code that runs in the meantime can
            // change the connection setting.
            await Task.Delay(2000);
            
            // While the entry has not expired, the last stored InternetConnect value is reused,
            // e.g. resuming 30 seconds after a check skips the probe.
            if (!Barrel.Current.IsExpired(key: "appstatus") && !Helpers.Settings.InternetConnect)
            {
                await NavigationService.NavigateAsync("/AnonymousMenuPage/NavigationPage/SchemaPage");
                return;
            }
            else if (!Barrel.Current.IsExpired(key: "appstatus") && Helpers.Settings.InternetConnect)
            {
                // Re-adding the entry here gives it a fresh one-minute expiry, so frequent resumes
                // keep using the cached result.
                Barrel.Current.Add(key: "appstatus", "Connected", expireIn: TimeSpan.FromMinutes(1));
                await NavigationService.NavigateAsync(new Uri("MainPage", UriKind.Relative));
                return;
            }

            // This line is reached only when the cached entry has expired, so the connection is
            // checked again and the result replaces the stored flag.
            Helpers.Settings.InternetConnect = CheckInternetService.CheckConnection;

            if (!Helpers.Settings.InternetConnect)
            {
                Barrel.Current.Add(key: "appstatus", "NotConnected", expireIn: TimeSpan.FromMinutes(1));
                // The absolute URI starting with "/" replaces the whole navigation stack with the
                // offline menu.
                await NavigationService.NavigateAsync("/AnonymousMenuPage/NavigationPage/SchemaPage");
            }
            else
            {
                Barrel.Current.Add(key: "appstatus", "Connected", expireIn: TimeSpan.FromMinutes(1));
                await NavigationService.NavigateAsync(new Uri("MainPage", UriKind.Relative));
            }
        }

    }


}
