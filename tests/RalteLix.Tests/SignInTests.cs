/*
 * These tests drive sign-in, registration and sign-out from the intro screen onward, tapping and
 * typing on the rendered screen text. Verification codes are read from the server with
 * LastCodeFor, so each test completes the email or phone round trip without a real message. Some
 * pages load data off the UI loop, so ScreenShowing polls until the expected text appears before
 * the test acts on it. Success is judged by MainPage being the tabbed MainPage and by the
 * authentication service's CurrentUser. Restart checks that a sign-in, or a sign-out, survives
 * into the next run.
 */
using System;
using System.Threading;
using RalteLix.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace RalteLix.Tests
{
    public class SignInTests
    {
        private static AppSession NewApp() => new AppSession();

        /// <summary>Reads the screen until it shows the text: work the app runs off the loop (Task.Run) is not waited for by the host.</summary>
        private static string ScreenShowing(AppSession app, string text)
        {
            var screen = app.Host.Screen();
            // At most 20 polls, 250 ms apart, so about five seconds. The last screen is returned
            // even if the text never appeared, leaving the caller's Assert to report the failure.
            for (var i = 0; i < 20 && !screen.Contains(text); i++)
            {
                Thread.Sleep(250);
                screen = app.Host.Screen();
            }
            return screen;
        }

        /// <summary>
        /// MainPage is read on the UI loop, and the test fails unless the app has switched to the
        /// tabbed MainPage.
        /// </summary>
        private static void AssertOnTabs(AppSession app) =>
            Assert.IsType<RalteLix.Views.MainPage>(app.Host.OnLoop(() => app.Host.App.MainPage));

        private static string OpenEmailCodePage(AppSession app, string email)
        {
            // This starts the app, so callers that use it must not have called Start already.
            app.Start();
            app.Host.FindAndTap("Login");
            app.Host.Type("Email address", email);
            return app.Host.FindAndTap("Next");
        }

        [Fact]
        public void LogInByEmailOpensTheTabsAndStaysSignedIn()
        {
            using var app = NewApp();
            // The member exists on the server but is not stored on the phone, so the app opens at
            // the intro screen.
            app.Register("Ann", "ann@example.com", storeAsSignedIn: false);

            Assert.Contains("LoginConfirmPage", OpenEmailCodePage(app, "ann@example.com"));
            app.Host.Type("Code", app.Server.LastCodeFor("ann@example.com"));
            app.Host.FindAndTap("Login");
            AssertOnTabs(app);
            Assert.Equal("ann@example.com", app.Resolve<IAuthenticationService>().CurrentUser.EmailAddress);

            // After a restart the app must go straight to the tabs with the same user, which shows
            // the sign-in was stored.
            app.Restart();
            AssertOnTabs(app);
            Assert.Equal("ann@example.com", app.Resolve<IAuthenticationService>().CurrentUser.EmailAddress);
        }

        [Fact]
        public void WrongCodeKeepsTheUserOnTheCodePage()
        {
            using var app = NewApp();
            app.Register("Ann", "ann@example.com", storeAsSignedIn: false);

            OpenEmailCodePage(app, "ann@example.com");
            // A code the server did not issue must keep the code page open with the error and
            // leave no current user.
            app.Host.Type("Code", "00000");
            var screen = app.Host.FindAndTap("Login");

            Assert.Contains("LoginConfirmPage", screen);
            Assert.Contains("That code was incorrect or has expired", screen);
            Assert.Null(app.Resolve<IAuthenticationService>().CurrentUser);
        }

        [Fact]
        public void MalformedEmailIsTurnedAway()
        {
            using var app = NewApp();

            // An address without "@" is refused before the code page, and the email page stays
            // open with its error.
            var screen = OpenEmailCodePage(app, "ann.example.com");

            Assert.Contains("LoginByEmailPage", screen);
            Assert.Contains("Invalid email address", screen);
        }

        [Fact]
        public void LogInByPhoneTurnsAwayAnUnknownNumberThenOpensTheTabs()
        {
            using var app = NewApp();
            app.Register("Bob", "bob@example.com", storeAsSignedIn: false, telephone: "+447700900123");
            app.Start();
            app.Host.FindAndTap("Login");
            app.Host.FindAndTap("login with your phone number");
            // Waits for the region prefix to load off the loop before typing, so the number is
            // read against it.
            ScreenShowing(app, "+44");

            app.Host.Type("Phone number", "07700 900999");
            // An unregistered number is refused first. Then the registered number in national form
            // reaches the code page, which shows it back.
            Assert.Contains("Phone number not found", app.Host.FindAndTap("Next"));

            app.Host.Type("Phone number", "07700 900123");
            var screen = app.Host.FindAndTap("Next");
            Assert.Contains("LoginConfirmPage", screen);
            Assert.Contains("07700 900123", screen);

            // The code is looked up by the full international number that the member registered
            // with.
            app.Host.Type("Code", app.Server.LastCodeFor("+447700900123"));
            app.Host.FindAndTap("Login");
            AssertOnTabs(app);
            Assert.Equal("bob@example.com", app.Resolve<IAuthenticationService>().CurrentUser.EmailAddress);
        }

        [Fact]
        public void RegisterWithAPickedRegionEndsSignedIn()
        {
            using var app = NewApp();
            app.Start();
            app.Host.FindAndTap("Create account");
            app.Host.Type("Name", "Cat");
            app.Host.Type("Email address", "cat@example.com");
            ScreenShowing(app, "+44");
            // Tapping the shown prefix opens the region list. Choosing Ireland is what makes
            // RegionCode come back as "IE" below.
            Assert.Contains("RegionSelectionPage", app.Host.FindAndTap("+44"));
            app.Host.FindAndTap("Ireland");

            Assert.Contains("RegisterByEmailConfirmPage", app.Host.FindAndTap("Create account"));
            app.Host.Type("Code", app.Server.LastCodeFor("cat@example.com"));
            Assert.Contains("RegisterSuccessPage", app.Host.FindAndTap("Complete"));
            Assert.Contains("FindClubPage", app.Host.FindAndTap("Select your team"));
            app.Host.Type("find your team", "brae");
            // Search results arrive off the loop, so the test waits for a "[Select]" button before
            // tapping it.
            ScreenShowing(app, "[Select]");
            app.Host.FindAndTap("[Select]");
            AssertOnTabs(app);
            Assert.Contains("Glenbrae Rovers", app.Host.FindAndTap("Edit profile"));

            var user = app.Resolve<IAuthenticationService>().CurrentUser;
            Assert.Equal("Cat", user.FullName);
            Assert.Equal("IE", user.RegionCode);
        }

        [Fact]
        public void RegisterThenSkipTheTeamOpensTheTabsWithNoClub()
        {
            using var app = NewApp();
            app.Start();
            app.Host.FindAndTap("Create account");
            app.Host.Type("Name", "Dee");
            app.Host.Type("Email address", "dee@example.com");
            app.Host.FindAndTap("Create account");
            app.Host.Type("Code", app.Server.LastCodeFor("dee@example.com"));
            app.Host.FindAndTap("Complete");
            app.Host.FindAndTap("Select your team");
            // Skipping the team still ends on the tabs, and the profile then offers "Select club"
            // instead of a club name.
            app.Host.FindAndTap("Skip");
            AssertOnTabs(app);
            Assert.Contains("Select club", app.Host.FindAndTap("Edit profile"));
        }

        [Fact]
        public void RegisterShowsOnlyTheLatestRefusal()
        {
            using var app = NewApp();
            app.Register("Bob", "bob@example.com", storeAsSignedIn: false, telephone: "+447700900123");
            app.Start();
            app.Host.FindAndTap("Create account");
            app.Host.Type("Name", "Cat");
            app.Host.Type("Email address", "cat@example.com");
            app.Host.Type("Phone number (optional)", "07700 900123");
            app.Host.FindAndTap("Create account");
            // The first attempt collides on the phone number only.
            Assert.Contains("Phone number in use", ScreenShowing(app, "Phone number in use"));

            // The second attempt uses a free number but a taken email, and only the new refusal
            // may be on screen. The earlier phone message has to be cleared.
            app.Host.Type("Email address", "bob@example.com");
            app.Host.Type("Phone number (optional)", "07700 900456");
            app.Host.FindAndTap("Create account");
            var screen = ScreenShowing(app, "Email in use");
            Assert.Contains("Email in use", screen);
            Assert.DoesNotContain("Phone number in use", screen);
        }

        [Fact]
        public void StaleTokenSignsTheUserOut()
        {
            using var app = NewApp();
            app.Register("Ann", "ann@example.com");
            // Register stored a valid signed-in user; overwriting the token afterwards leaves that
            // user with a token the server refuses.
            Preferences.Set("AuthCode", "stale-token");
            app.Start();

            // The tabs' first calls are refused, which signs the user out.
            Assert.Contains("(IntroPage)", ScreenShowing(app, "(IntroPage)"));
            var auth = app.Resolve<IAuthenticationService>();
            Assert.Null(auth.CurrentUser);
            // The sign-out must persist, so a restart opens at the intro page again.
            Assert.Contains("(IntroPage)", app.Restart());
        }
    }
}
