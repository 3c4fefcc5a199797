/*
 * Drives the real app through the host's text screen to check the Grounds tab: league browsing,
 * search, clubs nearby, the ground page and favourites. Each test makes its own AppSession, signs
 * a member in and opens the Grounds page through OpenGrounds. It then finds lines and taps them on
 * the rendered screen. Results are checked both on the screen and through services resolved from
 * the app's container. The helpers find checkboxes by where they sit relative to their labels:
 * Tick taps the line after a ground's name, and TapBox taps the line before a label.
 */
using System;
using System.Linq;
using System.Threading;
using MarcTron.Plugin.Controls;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Xamarin.Essentials.Testing;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>
    /// The grounds jobs, from the Grounds tab of a signed-in member: browse and search with the
    /// visits batch, clubs nearby, the ground page and favourites.
    /// </summary>
    public class GroundsTests
    {
        /// <summary>
        /// Signs a new member in, starts the app and opens the Grounds tab's page. Until every tab
        /// page is registered MainPage can't be built, so the page is opened from the app itself.
        /// </summary>
        private static string OpenGrounds(AppSession app)
        {
            // Registering before Start stores the signed-in user, so the app's first run starts
            // signed in.
            app.Register("Gina Hopper", "gina@example.com");
            app.Start();
            // The task from NavigateAsync is dropped inside the lambda; the screen is read
            // afterwards with Screen().
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("NavigationPage/AddGroundsPage"); });
            return app.Host.Screen();
        }

        private static string OpenNorthernPremier(AppSession app)
        {
            OpenGrounds(app);
            // FindAndTap returns the screen drawn after the tap, so this helper's result is the
            // Northern Premier page.
            app.Host.FindAndTap("Browse");
            app.Host.FindAndTap("England");
            return app.Host.FindAndTap("Northern Premier");
        }

        /// <summary>The search runs once typing has stopped for half a second.</summary>
        private static string Search(AppSession app, string text)
        {
            app.Host.Type("Search", text);
            // 800 ms waits out the half-second pause with 300 ms to spare before the screen is
            // read.
            Thread.Sleep(800);
            return app.Host.Screen();
        }

        /// <summary>
        /// Visits(true) is blocked on with Result, and the ground ids are sorted so that
        /// Assert.Equal can compare them with a fixed array.
        /// </summary>
        private static int[] VisitedGrounds(AppSession app, int visitType = 1) =>
            app.Resolve<IVisitsService>().Visits(true).Result.Where(v => v.VisitType == visitType).Select(v => v.GroundId).OrderBy(g => g).ToArray();

        /// <summary>The tick box on the line after the ground's name.</summary>
        private static string Tick(AppSession app, string ground)
        {
            // Reads the screen before searching Current's lines, as TapBox also does.
            app.Host.Screen();
            // First throws when no line holds the bracketed name, and that fails the test here.
            var name = app.Host.Current.Lines.First(l => l.Text.Contains("[" + ground + "]"));
            return app.Host.Tap(name.Number + 1);
        }

        [Fact]
        public void BrowseByCountryLeagueAndClub_TicksAndSavesVisits()
        {
            using var app = new AppSession();
            var screen = OpenNorthernPremier(app);
            Assert.Contains("Millbrook Town", screen);
            // Before anything is ticked, the page offers no Save.
            Assert.DoesNotContain("[Save]", screen);

            Tick(app, "Millbrook Park");
            screen = app.Host.FindAndTap("Save");

            Assert.DoesNotContain("[Save]", screen);
            // Only Millbrook Park was saved, and it is read back as ground id 1.
            Assert.Equal(new[] { 1 }, VisitedGrounds(app));
            var me = app.Resolve<IAuthenticationService>().CurrentUser;
            // The profile's match-visit count follows the saved tick: one ground saved gives a
            // count of 1.
            Assert.Equal(1, app.Resolve<IProfileService>().UserProfileAsync(me.Id).Result.TotalMatchVisits);

            // The ground page shows it visited for a match.
            screen = app.Host.FindAndTap("Millbrook Park");
            Assert.Contains("GroundOverviewPage", screen);
            // The checkbox sits on the line above its label, so its number is the label's number
            // minus one.
            var box = app.Host.Current.Lines.First(l => l.Text.Contains("For a match")).Number - 1;
            Assert.Contains("checkbox [x]", app.Host.Current.Line(box).Text);
        }

        [Fact]
        public void VisitsBatch_TickThenUntickSavesNothing_AndLeavingClearsIt()
        {
            using var app = new AppSession();
            OpenNorthernPremier(app);
            var visits = app.Resolve<IVisitsService>();

            Tick(app, "Kestrel Road");
            // A second tick on the same ground returns it to its starting state, so nothing is
            // left to save.
            var screen = Tick(app, "Kestrel Road");
            Assert.DoesNotContain("[Save]", screen);
            Assert.False(visits.IsDirty());

            screen = Tick(app, "Riverside Lane");
            Assert.Contains("[Save]", screen);
            // Going back while a tick is pending drops the batch instead of saving it.
            app.Host.Back();
            Assert.False(visits.IsDirty());

            // Coming back, nothing was saved and nothing is pending.
            screen = app.Host.FindAndTap("Northern Premier");
            Assert.DoesNotContain("[Save]", screen);
            Assert.Empty(VisitedGrounds(app));
        }

        [Fact]
        public void SearchByTeam_TicksAndSavesVisits()
        {
            using var app = new AppSession();
            OpenGrounds(app);
            app.Host.FindAndTap("Search");

            // "chalk" matches Chalk Hill United and lists its ground, Old Meadow, with no
            // Millbrook grounds.
            var screen = Search(app, "chalk");
            Assert.Contains("Chalk Hill United", screen);
            Assert.Contains("[Old Meadow]", screen);
            Assert.DoesNotContain("Millbrook", screen);

            Tick(app, "Old Meadow");
            app.Host.FindAndTap("Save");
            // Old Meadow is saved as ground id 8.
            Assert.Equal(new[] { 8 }, VisitedGrounds(app));

            // The advanced search (its tile is hidden) lists grounds by name and opens them.
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("GroundsByAdvancedSearchPage"); });
            screen = Search(app, "orchard");
            Assert.Contains("The Orchard", screen);
            screen = app.Host.FindAndTap("The Orchard");
            Assert.Contains("Canterbury", screen);
        }

        [Fact]
        public void ClubsNearby_ShowsTheNearestGroundsAsPins()
        {
            // The coordinates are set before AppSession is built so the app sees them from its
            // first run.
            Environment.SetEnvironmentVariable("RALTELIX_LAT", "56.39");
            Environment.SetEnvironmentVariable("RALTELIX_LON", "-3.43");
            try
            {
                using var app = new AppSession();
                OpenGrounds(app);
                var screen = app.Host.FindAndTap("Nearby");

                var pins = app.Host.Current.Lines.Where(l => l.Text.StartsWith("- ")).Select(l => l.Text).ToList();
                // Exactly twelve pins are expected, and Glenbrae Park is listed first.
                Assert.Equal(12, pins.Count);
                Assert.StartsWith("- Glenbrae Park", pins[0]);
            }
            finally
            {
                // The variables are process-wide, so they are cleared even on failure to keep them
                // out of later tests.
                Environment.SetEnvironmentVariable("RALTELIX_LAT", null);
                Environment.SetEnvironmentVariable("RALTELIX_LON", null);
            }
        }

        [Fact]
        public void GroundPage_MarksVisitedAndUndoes_Favourites_AddressAndTickets()
        {
            using var app = new AppSession();
            // The ad request list is shared, so it is cleared under its lock; otherwise an earlier
            // test's banner request could satisfy the check below.
            lock (MTAdView.Requests) MTAdView.Requests.Clear();
            // The device action record is static, so earlier tests' entries are cleared before the
            // address and phone taps are checked.
            DeviceActions.Clear();
            OpenGrounds(app);
            app.Host.FindAndTap("Search");
            Search(app, "york");
            var screen = app.Host.FindAndTap("Riverside Lane");
            Assert.Contains("Capacity 6100", screen);
            Assert.Contains("Home of", screen);
            Assert.Contains("No reviews yet", screen);
            Assert.Contains("[Add a review]", screen);
            Assert.Contains(MTAdView.Requests, r => r.Contains("banner"));

            // Visited for a match and on a tour, then the match undone.
            TapBox(app, "For a match");
            TapBox(app, "On a tour");
            app.Host.FindAndTap("Save");
            // Riverside Lane is ground 3. After "For a match" it appears under type 1, and after
            // "On a tour" under type 2.
            Assert.Equal(new[] { 3 }, VisitedGrounds(app, 1));
            Assert.Equal(new[] { 3 }, VisitedGrounds(app, 2));
            // Unticking only the match box removes the type 1 visit and leaves the tour visit in
            // place.
            TapBox(app, "For a match");
            screen = app.Host.FindAndTap("Save");
            Assert.DoesNotContain("[Save]", screen);
            Assert.Empty(VisitedGrounds(app, 1));
            Assert.Equal(new[] { 3 }, VisitedGrounds(app, 2));

            var favourites = app.Resolve<IFavouritesService>();
            screen = app.Host.FindAndTap("Add to favourites");
            Assert.Contains("[Remove from favourites]", screen);
            Assert.Equal("Riverside Lane", Assert.Single(favourites.GetFavourites().Result).Name);
            screen = app.Host.FindAndTap("Remove from favourites");
            Assert.Contains("[Add to favourites]", screen);
            Assert.Empty(favourites.GetFavourites().Result);

            // Tapping the address and then the phone number each leave an entry in DeviceActions,
            // checked next.
            app.Host.FindAndTap("Riverside Lane, York");
            app.Host.FindAndTap("01904 555 030");
            Assert.Contains(DeviceActions.Entries, e => e.Contains("maps?q=Riverside Lane, York YO30 7DG"));
            Assert.Contains(DeviceActions.Entries, e => e.Contains("01904 555 030"));
        }

        [Fact]
        public void GroundPage_UntickingTheMatchOfALoggedMatchRemovesItsVisit_AndAGroundThatFailsToLoadStopsLoading()
        {
            using var app = new AppSession();
            OpenGrounds(app);
            // A logged match at ground 3 counts as a type 1 visit without any tick on the ground
            // page.
            app.Resolve<IVisitsService>().AddVisitsInstance(new VisitInstance { GroundId = 3, ClubHomeId = 3, ClubVisitingId = 1, Date = new DateTime(2025, 9, 6) }).Wait();
            Assert.Equal(new[] { 3 }, VisitedGrounds(app, 1));
            app.Host.FindAndTap("Search");
            Search(app, "york");
            app.Host.FindAndTap("Riverside Lane");

            TapBox(app, "For a match");
            var screen = app.Host.FindAndTap("Save");
            Assert.DoesNotContain("[Save]", screen);
            Assert.Empty(VisitedGrounds(app, 1));

            // The test's name treats ground 999 as one that fails to load; the page must not stay
            // marked "(busy)".
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("GroundOverviewPage", new Prism.Navigation.NavigationParameters { { "groundId", 999 } }); });
            Assert.DoesNotContain("(busy)", app.Host.Screen());
        }

        [Fact]
        public void GroundPage_ListsItsReviews_AndDeletesOwnFromTheOptions()
        {
            using var app = new AppSession();
            OpenGrounds(app);
            var me = app.Resolve<IAuthenticationService>().CurrentUser;
            app.Resolve<IReviewsService>().AddReview(new Review { Title = "Great terrace", Content = "Loud", GroundId = 3, CreatedById = me.Id, Rating = 4 }).Wait();
            app.Host.FindAndTap("Search");
            Search(app, "york");

            var screen = app.Host.FindAndTap("Riverside Lane");
            Assert.Contains("Great terrace", screen);
            Assert.Contains("[View all reviews (1)]", screen);

            // The control labelled icon:f142 leads to "Delete review", and "Delete" is tapped
            // after it.
            app.Host.FindAndTap("icon:f142");
            app.Host.FindAndTap("Delete review");
            screen = app.Host.FindAndTap("Delete");
            Assert.DoesNotContain("Great terrace", screen);
            Assert.Contains("No reviews yet", screen);
        }

        private static void TapBox(AppSession app, string label)
        {
            app.Host.Screen();
            // First throws when no line equals the label exactly.
            app.Host.Tap(app.Host.Current.Lines.First(l => l.Text == label).Number - 1);
        }

        [Fact]
        public void Favourites_ListSortAndRemove()
        {
            using var app = new AppSession();
            OpenGrounds(app);
            var favourites = app.Resolve<IFavouritesService>();
            // Adds ground 7 and then ground 1; by default Millbrook Park is listed before The
            // Orchard.
            favourites.AddFavourite(7).Wait();
            favourites.AddFavourite(1).Wait();

            var screen = app.Host.FindAndTap("Favourites");
            // The screen is passed as the failure message so that a wrong order shows what was
            // drawn.
            Assert.True(screen.IndexOf("Millbrook Park") < screen.IndexOf("The Orchard"), screen);

            app.Host.FindAndTap("Name A-Z");
            // After "Name A-Z" and then "Name Z-A", the names run in descending order, so The
            // Orchard comes first.
            screen = app.Host.FindAndTap("Name Z-A");
            Assert.True(screen.IndexOf("The Orchard") < screen.IndexOf("Millbrook Park"), screen);

            // The remove button of the first row: The Orchard.
            app.Host.FindAndTap("icon:f004");
            screen = app.Host.Screen();
            Assert.DoesNotContain("The Orchard", screen);
            Assert.Contains("Millbrook Park", screen);
            // Assert.Single returns the one remaining favourite, which must be ground 1.
            Assert.Equal(1, Assert.Single(favourites.GetFavourites().Result).Id);
        }
    }
}
