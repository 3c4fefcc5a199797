/*
 * These tests cover following and unfollowing, the followers and following lists, finding members
 * among the phone's contacts, and the club and connections ranking. Member registers each person
 * on the server through its own ApiClient, then sets up club, visits and follows before the app
 * starts. For the member flagged signedIn, it also writes the token and user into Preferences.
 * Contacts and RALTELIX_DENY are environment inputs the app reads, so they are set before Start.
 * Asynchronous commands are awaited by polling with Until, and pages are opened through Prism with
 * navigation success asserted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Prism.Navigation;
using RalteLix.Common.Authentication;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>Following, the follows lists, friends from the phone's contacts, and the ranking.</summary>
    public class SocialTests
    {
        [Fact]
        public void FollowAndUnfollowFromTheirProfile()
        {
            using var app = new AppSession();
            var bob = Member(app, "Bob Hart", "+447400123402");
            Member(app, "Ann Lee", "+447400123401", signedIn: true);
            app.Start();
            var profile = app.Resolve<ProfileViewModel>();
            var follows = app.Resolve<IFollowsService>();
            // Setting UserId on the UI loop makes the view model load that member before the
            // follow command runs.
            app.Host.OnLoop(() => profile.UserId = bob.Id);

            app.Host.OnLoop(() => profile.FollowCommand.Execute(null));
            // The follow command completes asynchronously, so the test polls until the view model
            // flips to the unfollowable state before checking the server count.
            Until(() => profile.CanBeUnfollowed);
            Assert.False(profile.CanBeFollowed);
            Assert.Equal(1, follows.FollowedByCount(bob.Id).Result);

            app.Host.OnLoop(() => profile.UnfollowCommand.Execute(null));
            Until(() => profile.CanBeFollowed);
            Assert.Equal(0, follows.FollowedByCount(bob.Id).Result);
        }

        [Fact]
        public void FollowsListsShowFollowersAndFollowingAndOpenProfiles()
        {
            using var app = new AppSession();
            var ann = Member(app, "Ann Lee", "+447400123401", signedIn: true);
            // Two members follow the signed-in member before Start, so the followers tab has two
            // rows to show.
            Member(app, "Bob Hart", "+447400123402", follows: new[] { ann.Id });
            var cat = Member(app, "Cat Moss", "+447400123403", follows: new[] { ann.Id });
            app.Start();
            // The signed-in member follows one follower back, so that person appears under both
            // tabs while the other appears only under Followers.
            Assert.True(app.Resolve<IFollowsService>().FollowUser(cat.Id).Result);

            var screen = Open(app, "FollowsPage", ("userId", ann.Id), ("userFullName", ann.FullName), ("tabName", "Followers"));
            Assert.Contains("Ann Lee", screen);
            // The other follower must appear on exactly one line, not repeated on the page.
            Assert.Single(screen.Split('\n'), l => l.Contains("Bob Hart"));
            Assert.Contains("Cat Moss", screen);

            screen = app.Host.FindAndTap("tab: Following");
            Assert.DoesNotContain("Bob Hart", screen);
            Assert.Contains("Cat Moss", screen);
            // Everyone on this member's Following list is already followed, so no "[Follow]"
            // button may appear.
            Assert.DoesNotContain("[Follow]", screen);
            app.Host.FindAndTap("[Unfollow]");
            // The page is opened again so that the list is reloaded after the unfollow, and the
            // unfollowed member must be gone.
            screen = Open(app, "FollowsPage", ("userId", ann.Id), ("userFullName", ann.FullName), ("tabName", "Following"));
            Assert.DoesNotContain("Cat Moss", screen);

            app.Host.FindAndTap("tab: Followers");
            screen = app.Host.FindAndTap("Bob Hart");
            // The profile page belongs to the profile feature; once it is in the build the row opens it.
            if (typeof(App).Assembly.GetType("RalteLix.Views.ProfilePage") != null)
                Assert.Contains(screen.Split('\n'), l => l.StartsWith("==") && l.Contains("(ProfilePage)"));
        }

        [Fact]
        public void ContactsWhoAreMembersCanBeFollowedAndTheOthersInvited()
        {
            using var app = new AppSession();
            var bob = Member(app, "Bob Hart", "+447400123402");
            var ann = Member(app, "Ann Lee", "+447400123401", signedIn: true);
            // One contact's national number matches a member's registered mobile, one matches
            // nobody, and one cannot be read as a number.
            Contacts(app, ("Bobby", "07400 123402"), ("Carol", "07400 123499"), ("Dave", "unknown"));
            app.Start();

            var screen = Open(app, "AddFriendsPage");
            Assert.Contains("Bob Hart", screen);
            Assert.Contains("Carol", screen);
            // The contact whose number cannot be read is left out entirely.
            Assert.DoesNotContain("Dave", screen);

            // "Follow" is offered on the member row. "Invite" is offered on the non-member row,
            // and it composes an SMS to the number in international form.
            app.Host.FindAndTap("Follow");
            Assert.Equal(1, app.Resolve<IFollowsService>().FollowedByCount(bob.Id).Result);

            app.Host.FindAndTap("Invite");
            Assert.Contains(Xamarin.Essentials.Testing.DeviceActions.Entries, e => e.StartsWith("[sms] compose to=+447400123499"));

            // The follow made from contacts is visible on the followed member's Followers list.
            screen = Open(app, "FollowsPage", ("userId", bob.Id), ("userFullName", bob.FullName), ("tabName", "Followers"));
            Assert.Contains("Ann Lee", screen);
        }

        [Fact]
        public void RefusedContactsPermissionKeepsOfferingToConnect()
        {
            using var app = new AppSession();
            Member(app, "Bob Hart", "+447400123402");
            Member(app, "Ann Lee", "+447400123401", signedIn: true);
            Contacts(app, ("Bobby", "07400 123402"));
            // Makes the contacts read permission refused. It is cleared in finally so that later
            // tests get the permission again.
            Environment.SetEnvironmentVariable("RALTELIX_DENY", "ContactsRead");
            try
            {
                app.Start();
                Open(app, "AddFriendsPage");
                var screen = app.Host.FindAndTap("Connect to Contacts");
                Assert.Contains("Connect to Contacts", screen);
                // After the refusal the connect prompt stays, and no contact is matched to a
                // member.
                Assert.DoesNotContain("Bob Hart", screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALTELIX_DENY", null);
            }
        }

        [Fact]
        public void ClubRankingIsOrderedByGroundsInSectionsAndConnectionsRankFollowed()
        {
            using var app = new AppSession();
            // Fan i is in club 1 and has visited grounds 1 to i. Fan 10 therefore ranks highest
            // and Fan 01 lowest, and each phone ends in the fan's two-digit number.
            var fans = Enumerable.Range(1, 10).Select(i => Member(app, $"Fan {i:00}", $"+4474001231{i:00}", club: 1, grounds: i)).ToList();
            // The signed-in member is in the same club with no grounds, which puts them last, and
            // follows only Fan 03, which is fans[2].
            Member(app, "Ann Lee", "+447400123401", club: 1, signedIn: true, follows: new[] { fans[2].Id });
            app.Start();

            var screen = Open(app, "/RankingPage");
            // The default tab ranks the member among those they follow, so Fan 03 is above them
            // and an unfollowed fan is absent.
            Assert.True(screen.IndexOf("Fan 03") < screen.IndexOf("Ann Lee"), screen);
            Assert.DoesNotContain("Fan 10", screen);

            screen = app.Host.FindAndTap("tab: My team");
            var rows = screen.Split('\n').Where(l => l.Contains("Fan ") || l.Contains("Ann Lee") || l.Contains("...")).Select(l => l.Trim()).ToList();
            // Each row becomes the two digits after "Fan ", "..." or "Ann". Distinct collapses
            // repeated lines, so each entry counts once in order.
            var order = rows.Select(l => l.Contains("...") ? "..." : l.Contains("Ann Lee") ? "Ann" : l.Substring(l.IndexOf("Fan ") + 4, 2)).Distinct().ToList();
            // The club tab shows the top five, a "..." gap, and then the rows nearest the member
            // at the bottom.
            Assert.Equal(new[] { "10", "09", "08", "07", "06", "...", "02", "01", "Ann" }, order);
        }

        [Fact]
        public void UserWithNoClubIsAskedToSelectOne()
        {
            using var app = new AppSession();
            Member(app, "Fan 01", "+447400123101", club: 1, grounds: 1);
            Member(app, "Ann Lee", "+447400123401", signedIn: true);
            app.Start();

            Open(app, "/RankingPage");
            var screen = app.Host.FindAndTap("tab: My team");
            // Without a club, the team tab asks for one instead of listing club members.
            Assert.Contains("Select your club", screen);
            Assert.DoesNotContain("Fan 01", screen);
        }

        /// <summary>
        /// Registers a member on the server with a mobile number, in a club, having visited the
        /// first grounds and following the given users; signedIn stores them as the phone's user.
        /// </summary>
        private static User Member(AppSession app, string name, string phone, int club = 0, int grounds = 0, bool signedIn = false, int[] follows = null)
        {
            var session = new Session();
            var client = new ApiClient(app.Server.BaseUrl, null, null, null, null, session, null);
            var email = name.Replace(" ", "").ToLowerInvariant() + "@social.example";
            client.RegisterStepOne(name, email, phone, "GB", true).GetAwaiter().GetResult();
            var registered = client.RegisterStepTwo(name, email, phone, "GB", app.Server.LastCodeFor(email), true, "1.0.0", ClientTypes.Android).GetAwaiter().GetResult();
            session.AuthToken = registered.AuthorisationToken;
            // A new client is built after the session holds the token, and the club, visit and
            // follow calls run as the new member.
            client = new ApiClient(app.Server.BaseUrl, null, null, null, null, session, null);
            var id = registered.User.Id;
            if (club > 0) client.JoinClub(club, id).GetAwaiter().GetResult();
            // Grounds 1 to grounds are each recorded as one visit. With grounds = 0 the loop
            // records none.
            for (var g = 1; g <= grounds; g++) client.AddUserVisit(new VisitCompact { UserId = id, GroundId = g, VisitType = 1 }).GetAwaiter().GetResult();
            foreach (var target in follows ?? new int[0]) client.AddFollow(id, target).GetAwaiter().GetResult();
            // The user is read back only after club, visits and follows are set, so the returned
            // record includes them.
            var user = client.UserInfo(id, id).GetAwaiter().GetResult();
            if (signedIn)
            {
                // Writing the token and user into Preferences makes the app find this member as
                // already signed in. This must happen before app.Start.
                Preferences.Set("AuthCode", registered.AuthorisationToken);
                Preferences.Set("UserInfo", JsonConvert.SerializeObject(user));
            }
            return user;
        }

        /// <summary>The phone's address book.</summary>
        private static void Contacts(AppSession app, params (string Name, string Number)[] contacts)
        {
            var file = Path.Combine(app.DataDir, "contacts.json");
            // The file is JSON of Name and Number pairs in the app's data folder.
            // RALTELIX_CONTACTS_FILE is what points the app at it.
            File.WriteAllText(file, JsonConvert.SerializeObject(contacts.Select(c => new { c.Name, c.Number })));
            Environment.SetEnvironmentVariable("RALTELIX_CONTACTS_FILE", file);
        }

        /// <summary>Opens a page as the app's navigation would and returns the screen.</summary>
        private static string Open(AppSession app, string uri, params (string Key, object Value)[] parameters)
        {
            var p = new NavigationParameters();
            foreach (var (key, value) in parameters) p.Add(key, value);
            // The navigation task is kept so that its outcome can be checked after the screen has
            // been read.
            var result = app.Host.OnLoop(() => ((App)app.Host.App).NavigationService.NavigateAsync(uri, p));
            var screen = app.Host.Screen();
            // Fails if navigation is still pending or reports failure. The message carries the
            // navigation exception, or "still navigating".
            Assert.True(result.IsCompleted && result.Result.Success, result.IsCompleted ? result.Result.Exception?.ToString() : "still navigating");
            return screen;
        }

        private static void Until(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms intervals, so about five seconds, and then asserts
            // the condition once more so that a timeout fails.
            for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        private class Session : ISessionManager { public string AuthToken { get; set; } }
    }
}
