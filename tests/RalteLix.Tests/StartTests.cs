/*
 * These check the first screen the app shows: the intro page for someone with no stored user, and
 * the five tabs in a fixed order when a signed-in user is stored.
 */
using System.Linq;
using Xunit;

namespace RalteLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewUserSeesTheIntroScreen()
        {
            using var app = new AppSession();
            var screen = app.Start();

            Assert.Contains("IntroPage", screen);
            Assert.Contains("Create account", screen);
            Assert.Contains("Login", screen);

            app.Host.FindAndTap("View our privacy policy");
            // Opening the privacy policy is recorded as a device action rather than shown in the
            // app.
            Assert.Contains(Xamarin.Essentials.Testing.DeviceActions.Entries, e => e.Contains("raltelix.example/privacy"));
        }

        [Fact]
        public void StoredUserGoesStraightToTheFiveTabsInOrder()
        {
            using var app = new AppSession();
            app.Register("Ann", "ann@example.com");
            var screen = app.Start();

            Assert.Contains("(ProfilePage)", screen);
            // Only lines beginning with "tab: " are kept, and the trailing " *" marks the selected
            // Profile tab.
            var tabs = app.Host.Current.Lines.Select(l => l.Text).Where(t => t.StartsWith("tab: ")).ToArray();
            Assert.Equal(new[] { "tab: Profile *", "tab: Grounds", "tab: Add match", "tab: Ranking", "tab: Feed" }, tabs);
        }
    }
}
