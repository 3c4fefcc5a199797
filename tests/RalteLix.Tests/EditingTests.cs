using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Profile;
using Xamarin.Forms;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>
    /// Profile settings: each edit goes from EditProfilePage to its page, through the app's
    /// services to the stand-in server, and shows on the settings page when it comes back.
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// Used to register the member and, after account deletion, to show that a login with it is
        /// refused.
        /// </summary>
        private const string Email = "ann@raltelix.example";

        /// <summary>A signed-in member on the profile settings, opened as the profile tab opens it.</summary>
        internal static string OpenSettings(AppSession app)
        {
            app.Register("Ann Lee", Email);
            app.Start();
            // Navigation is queued on the app's loop through OnLoop, and the screen text is read
            // afterwards.
            app.Host.OnLoop(() => ((App)app.Host.App).NavigationService.NavigateAsync("NavigationPage/EditProfilePage"));
            return app.Host.Screen();
        }

        /// <summary>
        /// A session with no token, so a client built from it calls the server as a signed-out
        /// caller.
        /// </summary>
        private class NoSession : ISessionManager { public string AuthToken { get; set; } }

        /// <summary>Types into the team search and waits out the page's stopped-typing delay for the results.</summary>
        private static void SearchTeam(AppSession app, string text)
        {
            var screen = app.Host.Type("find your team", text);
            // Polls at most 40 times, 250 ms apart, about 10 seconds in all, until a [Select]
            // entry shows; if none shows it returns quietly and the next tap on [Select] is what
            // fails.
            for (var i = 0; i < 40 && !screen.Contains("[Select]"); i++)
            {
                Thread.Sleep(250);
                screen = app.Host.Screen();
            }
        }

        [Fact]
        public void NameChangeShows_EmptyNameIsRefused()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Name");

            app.Host.Type("Full name", "");
            // An empty name keeps the user on EditNamePage with the validation message instead of
            // saving.
            var screen = app.Host.FindAndTap("Save and update");
            Assert.Contains("(EditNamePage)", screen);
            Assert.Contains("Invalid name format", screen);

            app.Host.Type("Full name", "Ann Hope");
            screen = app.Host.FindAndTap("Save and update");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("Ann Hope", screen);
        }

        [Fact]
        public void EmailChangeIsVerifiedByTheServersCode_WrongCodeIsRefused()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Email");
            app.Host.Type("Email address", "ann.hope@raltelix.example");
            Assert.Contains("(EditContactFieldVerifyPage)", app.Host.FindAndTap("Send verification code"));

            // A code the server did not issue is refused with a message.
            app.Host.Type("Code", "00000");
            Assert.Contains("The verification code you entered is incorrect", app.Host.FindAndTap("Verify"));

            app.Host.Type("Code", app.Server.LastCodeFor("ann.hope@raltelix.example"));
            var screen = app.Host.FindAndTap("Verify");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("ann.hope@raltelix.example", screen);
        }

        [Fact]
        public void PhoneChangeIsStoredInE164_MalformedNumberShowsItsMessage()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Telephone");

            app.Host.Type("Phone number", "not a number");
            Assert.Contains("Phone number is an incorrect format", app.Host.FindAndTap("Send verification code"));

            // The number typed in national form must reach the server in E.164 form, since the
            // issued code is looked up under that form; the verify button on this page is labelled
            // Login.
            app.Host.Type("Phone number", "07700 900123");
            Assert.Contains("(EditTelephoneVerifyPage)", app.Host.FindAndTap("Send verification code"));
            app.Host.Type("Code", app.Server.LastCodeFor("+447700900123"));
            var screen = app.Host.FindAndTap("Login");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("+447700900123", screen);
        }

        [Fact]
        public void PhotoPickedFromTheGalleryIsUploadedAndShown()
        {
            var media = Directory.CreateTempSubdirectory("raltelix-media").FullName;
            var photo = Path.Combine(media, "me.png");
            // Fixed image bytes are written to a temporary folder for the gallery pick to return.
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGD4DwABBAEAwS2OUAAAAABJRU5ErkJggg=="));
            // Set before the AppSession is built, and cleared in finally so later tests do not
            // pick from this folder.
            Environment.SetEnvironmentVariable("RALTELIX_MEDIA_DIR", media);
            try
            {
                using var app = new AppSession();
                OpenSettings(app);
                app.Host.FindAndTap("image:");
                app.Host.FindAndTap("Gallery");
                var screen = app.Host.FindAndTap("Save and update");

                // The avatar id is read from the signed-in user after the save.
                var avatarId = app.Resolve<IAuthenticationService>().CurrentUser.AvatarId;
                Assert.Contains("(EditProfilePage)", screen);
                Assert.Contains(avatarId, screen);
                using var http = new HttpClient();
                // Downloads the stored avatar from the server's media URL and requires it to match
                // the picked file byte for byte.
                Assert.Equal(File.ReadAllBytes(photo), http.GetByteArrayAsync($"{app.Server.MediaUrl}/avatars/{avatarId}").Result);
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALTELIX_MEDIA_DIR", null);
            }
        }

        [Fact]
        public void ClubIsFoundJoinedWithItsGroundAsHome_ThenLeft()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Select club");
            SearchTeam(app, "Foundry");
            var screen = app.Host.FindAndTap("[Select]");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("Foundry Athletic", screen);
            // Joining a club also sets the home location to the club's ground, which shows on the
            // settings page.
            Assert.Contains("Foundry Athletic's ground", screen);

            app.Host.FindAndTap("Foundry Athletic");
            // Leaving runs the current page's LeaveClubCommand on the app loop rather than through
            // a tap.
            app.Host.OnLoop(() => ((EditClubViewModel)app.Host.Current.Page.BindingContext).LeaveClubCommand.Execute(null));
            screen = app.Host.Screen();
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("Select club", screen);
            Assert.DoesNotContain("Foundry Athletic", screen);
        }

        [Fact]
        public void HomeIsTheDevicesLocation_OrTheTeamsGround()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Home location");
            // Choosing the current location marks that option as selected before saving.
            Assert.Contains("(o) My current location", app.Host.FindAndTap("Use my current location"));
            var screen = app.Host.FindAndTap("Save and update");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("53.481, -2.243", screen);

            app.Host.FindAndTap("Home location");
            // A team is chosen through the same delayed search before its ground is picked as
            // home.
            app.Host.FindAndTap("Select your team");
            SearchTeam(app, "Foundry");
            app.Host.FindAndTap("[Select]");
            app.Host.FindAndTap("My team's ground");
            screen = app.Host.FindAndTap("Save and update");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("Foundry Athletic's ground", screen);
        }

        [Fact]
        public void DistanceUnitsChangeToKilometres()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Distance");
            app.Host.FindAndTap("Kilometers");
            var screen = app.Host.FindAndTap("Save and update");
            Assert.Contains("(EditProfilePage)", screen);
            Assert.Contains("Kilometers", screen);
            // Besides the screen, the signed-in user's stored distance type must have changed.
            Assert.Equal(DistanceTypeEnum.Kilometers, app.Resolve<IAuthenticationService>().CurrentUser.DistanceType);
        }

        [Fact]
        public void DeletedAccountGoesToLogoutAndCanNoLongerSignIn()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Delete account");
            app.Host.Type("editor", "Too busy");
            app.Host.FindAndTap("Send feedback");
            app.Host.FindAndTap("Permanently delete my account");
            // Deleting the account ends on IntroPage with no signed-in user.
            Assert.Contains("(IntroPage)", app.Host.Screen());
            Assert.Null(app.Resolve<IAuthenticationService>().CurrentUser);

            var client = new ApiClient(app.Server.BaseUrl, null, null, null, null, new NoSession(), null);
            // A fresh signed-out client that tries to log in with the deleted email gets
            // IncorrectEmail, so the server no longer knows the account.
            Assert.Equal(AuthErrorReason.IncorrectEmail, client.LoginByEmail(Email).Result.Error);
        }

        [Fact]
        public void LogoutSignsTheUserOutToTheIntroScreen()
        {
            using var app = new AppSession();
            OpenSettings(app);
            app.Host.FindAndTap("Logout");
            Assert.Contains("(IntroPage)", app.Host.Screen());
            // Logout clears the current user as well as returning to the intro screen.
            Assert.Null(app.Resolve<IAuthenticationService>().CurrentUser);
        }
    }
}
