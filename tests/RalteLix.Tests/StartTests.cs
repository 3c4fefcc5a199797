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
            Assert.Contains(Xamarin.Essentials.Testing.DeviceActions.Entries, e => e.Contains("raltelix.example/privacy"));
        }
    }
}
