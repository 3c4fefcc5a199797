/*
 * Tests the Profile tab: its counts, league progress, distances and map pins, another user's
 * profile, the pro-only stats and export, the season boundary, and updates made on other pages.
 * Data is seeded through services with Call, which starts each service call on the UI loop and
 * blocks until it finishes; the profile is opened afterwards. Loaded polls until the expected text
 * shows and no "(busy)" marker remains, since profile data loads off the loop. StartWithVisits
 * builds the common fixture, and BecomePro turns the member into a pro user through the store's
 * test hooks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Plugin.InAppBilling.Testing;
using Prism.Navigation;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace RalteLix.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Shows the Profile tab: MainPage with the Profile tab alone, the start URL's first tab, as
        /// the other tabs are other features' pages.
        /// </summary>
        private static string OpenProfile(AppSession app)
        {
            // With createTab=ProfilePage, MainPage is built with only the Profile tab. The wait
            // then targets that tab's line on the screen.
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("/MainPage?createTab=ProfilePage"); });
            return Loaded(app, app.Host.Screen(), "tab: Profile *");
        }

        /// <summary>The screen once it shows the text and no busy indicator: data loads off the loop, so a screen may come first.</summary>
        private static string Loaded(AppSession app, string screen, string text)
        {
            // Tries at most 100 times, 100 ms apart. The loop ends once the text is shown and
            // nothing is busy; after a timeout the Assert fails with the last screen.
            for (var i = 0; i < 100 && (!screen.Contains(text) || screen.Contains("(busy)")); i++)
            {
                System.Threading.Thread.Sleep(100);
                screen = app.Host.Screen();
            }
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>
        /// Taps the label, then waits until the resulting screen shows the given text and is no
        /// longer busy.
        /// </summary>
        private static string Tap(AppSession app, string tapText, string shows) => Loaded(app, app.Host.FindAndTap(tapText), shows);

        /// <summary>
        /// The service is resolved outside the loop, the call is started on it, and the returned
        /// task is then awaited synchronously from the test thread.
        /// </summary>
        private static R Call<T, R>(AppSession app, Func<T, Task<R>> call)
        {
            var service = app.Resolve<T>();
            return app.Host.OnLoop(() => call(service)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Every seeded match is clubs 2 v 3, 2-1; only the ground and the date vary.
        /// </summary>
        private static void AddMatch(AppSession app, int groundId, DateTime date) =>
            Call<IVisitsService, Guid>(app, v => v.AddVisitsInstance(new VisitInstance { GroundId = groundId, ClubHomeId = 2, ClubVisitingId = 3, HomeTeamGoals = 2, AwayTeamGoals = 1, Date = date }));

        private static void AddVisit(AppSession app, int groundId, int visitType) =>
            Call<IVisitsService, Guid>(app, v => v.Add(new VisitCompact { GroundId = groundId, VisitType = visitType, Date = DateTime.UtcNow }));

        /// <summary>A signed-in user who supports club 1 (home: Millbrook Park), saw a match at ground 2 and toured ground 3.</summary>
        private static AppSession StartWithVisits()
        {
            var app = new AppSession();
            app.Register("Ann Fan", "ann@fans.example");
            app.Start();
            // Joins club 1 before adding visits, so the profile has a supported club.
            Call<IAuthenticationService, bool>(app, a => a.JoinClub(1, true));
            // Visit type 1 at ground 2 counts as a ground; type 2 at ground 3 counts as a tour.
            AddVisit(app, 2, 1);
            AddVisit(app, 3, 2);
            AddMatch(app, 2, new DateTime(2025, 9, 6, 15, 0, 0));
            return app;
        }

        /// <summary>Buys the subscription through the app's own purchase path, after the store is given the purchase.</summary>
        private static void BecomePro(AppSession app)
        {
            // The billing hooks are static, so they are reset before the purchase is given and the
            // state from earlier tests is cleared.
            BillingTestHooks.Reset();
            BillingTestHooks.GivePurchase("raltelix_prem", DateTime.UtcNow);
            // The purchase succeeds only because the store already holds it; otherwise this
            // assertion fails.
            Assert.True(Call<IEntitlementsService, Services.PurchaseResult>(app, e => e.PurchaseSubscription()).Success);
        }

        [Fact]
        public void ProfileShowsCountsPinsAchievementsAndDistancesOfWhatTheUserAdded()
        {
            using var app = StartWithVisits();
            var screen = OpenProfile(app);

            // One ground (type-1 visit at 2), one tour (type 2 at 3) and one match; no reviews
            // were added.
            Assert.Contains("[1 grounds]", screen);
            Assert.Contains("[1 tours]", screen);
            Assert.Contains("[1 matches]", screen);
            Assert.Contains("[0 reviews]", screen);
            Assert.Contains("Northern Premier Division\n", screen.Replace("\r", ""));
            // Grounds 2 and 3 both count toward the league, giving 2 of its 4 grounds.
            Assert.Contains("2/4 grounds", screen);
            Assert.Contains("56 miles", screen);   // to the match at ground 2 and back
            Assert.Contains("127 miles", screen);  // to grounds 2 and 3 and back
            // The map's ItemsSource is read on the loop from the first tab's page; it holds one
            // pin each for grounds 2 and 3.
            var pins = app.Host.OnLoop(() => ((Views.ProfilePage)((TabbedPage)Application.Current.MainPage).Children[0])
                .MapContainer.Children.OfType<Xamarin.Forms.BetterMaps.Map>().Single().ItemsSource.Cast<object>().Count());
            Assert.Equal(2, pins);
        }

        [Fact]
        public void AnotherUsersProfileShowsTheirCountsAndFollowers()
        {
            using var app = new AppSession();
            // Bea's visit is added while she is signed in. Ann is then registered and the app
            // restarted, so the follow and the profile belong to Ann.
            var bea = app.Register("Bea Fan", "bea@fans.example");
            app.Start();
            AddVisit(app, 5, 1);
            app.Register("Ann Fan", "ann@fans.example");
            app.Restart();
            Call<IFollowsService, bool>(app, f => f.FollowUser(bea.Id));
            OpenProfile(app);

            // Navigating with a userId parameter shows another user's profile, which hides the
            // owner-only edit and subscribe buttons.
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("ProfilePage", new NavigationParameters { { "userId", bea.Id } }); });
            var screen = Loaded(app, app.Host.Screen(), "Bea Fan");

            Assert.Contains("[1 grounds]", screen);
            Assert.Contains("[1 followers]", screen);
            Assert.DoesNotContain("Edit profile", screen);
            Assert.DoesNotContain("Subscribe", screen);
            // Unfollowing turns the button back into Follow.
            Tap(app, "Unfollow", "[Follow]");
        }

        [Fact]
        public void EachCountOpensItsList()
        {
            using var app = StartWithVisits();
            OpenProfile(app);

            // Each count opens its list with the counted grounds ticked; Back returns to the
            // profile.
            Assert.Contains("checkbox [x]", Tap(app, "1 grounds", "The Foundry Ground"));
            app.Host.Back();
            Assert.Contains("checkbox [x]", Tap(app, "1 tours", "Riverside Lane"));
            app.Host.Back();
            // The achievements list opens a league's detail page. Two Backs are needed to reach
            // the profile again.
            Tap(app, "0 achievements", "Cymru Valleys League");
            var detail = Tap(app, "Northern Premier Division", "Kestrel Road");
            Assert.Contains("home of Preston Kestrels", detail);
            Assert.Contains("Subscribe to Premium", detail);  // the achievement's map is for pro users
            app.Host.Back();
            app.Host.Back();
            // The distance page repeats both totals shown on the profile.
            Tap(app, "Distance by matches", "56 miles to matches, 127 miles to grounds");
        }

        [Fact]
        public void StatsAndExportAreForProUsersOnly()
        {
            using var app = StartWithVisits();
            var screen = OpenProfile(app);
            Assert.Contains("[Subscribe to Premium]", screen);
            Assert.DoesNotContain("Stats", screen);
            Assert.DoesNotContain("Export", screen);

            BecomePro(app);
            screen = OpenProfile(app);
            Assert.DoesNotContain("Subscribe", screen);
            Assert.Contains("[Export my data]", screen);

            var analytics = Tap(app, "[Stats]", "chart: The 92");
            // Grounds 2 and 3 are visited out of 12 league grounds, which leaves 10.
            Assert.Contains("Visited: 2", analytics);     // grounds 2 and 3 of the 12 league grounds
            Assert.Contains("Remaining: 10", analytics);
            Assert.Contains("Total Matches\n  4. 1", analytics.Replace("\r", ""));
        }

        [Fact]
        public void ASeasonStartsOnTheFirstOfAugust()
        {
            using var app = new AppSession();
            app.Register("Ann Fan", "ann@fans.example");
            app.Start();
            var now = DateTime.Now;
            // The season start year is the current year from August on, and the previous year
            // before that. For example, in March of 2025 start is 2024, so the 31 July match falls
            // in 2023/24 and the 1 August match in 2024/25.
            var start = now.Month >= 8 ? now.Year : now.Year - 1;
            AddMatch(app, 3, new DateTime(start, 7, 31, 15, 0, 0));
            AddMatch(app, 4, new DateTime(start, 8, 1, 15, 0, 0));
            BecomePro(app);
            OpenProfile(app);

            // The stats title shortens the second year: start 2024 gives "2024/25". Each season
            // holds exactly one of the two matches.
            Assert.Contains("1 matches", Tap(app, "Season stats", $"{start}/{(start + 1) % 100}"));
            // The season picker lists the previous season with both years in full.
            Tap(app, "Change season", $"{start - 1}/{start}");
            Assert.Contains("1 matches", Tap(app, $"{start - 1}/{start}", $"{start - 1}/{start % 100}"));
        }

        [Fact]
        public void ExportWritesTheMatchesVisitsAndReviewsSheets()
        {
            using var app = StartWithVisits();
            Call<IReviewsService, Guid>(app, r => r.AddReview(new Review { GroundId = 2, Title = "Fine old stand", Content = "Worth the trip.", Rating = 4 }));
            BecomePro(app);
            OpenProfile(app);

            // Counting the entries first means only this export's share entry is examined; Single
            // fails if there is none or more than one.
            var before = Xamarin.Essentials.Testing.DeviceActions.Entries.Count;
            app.Host.FindAndTap("Export my data");
            var shared = Xamarin.Essentials.Testing.DeviceActions.Entries.Skip(before).Single(e => e.StartsWith("[share] file"));
            // The shared file's path follows the first ": " in the entry.
            using var book = new XLWorkbook(shared.Substring(shared.IndexOf(": ") + 2));

            Assert.Equal(new[] { "Matches", "Visits", "Reviews" }, book.Worksheets.Select(w => w.Name));
            Assert.Equal("Foundry Athletic", book.Worksheet("Matches").Cell(2, 2).GetString());
            // Visits are listed with the match ground in row 2 and the toured ground in row 3.
            Assert.Equal("The Foundry Ground", book.Worksheet("Visits").Cell(2, 1).GetString());
            Assert.Equal("Riverside Lane", book.Worksheet("Visits").Cell(3, 1).GetString());
            Assert.Equal("Fine old stand", book.Worksheet("Reviews").Cell(2, 3).GetString());
        }

        [Fact]
        public void ProfileFollowsGroundsTickedMatchesDeletedAndReviewsAddedOnOtherPages()
        {
            using var app = new AppSession();
            app.Register("Ann Fan", "ann@fans.example");
            app.Start();
            Assert.Contains("No grounds, matches or reviews yet.", OpenProfile(app));
            Call<IReviewsService, Guid>(app, r => r.AddReview(new Review { GroundId = 2, Title = "Fine old stand", Rating = 4 }));
            // The profile updates its review count once a ReviewsChangedMessage for the current
            // user is published on the loop.
            app.Host.OnLoop(() => app.Resolve<TinyMessenger.ITinyMessengerHub>().Publish(new Messages.ReviewsChangedMessage { UserId = app.Resolve<IAuthenticationService>().CurrentUser.Id }));
            Assert.DoesNotContain("No grounds, matches or reviews yet.", Loaded(app, app.Host.Screen(), "[1 reviews]"));
            // Both matches are at ground 13, which is outside this league, so the league progress
            // depends only on the ticked grounds.
            AddMatch(app, 13, new DateTime(2025, 9, 6, 15, 0, 0));
            AddMatch(app, 13, new DateTime(2025, 10, 4, 15, 0, 0));

            // Grounds ticked on the ground pages of the Browse list reach that list and the Profile.
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("GroundsByClubPage", new NavigationParameters { { "competitionId", 1 }, { "competitionName", "Northern Premier Division" } }); });
            // For each ground: open its page, tick the box above "For a match", save, go back, and
            // check that the list row's box (the line after the name) is now ticked.
            foreach (var ground in new[] { "The Foundry Ground", "Riverside Lane" })
            {
                Tap(app, "[" + ground + "]", "For a match");
                app.Host.Tap(app.Host.Current.Lines.First(l => l.Text == "For a match").Number - 1);
                Tap(app, "[Save]", "Add a match");
                Loaded(app, app.Host.Back(), "GroundsByClubPage");
                Assert.Equal("checkbox [x]", app.Host.Current.Lines.SkipWhile(l => !l.Text.Contains(ground)).ElementAt(1).Text.Trim());
            }
            // Three grounds: the two ticked here plus ground 13 from the matches.
            var screen = Loaded(app, app.Host.Back(), "[3 grounds]");  // and the matches' ground
            Assert.Contains("2/4 grounds", screen);                     // Northern Premier Division
            Assert.Contains("[2 matches]", screen);

            Tap(app, "[2 matches]", "04 October, 2025");
            Tap(app, "04 October, 2025", "icon:f142");
            // Deletes the later match through its options and the confirmation; after Back the
            // profile shows 1 match.
            app.Host.FindAndTap("icon:f142");
            app.Host.FindAndTap("Delete match");
            app.Host.FindAndTap("Delete");
            Loaded(app, app.Host.Screen(), "(MatchesPage)");
            Loaded(app, app.Host.Back(), "[1 matches]");
        }
    }
}
