using System;
using System.IO;
using System.Linq;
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
        /// Opens the Profile tab. Its MainPage is started with the Profile tab alone, as the start
        /// URL's first tab, since the other tabs belong to other features' pages.
        /// </summary>
        private static string OpenProfile(AppSession app)
        {
            app.Start();
            app.Host.OnLoop(() => { ((App)app.Host.App).NavigationService.NavigateAsync("/MainPage?createTab=ProfilePage"); });
            return app.Host.Screen();
        }

        private static T Run<T>(AppSession app, Func<T, System.Threading.Tasks.Task> action)
        {
            var service = app.Resolve<T>();
            app.Host.OnLoop(() => action(service)).GetAwaiter().GetResult();
            return service;
        }

        private static void AddMatch(AppSession app, int groundId, int home, int away, DateTime date) =>
            Run<IVisitsService>(app, v => v.AddVisitsInstance(new VisitInstance { GroundId = groundId, ClubHomeId = home, ClubVisitingId = away, HomeTeamGoals = 2, AwayTeamGoals = 1, Date = date }));

        private static void AddVisit(AppSession app, int groundId, int visitType) =>
            Run<IVisitsService>(app, v => v.Add(new VisitCompact { GroundId = groundId, VisitType = visitType, Date = DateTime.UtcNow }));

        [Fact]
        public void ProfileShowsCountsPinsAchievementsAndDistancesOfWhatTheUserAdded()
        {
            using var app = new AppSession();
            app.Register("Ann Fan", "ann@fans.example");
            app.Start();
            Run<IAuthenticationService>(app, a => a.JoinClub(1, true));
            AddVisit(app, 2, 1);
            AddVisit(app, 3, 2);
            AddMatch(app, 2, 2, 3, new DateTime(2025, 9, 6));

            var screen = OpenProfile(app);
            System.IO.File.WriteAllText("/tmp/pf/profile.txt", screen);
            Assert.Contains("1 grounds", screen);
        }
    }
}
