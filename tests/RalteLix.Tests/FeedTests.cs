using System;
using System.Linq;
using System.Threading.Tasks;
using RalteLix.Common.Authentication;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels;
using RalteLix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace RalteLix.Tests
{
    public class FeedTests
    {
        private class Session : ISessionManager { public string AuthToken { get; set; } }

        /// <summary>
        /// Another member, calling the server as their own phone would. The API clients of one
        /// process share their headers, so each call carries this member's token and then gives
        /// the signed-in user's back.
        /// </summary>
        private sealed class Member
        {
            private readonly ApiClient api;
            private readonly string token;
            public User User { get; }

            public Member(AppSession app, string name, string email)
            {
                // Registration takes two steps: the first makes the server issue a code to the
                // email, and the second sends that code (read with LastCodeFor) and returns the
                // new user and its token.
                var client = new ApiClient(app.Server.BaseUrl, null, null, null, null, new Session(), null);
                client.RegisterStepOne(name, email, null, "GB", true).GetAwaiter().GetResult();
                var response = client.RegisterStepTwo(name, email, null, "GB", app.Server.LastCodeFor(email), true, "1.0.0", ClientTypes.Android).GetAwaiter().GetResult();
                User = response.User;
                token = response.AuthorisationToken;
                // A second client, built with the member's own token, makes all later calls.
                api = new ApiClient(app.Server.BaseUrl, null, null, null, null, new Session { AuthToken = token }, null);
            }

            public T Do<T>(Func<ApiClient, Task<T>> call)
            {
                // The shared headers switch to this member's token for the call. The finally block
                // switches them back to the app user's token, kept in Preferences under AuthCode,
                // even when the call throws.
                api.Refresh(token);
                try { return call(api).GetAwaiter().GetResult(); }
                finally { api.Refresh(Preferences.Get("AuthCode", "")); }
            }
        }

        /// <summary>
        /// Blocks on the task and rethrows its exception unwrapped rather than as an
        /// AggregateException.
        /// </summary>
        private static T Wait<T>(Task<T> task) => task.GetAwaiter().GetResult();

        /// <summary>Starts the app for the signed-in user and opens the Feed tab.</summary>
        private static string OpenFeed(AppSession app)
        {
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("/MainPage?createTab=FeedPage"); });
            return app.Host.Screen();
        }

        /// <summary>Bob is signed in and follows Ann, who posted one status update.</summary>
        private static (AppSession App, Member Ann, StatusUpdate Post) BobFollowsAnn()
        {
            var app = new AppSession();
            var ann = new Member(app, "Ann Other", "ann@example.com");
            app.Register("Bob Reader", "bob@example.com");
            // The followed member posts before the app starts, so the post is already on the
            // server when the feed first loads.
            var post = ann.Do(api => api.AddStatusUpdate(ann.User.Id, "Off to the match"));
            app.Start();
            // The follow needs the app started, since it goes through the app's IFollowsService as
            // the signed-in user.
            Wait(app.Resolve<IFollowsService>().FollowUser(ann.User.Id));
            // The caller owns the returned AppSession and must dispose it, as each test does with
            // using.
            return (app, ann, post);
        }

        [Fact]
        public void TimelineShowsFollowedMembersAndRefreshes()
        {
            var (app, ann, _) = BobFollowsAnn();
            using var _app = app;
            var stranger = new Member(app, "Cy Stranger", "cy@example.com");
            // A post by a member the user does not follow must stay out of the timeline.
            stranger.Do(api => api.AddStatusUpdate(stranger.User.Id, "Not for Bob"));

            var screen = OpenFeed(app);
            Assert.Contains("Ann Other", screen);
            Assert.Contains("Off to the match", screen);
            Assert.DoesNotContain("Not for Bob", screen);

            ann.Do(api => api.AddStatusUpdate(ann.User.Id, "At the ground"));
            // A post made after the feed loaded stays hidden until pull to refresh reloads it.
            Assert.DoesNotContain("At the ground", app.Host.Screen());
            Assert.Contains("At the ground", app.Host.FindAndTap("pull to refresh"));
        }

        [Fact]
        public void SecondPageFollowsTheFirstWithNoRepeats()
        {
            var (app, ann, _) = BobFollowsAnn();
            using var _app = app;
            // With the setup post, the member now has 25 updates, more than the 20 the first load
            // takes.
            for (var i = 1; i <= 24; i++)
                ann.Do(api => api.AddStatusUpdate(ann.User.Id, "Update " + i));

            OpenFeed(app);
            var page = app.Host.OnLoop(() => ((TabbedPage)app.Host.App.MainPage).Children.OfType<FeedPage>().Single());
            var vm = (FeedViewModel)page.BindingContext;
            Assert.Equal(20, vm.Loader.Result.Count);

            // Newest first: Update 24 down to Update 1, then the post made during setup.
            var expected = Enumerable.Range(1, 24).Reverse().Select(i => "Update " + i).Append("Off to the match");
            for (var scroll = 0; scroll < 2; scroll++)
            {
                // The second scroll reaches the end of the feed: it adds nothing and repeats nothing.
                app.Host.Run("scroll");
                Assert.Equal(expected, vm.Loader.Result.Select(i => i.Content));
                // Counting distinct TargetEntityId values shows that no item was loaded twice.
                Assert.Equal(25, vm.Loader.Result.Select(i => i.TargetEntityId).Distinct().Count());
            }
        }

        [Fact]
        public void LikeShareAndSeeWhoLiked()
        {
            var (app, ann, post) = BobFollowsAnn();
            using var _app = app;
            OpenFeed(app);

            Assert.Contains("1 like", app.Host.FindAndTap("Like"));
            // The like is read back through the followed member's own client, which lists the
            // signed-in user as the only liker.
            Assert.Single(ann.Do(api => api.Likes(post.Id, "StatusUpdate", ann.User.Id)), u => u.FullName == "Bob Reader");

            app.Host.FindAndTap("Share");
            // Share goes through the Share stub, which records a [share] line in
            // DeviceActions.Entries; the test checks that line for its expected text.
            Assert.Contains(Xamarin.Essentials.Testing.DeviceActions.Entries, e => e.StartsWith("[share]") && e.Contains("ralteLix"));

            var likes = app.Host.FindAndTap("1 like");
            Assert.Contains("LikesPage", likes);
            Assert.Contains("Bob Reader", likes);
        }

        [Fact]
        public void CommentsAreListedAddedAndDeletedButNeverEmpty()
        {
            var (app, ann, post) = BobFollowsAnn();
            using var _app = app;
            ann.Do(api => api.Comment(new Comment { Content = "Who's coming?", UserId = ann.User.Id }, post.Id, "StatusUpdate"));
            OpenFeed(app);
            var feed = app.Resolve<IFeedService>();

            var screen = app.Host.FindAndTap("1 comment");
            Assert.Contains("Comments", screen);
            Assert.Contains("Who's coming?", screen);

            // Tapping icon:f00c with an empty comment box must add nothing to the server.
            app.Host.FindAndTap("icon:f00c");
            Assert.Single(Wait(feed.ActivityComments("StatusUpdate", post.Id)));

            app.Host.Type("Add a comment", "Count me in");
            Assert.Contains("Count me in", app.Host.FindAndTap("icon:f00c"));
            Assert.Equal(2, Wait(feed.ActivityComments("StatusUpdate", post.Id)).Count());
            Assert.Contains("2 comments", app.Host.Back());

            app.Host.FindAndTap("2 comments");
            // icon:f142 opens the comment's menu, and deleting then asks for a confirming Delete.
            Assert.Contains("Delete comment", app.Host.FindAndTap("icon:f142"));
            app.Host.FindAndTap("Delete comment");
            Assert.DoesNotContain("Count me in", app.Host.FindAndTap("Delete"));
            Assert.Equal(new[] { "Who's coming?" }, Wait(feed.ActivityComments("StatusUpdate", post.Id)).Select(c => c.Content));
        }

        [Fact]
        public void OpeningANotificationMarksItRead()
        {
            using var app = new AppSession();
            // Here the roles swap: the Member reacts, and the app user owns the post.
            var bob = new Member(app, "Bob Reader", "bob@example.com");
            app.Register("Ann Other", "ann@example.com");
            app.Start();
            var feed = app.Resolve<IFeedService>();
            var post = Wait(feed.AddStatusUpdate("Off to the match"));
            bob.Do(api => api.Like(post.Id, "StatusUpdate", bob.User.Id));
            bob.Do(api => api.Comment(new Comment { Content = "Count me in", UserId = bob.User.Id }, post.Id, "StatusUpdate"));
            OpenFeed(app);

            var screen = app.Host.FindAndTap("notifications.png");
            Assert.Contains("Notifications", screen);
            Assert.Contains("Bob Reader</b> liked your status update", screen);

            // Showing the notifications list alone marks none of them read.
            Assert.DoesNotContain(Wait(feed.Notifications()), n => n.Read);

            Assert.Contains("Count me in", app.Host.FindAndTap("commented on your status update"));
            // Opening the comment notification shows the comment and marks that notification read.
            Assert.True(Wait(feed.Notifications()).Single(n => n.Verb == ReactionType.Commented).Read);
        }

        [Fact]
        public void UnseenNotificationsMarkTheFeedUntilViewed()
        {
            using var app = new AppSession();
            var bob = new Member(app, "Bob Reader", "bob@example.com");
            app.Register("Ann Other", "ann@example.com");
            app.Start();
            var feed = app.Resolve<IFeedService>();
            var post = Wait(feed.AddStatusUpdate("Off to the match"));
            Assert.False(Wait(feed.HasNotifications()));
            bob.Do(api => api.Like(post.Id, "StatusUpdate", bob.User.Id));

            // A reaction by another member marks the feed with [New] when it opens.
            Assert.Contains("[New]", OpenFeed(app));
            app.Host.FindAndTap("notifications.png");
            // Viewing the notifications list clears the mark both on screen and on the server.
            Assert.DoesNotContain("[New]", app.Host.Back());
            Assert.False(Wait(feed.HasNotifications()));
        }

        [Fact]
        public void PostAStatusUpdateAndDeleteIt()
        {
            using var app = new AppSession();
            app.Register("Ann Other", "ann@example.com");
            app.Start();
            var feed = app.Resolve<IFeedService>();
            Wait(feed.AddStatusUpdate("Earlier post"));
            OpenFeed(app);

            var screen = app.Host.FindAndTap("Post an update");
            Assert.Contains("Post an update", screen);
            app.Host.FindAndTap("icon:f00c");
            // An empty update is not posted, so the server still holds only the earlier one.
            Assert.Single(Wait(feed.UserFeed(true)));

            app.Host.Type("What would you like to say", "Heading north");
            screen = app.Host.FindAndTap("icon:f00c");
            Assert.Contains("(FeedPage)", screen);
            // The new update shows above the earlier one on the feed.
            Assert.True(screen.IndexOf("Heading north") < screen.IndexOf("Earlier post"));

            Assert.Contains("Delete status update", app.Host.FindAndTap("icon:f142"));
            app.Host.FindAndTap("Delete status update");
            Assert.DoesNotContain("Heading north", app.Host.FindAndTap("Delete"));
            // After deleting, only the earlier post is left on the server.
            Assert.Equal(new[] { "Earlier post" }, Wait(feed.UserFeed(true)).Select(i => i.Content));
        }
    }
}
