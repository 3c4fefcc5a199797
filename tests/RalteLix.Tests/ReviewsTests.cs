/*
 * These tests drive review flows through the running app: adding a review with a photo, editing,
 * deleting, listing by ground, user and season, sorting, and the checks before saving. Each test
 * builds a fresh AppSession, registers a signed-in member, and calls Start. It then navigates with
 * Prism parameters and taps or types on the rendered screen text. Outcomes are checked on that
 * screen text and also read back from the server through a separate ApiClient. Reviews are stored
 * either through the app's IReviewsService or, for a second member, through a client registered on
 * its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Navigation;
using RalteLix.Common.Authentication;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>
    /// Reviews: add (with a photo from the picker folder), edit, delete, list by ground, user and
    /// season, sort, and the save checks; run through the app and the stand-in server.
    /// </summary>
    public class ReviewsTests
    {
        /// <summary>
        /// The season start year rolls over at month 8. A UTC month of 8 to 12 gives the current
        /// year, and months 1 to 7 give the year before. Reviews made now should therefore match
        /// ThisSeason and never ThisSeason - 1.
        /// </summary>
        private static readonly int ThisSeason = DateTime.UtcNow.Month >= 8 ? DateTime.UtcNow.Year : DateTime.UtcNow.Year - 1;

        /// <summary>
        /// NavigateAsync is started on the host's UI loop. The screen is read afterwards, so the
        /// returned text shows whatever page the navigation left on screen.
        /// </summary>
        private static string Open(AppSession app, string page, NavigationParameters parameters)
        {
            app.Host.OnLoop(() => ((App)app.Host.App).NavigationService.NavigateAsync(page, parameters));
            return app.Host.Screen();
        }

        /// <summary>
        /// The second key is added only when key2 is non-null, so value2 is ignored otherwise. The
        /// absolute URI makes Prism rebuild the stack as NavigationPage then ReviewsPage.
        /// </summary>
        private static string Reviews(AppSession app, string key, int value, string key2 = null, int value2 = 0)
        {
            var p = new NavigationParameters { { key, value } };
            if (key2 != null) p.Add(key2, value2);
            return Open(app, "/NavigationPage/ReviewsPage", p);
        }

        /// <summary>
        /// Stores a review through the app's own service rather than the UI, blocking until it
        /// completes and returning the Guid it gives back.
        /// </summary>
        private static Guid AddReview(AppSession app, int groundId, string title, double rating) =>
            app.Resolve<IReviewsService>().AddReview(new Review { GroundId = groundId, Title = title, Rating = rating }).GetAwaiter().GetResult();

        private static ApiClient Api(AppSession app) => app.Resolve<IApiClientFactory>().GetApiClient();

        /// <summary>
        /// Reads a ground's reviews directly from the server with the fixed arguments 0 and 20.
        /// This lets a test check what was really stored, independently of what the app shows.
        /// </summary>
        private static List<Review> ServerReviews(AppSession app, int groundId) =>
            Api(app).ReviewsByGround(groundId, 0, 20).GetAwaiter().GetResult().Items.ToList();

        private static double GroundRating(AppSession app, int groundId, int userId) =>
            Api(app).Ground(groundId, userId).GetAwaiter().GetResult().Rating;

        /// <summary>Types into the first field after the line that shows the label.</summary>
        private static string TypeAfter(AppSession app, string label, string text)
        {
            // Screen() is called first so that Current.Lines reflects the page as it is now, not
            // the last render.
            app.Host.Screen();
            var lines = app.Host.Current.Lines;
            var at = lines.First(l => l.Text.Contains(label)).Number;
            // The target is the first line numbered after the label that has a Type. Both First
            // calls throw if the label is not on screen or no typed field follows it, which fails
            // the test.
            return app.Host.TypeText(lines.First(l => l.Number > at && l.Type != null).Number, text);
        }

        private static string Rate(AppSession app, int stars)
        {
            // Tapping "rating:" first is what exposes the star buttons, shown as "[1]" up to
            // "[n]", that the second tap picks from.
            app.Host.FindAndTap("rating:");
            return app.Host.FindAndTap($"[{stars}]");
        }

        private static void ShowsInOrder(string screen, params string[] titles)
        {
            // IndexOf uses an ordinal match and finds only the first occurrence of each title, so
            // a repeated title is checked at its first appearance.
            var at = titles.Select(t => screen.IndexOf(t, StringComparison.Ordinal)).ToList();
            Assert.DoesNotContain(-1, at);
            // Passes only when the positions are already ascending. For example, positions 5, 40,
            // 80 equal their sorted form, but 5, 80, 40 do not.
            Assert.Equal(at.OrderBy(i => i), at);
        }

        [Fact]
        public void AddReview_UploadsPhotoStoresReviewAndShowsItInTheGroundsList()
        {
            // Writes one image file, decoded from the base64 literal, into a fresh temp folder.
            // RALTELIX_MEDIA_DIR points the app's photo library at it, so "Photo Library" has
            // exactly one picture to return.
            var media = Directory.CreateTempSubdirectory("raltelix-media").FullName;
            File.WriteAllBytes(Path.Combine(media, "a.png"), Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            Environment.SetEnvironmentVariable("RALTELIX_MEDIA_DIR", media);
            try
            {
                AddReviewWithPhoto();
            }
            finally
            {
                // Cleared in finally so that later tests in the process never inherit the media
                // folder, even when an assertion throws.
                Environment.SetEnvironmentVariable("RALTELIX_MEDIA_DIR", null);
            }
        }

        private static void AddReviewWithPhoto()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.test");
            app.Start();
            // The subscription is made before any UI action so that the ReviewsChangedMessage
            // published on submit is captured.
            var messages = new List<ReviewsChangedMessage>();
            app.Resolve<ITinyMessengerHub>().Subscribe<ReviewsChangedMessage>(messages.Add);

            // ReviewsPage is opened first so the relative AddReviewPage is pushed on top of it,
            // and submitting can return to the list checked below.
            Reviews(app, "groundId", 1);
            var screen = Open(app, "AddReviewPage", new NavigationParameters { { "groundId", 1 }, { "groundName", "Millbrook Park" }, { "rating", 0d } });
            Assert.Contains("Millbrook Park", screen);
            TypeAfter(app, "Title for your review", "Great terrace");
            TypeAfter(app, "Your review", "Fine pies, loud end.");
            Rate(app, 4);
            app.Host.FindAndTap("[image:");
            app.Host.FindAndTap("Photo Library");
            screen = app.Host.FindAndTap("Submit your review");

            Assert.Contains("ReviewsPage", screen);
            Assert.Contains("Great terrace", screen);
            // Only one review may exist for ground 1. Its fields, its single photo, and the
            // ground's rating of 4 all come from this one submission.
            var stored = Assert.Single(ServerReviews(app, 1));
            Assert.Equal(("Great terrace", "Fine pies, loud end.", 4d, user.Id), (stored.Title, stored.Content, stored.Rating, stored.CreatedById));
            Assert.Single(stored.Photos);
            Assert.Equal(4d, GroundRating(app, 1, user.Id));
            Assert.Contains(messages, m => m.GroundId == 1 && m.UserId == user.Id);
        }

        [Fact]
        public void EditReview_FromTheListChangesItOnTheServer()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.test");
            app.Start();
            // The review is created through the service, so the list page has a row to edit
            // without going through the add flow.
            AddReview(app, 1, "Old title", 4);

            Reviews(app, "groundId", 1);
            // This tap on the row's icon is what shows the "Edit review" and "Delete review"
            // choices used next.
            app.Host.FindAndTap("icon:f142");
            var screen = app.Host.FindAndTap("Edit review");
            Assert.Contains("EditReviewPage", screen);
            Assert.Contains("Old title", screen);
            TypeAfter(app, "Title for your review", "New title");
            Rate(app, 2);
            screen = app.Host.FindAndTap("Save your changes");

            Assert.Contains("New title", screen);
            var stored = Assert.Single(ServerReviews(app, 1));
            Assert.Equal(("New title", 2d), (stored.Title, stored.Rating));
            // With this member's review as the only one on the ground, the ground's rating follows
            // the edited value of 2.
            Assert.Equal(2d, GroundRating(app, 1, user.Id));
        }

        [Fact]
        public void DeleteReview_OnlyAfterTheConfirmDialog()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.test");
            app.Start();
            AddReview(app, 1, "Short lived", 3);
            Reviews(app, "groundId", 1);

            app.Host.FindAndTap("icon:f142");
            app.Host.FindAndTap("Delete review");
            // Cancelling the confirm dialog must leave the review on the server. Only the second
            // pass, which taps "Delete", removes it.
            app.Host.FindAndTap("Cancel");
            Assert.Single(ServerReviews(app, 1));

            app.Host.FindAndTap("icon:f142");
            app.Host.FindAndTap("Delete review");
            var screen = app.Host.FindAndTap("Delete");

            Assert.DoesNotContain("Short lived", screen);
            Assert.Empty(ServerReviews(app, 1));
            // With no reviews left, the ground's rating for this user reads back as 0.
            Assert.Equal(0d, GroundRating(app, 1, user.Id));
        }

        [Fact]
        public void ReviewsList_ByGroundByUserAndBySeason()
        {
            using var app = new AppSession();
            var user = app.Register("Ann Fan", "ann@example.test");
            app.Start();
            AddReview(app, 1, "Ann at one", 4);
            AddReview(app, 2, "Ann at two", 3);
            // A second member stores a review on ground 1 from a separate client, so the lists can
            // show reviews from more than one author.
            var other = OtherMembersReview(app, "Bob Away", "bob@example.test", 1, "Bob at one");

            var screen = Reviews(app, "groundId", 1);
            Assert.Contains("Ann at one", screen);
            Assert.Contains("Bob at one", screen);
            Assert.DoesNotContain("Ann at two", screen);

            // Filtering by the other member's id must drop every one of this member's reviews,
            // whichever ground they are on.
            screen = Reviews(app, "userId", other.Id);
            Assert.Contains("Bob at one", screen);
            Assert.DoesNotContain("Ann at", screen);

            // Season and user filters combine: this season's reviews by this member from both
            // grounds appear, and the other member's do not.
            screen = Reviews(app, "seasonStartYear", ThisSeason, "userId", user.Id);
            Assert.Contains("Ann at one", screen);
            Assert.Contains("Ann at two", screen);
            Assert.DoesNotContain("Bob at one", screen);

            // All reviews were made now, so the previous season is empty for this member.
            screen = Reviews(app, "seasonStartYear", ThisSeason - 1, "userId", user.Id);
            Assert.DoesNotContain("Ann at", screen);
        }

        [Fact]
        public void ReviewsList_NewestFirstThenOldestFirst()
        {
            using var app = new AppSession();
            app.Register("Ann Fan", "ann@example.test");
            app.Start();
            AddReview(app, 1, "Earlier visit", 4);
            // The pause gives the two reviews different creation times, so their order under each
            // sort is fixed rather than tied.
            System.Threading.Thread.Sleep(20);
            AddReview(app, 1, "Later visit", 3);

            var screen = Reviews(app, "groundId", 1);
            // The sort label is expected above the rows, with the later review listed first by
            // default.
            ShowsInOrder(screen, "Newest first", "Later visit", "Earlier visit");

            // The first tap opens the sort choices and the second picks "Oldest first", which
            // reverses the rows.
            app.Host.FindAndTap("Newest first");
            screen = app.Host.FindAndTap("Oldest first");
            ShowsInOrder(screen, "Oldest first", "Earlier visit", "Later visit");
        }

        [Fact]
        public void SaveReview_NeedsRatingAndTitleButNotText()
        {
            using var app = new AppSession();
            app.Register("Ann Fan", "ann@example.test");
            app.Start();
            Open(app, "/NavigationPage/AddReviewPage", new NavigationParameters { { "groundId", 1 } });
            // The view model is taken from the page's BindingContext so the save command can be
            // run even while the submit button is hidden.
            var vm = (RalteLix.ViewModels.AddReviewViewModel)app.Host.Current.Page.BindingContext;
            // Runs the command on the UI loop. It forces a save attempt that the screen would not
            // offer, to prove the view model itself refuses it.
            void Save() => app.Host.OnLoop(() => vm.SaveClickedCommand.Execute(null));

            TypeAfter(app, "Title for your review", "No stars");
            var screen = TypeAfter(app, "Your review", "Some text");
            // Title and text without a rating: the submit button stays hidden, and a forced save
            // stores nothing.
            Assert.DoesNotContain("Submit your review", screen);
            Save();
            Assert.Empty(ServerReviews(app, 1));

            Rate(app, 3);
            // A rating with an empty title is refused the same way.
            screen = TypeAfter(app, "Title for your review", "");
            Assert.DoesNotContain("Submit your review", screen);
            Save();
            Assert.Empty(ServerReviews(app, 1));

            // Empty text is allowed. Once a title and rating are present, submit stores exactly
            // one review with that title.
            TypeAfter(app, "Your review", "");
            TypeAfter(app, "Title for your review", "Stars, no text");
            app.Host.FindAndTap("Submit your review");
            Assert.Equal("Stars, no text", Assert.Single(ServerReviews(app, 1)).Title);
        }

        /// <summary>Another member registers on their own client and reviews a ground.</summary>
        private static User OtherMembersReview(AppSession app, string name, string email, int groundId, string title)
        {
            // Registers in two steps on a private Session. The second step uses the verification
            // code the server last issued for the email, and the token it returns goes into that
            // session.
            var session = new Session();
            var client = new ApiClient(app.Server.BaseUrl, null, null, null, null, session, null);
            client.RegisterStepOne(name, email, null, "GB", true).GetAwaiter().GetResult();
            var response = client.RegisterStepTwo(name, email, null, "GB", app.Server.LastCodeFor(email), true, "1.0.0", ClientTypes.Android).GetAwaiter().GetResult();
            session.AuthToken = response.AuthorisationToken;
            // A new client is built after the session holds the token, and that client posts the
            // review as the second member.
            new ApiClient(app.Server.BaseUrl, null, null, null, null, session, null)
                .AddReview(new Review { GroundId = groundId, Title = title, Rating = 2 }).GetAwaiter().GetResult();
            return response.User;
        }

        /// <summary>
        /// A minimal ISessionManager that holds only the auth token, for clients built outside the
        /// app.
        /// </summary>
        private class Session : ISessionManager { public string AuthToken { get; set; } }
    }
}
