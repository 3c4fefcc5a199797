/*
 * Tests the matches feature through an AppSession, adding matches either through the AddMatch form
 * or directly through IVisitsService. The seeded matches are then listed, opened, edited, deleted
 * and their photos browsed. Some app work finishes off the UI loop where the host can't see it, so
 * WaitFor polls the rendered screen instead of reading it once. The page name is rendered in
 * parentheses, for example "(MatchDetailsPage)", and the tests use it to tell which page is
 * current. Stored reads the persisted instances back, so each test checks both the screen and the
 * store.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>
    /// Matches: add one with photos, list, view, edit and delete them, and browse their photos.
    /// The AddMatch tab and the matches list are opened by the URIs the app uses (the other tabs,
    /// from which the list is reached, are other features' pages).
    /// </summary>
    public class MatchesTests
    {
        // A 2x1 PNG: a landscape photo.
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAAEUlEQVR4nGP4z8DAwMDAAAAdgAH/TlHjEQAAAABJRU5ErkJggg==");

        /// <summary>
        /// Queues the navigation on the UI loop and returns the next render. A leading "/" in a
        /// Prism URI resets the navigation stack.
        /// </summary>
        private static string Open(AppSession app, string uri)
        {
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync(uri); });
            return app.Host.Screen();
        }

        /// <summary>The screen once it shows every text (work that the app runs off its loop ends unseen by the host).</summary>
        private static string WaitFor(AppSession app, params string[] texts)
        {
            var screen = app.Host.Screen();
            // Polls at most 40 times, 250 ms apart (about 10 seconds). It returns the last screen
            // even if the texts never appear and leaves the failure to the caller's assertion.
            for (var i = 0; i < 40 && !texts.All(screen.Contains); i++)
            {
                Thread.Sleep(250);
                screen = app.Host.Screen();
            }
            return screen;
        }

        /// <summary>The user's matches, then the one of 6 September 2025, once its details are loaded.</summary>
        private static string OpenMatch(AppSession app, int userId)
        {
            // Shows the user's list, opens the seeded match, and waits for both the details page
            // and its notes, because the details load after the page appears.
            Open(app, "/NavigationPage/MatchesPage?userId=" + userId);
            WaitFor(app, "06 September, 2025");
            app.Host.FindAndTap("06 September, 2025");
            return WaitFor(app, "(MatchDetailsPage)", "Late winner");
        }

        /// <summary>A match at The Foundry Ground (Foundry Athletic v York Riverside), added through the app's visits service.</summary>
        private static Guid AddMatch(AppSession app, DateTime date, int homeGoals, int photos = 0)
        {
            var visits = app.Resolve<IVisitsService>();
            // Uploads one image per requested photo, blocking on each one. The first upload's Uri
            // becomes ImageUri; with zero photos FirstOrDefault gives null, and ?. keeps ImageUri
            // null.
            var uploaded = Enumerable.Range(0, photos).Select(_ => visits.UploadVisitInstanceImage(Png).GetAwaiter().GetResult()).ToList();
            // Returns the new instance's Guid, which the gallery test needs to query its photos.
            return visits.AddVisitsInstance(new VisitInstance
            {
                GroundId = 2, ClubHomeId = 2, ClubVisitingId = 3, HomeTeamGoals = homeGoals, AwayTeamGoals = 1, Date = date,
                Notes = "Late winner", CompetitionType = CompetitionType.Cup, ImageUri = uploaded.FirstOrDefault()?.Uri, Photos = uploaded
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// List is written out in full because System.Collections.Generic isn't imported here.
        /// </summary>
        private static System.Collections.Generic.List<VisitInstance> Stored(AppSession app, int userId) =>
            app.Resolve<IVisitsService>().VisitsInstances(userId).GetAwaiter().GetResult();

        [Fact]
        public void AddingAMatchWithTwoPhotosStoresItAndShowsMatchAdded()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            // Two PNG files are written to a fresh temp directory. RALTELIX_MEDIA_DIR is set
            // before Start, and the two Photo Library picks below then yield two stored photos.
            var media = Directory.CreateTempSubdirectory("raltelix-media").FullName;
            File.WriteAllBytes(Path.Combine(media, "a.png"), Png);
            File.WriteAllBytes(Path.Combine(media, "b.png"), Png);
            Environment.SetEnvironmentVariable("RALTELIX_MEDIA_DIR", media);
            app.Start();
            Open(app, "/MainPage?createTab=NavigationPage|AddMatchPage");

            // Each picker follows the same pattern: open it, type a filter, wait for the match
            // (the search finishes off the loop), then Select.
            app.Host.FindAndTap("Pick the ground");
            app.Host.Type("Type to find a ground", "Foundry");
            WaitFor(app, "The Foundry Ground");
            app.Host.FindAndTap("Select");
            app.Host.FindAndTap("Pick the home team");
            app.Host.Type("Type to find a team", "Foundry");
            WaitFor(app, "Foundry Athletic");
            app.Host.FindAndTap("Select");
            app.Host.FindAndTap("Pick the away team");
            app.Host.Type("Type to find a team", "York");
            WaitFor(app, "York Riverside");
            app.Host.FindAndTap("Select");
            for (var i = 0; i < 2; i++)
            {
                // Each round adds one photo, so two rounds give the two photos asserted after
                // saving.
                app.Host.FindAndTap("image: /");
                app.Host.FindAndTap("Photo Library");
            }
            // Only home goals are typed, so the away goals stay at 0, as the tuple assertion
            // expects.
            app.Host.Type("Home goals", "3");
            app.Host.FindAndTap("Cup");
            var form = app.Host.Type("Notes", "Great game");
            Assert.Contains("Foundry Athletic", form);
            Assert.Contains("York Riverside", form);

            app.Host.FindAndTap("Save match");
            var added = WaitFor(app, "(MatchAddedPage)");
            Assert.Contains("Match added", added);
            var match = Assert.Single(Stored(app, user.Id));
            // Compares ground 2, 3 home goals, clubs 2 and 3 and 0 away goals in one tuple, so a
            // mismatch shows every field at once.
            Assert.Equal((2, 3, 2, 3, 0), (match.GroundId, match.HomeTeamGoals, match.ClubHomeId, match.ClubVisitingId, match.AwayTeamGoals));
            Assert.Equal(CompetitionType.Cup, match.CompetitionType);
            Assert.Equal("Great game", match.Notes);
            Assert.Equal(2, match.Photos.Count());
            // As in the AddMatch helper, the first photo becomes the match's ImageUri.
            Assert.Equal(match.Photos.First().Uri, match.ImageUri);

            // Closing the popup leaves an empty form for the next match.
            app.Host.FindAndTap("icon:f00d");
            // Closing the popup returns to a reset form; "Save match" stays hidden until a ground
            // is picked again.
            var again = WaitFor(app, "(AddMatchPage)");
            Assert.Contains("[Pick the ground]", again);
            Assert.DoesNotContain("Save match", again);
        }

        [Fact]
        public void SavingWithoutAGroundStoresNothing()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            app.Start();

            // Builds the view model directly on the loop and skips the form. Both clubs are set
            // but no ground, and then the save command runs.
            var vm = app.Host.OnLoop(() =>
            {
                var m = app.Resolve<AddMatchViewModel>();
                m.SelectedHomeClub = new ClubViewModel(new Club { Id = 2, Name = "Foundry Athletic" });
                m.SelectedVisitingClub = new ClubViewModel(new Club { Id = 3, Name = "York Riverside" });
                m.SaveClickedCommand.Execute(null);
                return m;
            });
            // Rendering the screen lets the loop run any pending work before the assertions.
            app.Host.Screen();

            // The command is refused without starting a save: CanSave and IsSaving are both false
            // and nothing is stored.
            Assert.False(vm.CanSave);
            Assert.False(vm.IsSaving);
            Assert.Empty(Stored(app, user.Id));
        }

        [Fact]
        public void MatchesListShowsTheUsersMatchesSortedAndOpensOne()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            app.Start();
            // The second match is the later one; the list shows it first by default.
            AddMatch(app, new DateTime(2025, 9, 6), 2);
            AddMatch(app, new DateTime(2025, 10, 4), 5);

            Open(app, "/NavigationPage/MatchesPage?userId=" + user.Id);
            var list = WaitFor(app, "06 September, 2025");
            Assert.True(list.IndexOf("04 October, 2025") < list.IndexOf("06 September, 2025"));

            // The first tap opens the sort choice showing the current order; choosing "Oldest
            // first" reverses the list.
            app.Host.FindAndTap("Newest first");
            list = app.Host.FindAndTap("Oldest first");
            Assert.True(list.IndexOf("06 September, 2025") < list.IndexOf("04 October, 2025"));

            app.Host.FindAndTap("06 September, 2025");
            Assert.Contains("(MatchDetailsPage)", WaitFor(app, "Late winner"));
        }

        [Fact]
        public void MatchDetailsShowTheMatch()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            app.Start();
            AddMatch(app, new DateTime(2025, 9, 6), 2, photos: 2);

            var details = OpenMatch(app, user.Id);
            foreach (var shown in new[] { "Foundry Athletic", "York Riverside", "The Foundry Ground", "Late winner", "Cup", "[icon:f142]" })
                Assert.Contains(shown, details);
            // Lines are trimmed because the screen indents them. The assertion reads the line
            // directly after the one ending with the photo icon that the gallery test taps.
            var lines = details.Split('\n').Select(l => l.Trim()).ToList();
            Assert.Equal("5. 2", lines[lines.FindIndex(l => l.EndsWith("icon:f030")) + 1]);
        }

        [Fact]
        public void PhotoGalleryShowsTheMatchPhotosAndOpensOne()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            app.Start();
            var id = AddMatch(app, new DateTime(2025, 9, 6), 2, photos: 2);
            // The photos are read from the service first, so the test knows which file names the
            // gallery must show.
            var photos = app.Resolve<IVisitsService>().GalleryForMatch(id).GetAwaiter().GetResult().ToList();
            OpenMatch(app, user.Id);

            app.Host.FindAndTap("icon:f030");
            // Waits for the first file name as well as the page, because the images appear after
            // the page does.
            var gallery = WaitFor(app, "(ImagesPage)", Path.GetFileName(photos[0].Uri));
            Assert.Contains("Match photos", gallery);
            Assert.Equal(2, photos.Count);
            foreach (var p in photos)
                Assert.Contains(Path.GetFileName(p.Uri), gallery);

            var image = app.Host.FindAndTap(Path.GetFileName(photos[1].Uri));
            Assert.Contains("(ImagePage)", image);
            // The opened page's ImageViewModel holds the Uri of the tapped photo, not the first
            // one.
            Assert.Equal(photos[1].Uri, ((ImageViewModel)app.Host.Current.Page.BindingContext).ImageSource);
        }

        [Fact]
        public void EditingAMatchSavesItAndTheListFollows()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            app.Start();
            AddMatch(app, new DateTime(2025, 9, 6), 2);
            OpenMatch(app, user.Id);

            // The icon opens the match's options, which include both editing and deleting.
            app.Host.FindAndTap("icon:f142");
            app.Host.FindAndTap("Edit match details");
            var edit = WaitFor(app, "(EditMatchPage)", "Late winner");
            // The edit form is filled from the stored match, so home goals start at 2.
            Assert.Contains("entry \"Home goals\": 2", edit);
            app.Host.Type("Home goals", "4");
            app.Host.FindAndTap("Friendly");
            app.Host.FindAndTap("Save match");

            Assert.Contains("Friendly", WaitFor(app, "(MatchDetailsPage)", "Friendly"));
            var match = Assert.Single(Stored(app, user.Id));
            Assert.Equal((4, CompetitionType.Friendly), (match.HomeTeamGoals, match.CompetitionType));
            app.Host.Back();
            var list = WaitFor(app, "(MatchesPage)", "06 September, 2025");
            // The text between the match's date and the away team's name holds the new score, so
            // the list row follows the edit after Back.
            Assert.Contains("4", list.Split("06 September, 2025")[1].Split("York Riverside")[0]);
        }

        [Fact]
        public void DeletingAMatchAsksFirstThenRemovesItFromTheList()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.com");
            app.Start();
            AddMatch(app, new DateTime(2025, 9, 6), 2);
            AddMatch(app, new DateTime(2025, 10, 4), 5);
            OpenMatch(app, user.Id);

            app.Host.FindAndTap("icon:f142");
            var confirm = app.Host.FindAndTap("Delete match");
            // Cancel must leave both matches stored.
            Assert.Contains("Are you sure you want to delete this match?", confirm);
            app.Host.FindAndTap("Cancel");
            Assert.Equal(2, Stored(app, user.Id).Count);

            app.Host.FindAndTap("icon:f142");
            app.Host.FindAndTap("Delete match");
            app.Host.FindAndTap("Delete");
            // Confirming returns to the list; waiting for the remaining match makes sure the list
            // has reloaded.
            var list = WaitFor(app, "(MatchesPage)", "04 October, 2025");
            Assert.DoesNotContain("06 September, 2025", list);
            Assert.Contains("04 October, 2025", list);
            Assert.Equal(new DateTime(2025, 10, 4), Assert.Single(Stored(app, user.Id)).Date);
        }
    }
}
