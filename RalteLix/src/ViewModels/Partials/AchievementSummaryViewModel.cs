/*
 * Presents one achievement's progress for display and navigation. The constructor copies the
 * required count, achieved count, name, id and badge address out of the AchievementBase once, so
 * later changes to that object are not seen here. Tapping runs ClickedCommand, which opens
 * ProgressDetailPage with the user and achievement ids, and DataPoints turns the two counts into a
 * visited-versus-remaining pair.
 */
using RalteLix.Common.Models.Tx;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    public class AchievementSummaryViewModel : BindableBase
    {
        public AchievementSummaryViewModel(AchievementBase a,
                                            INavigationService navigation,
                                            int userId)
        {
            Max = a.Required;
            Name = a.Name;
            Current = a.Achieved;
            Id = a.Id;
            IconUri = a.BadgeUri;
            NavigationService = navigation;
            UserId = userId;

            ClickedCommand = new AsyncCommand(Clicked);
        }

        private async Task Clicked()
        {
            var p = new NavigationParameters
        {
            { "userId", UserId},
            { "achievementId", Id},
        };


            await NavigationService.NavigateAsync($"ProgressDetailPage", p);
        }

        private int max;
        private int current;
        private string name;
        private Guid id;
        public int Max { get => max; set => SetProperty(ref max, value); }
        public int Current { get => current; set => SetProperty(ref current, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public Guid Id { get => id; set => SetProperty(ref id, value); }
        public string IconUri { get; set; }
        public INavigationService NavigationService { get; }
        public int UserId { get; }
        public ICommand ClickedCommand { get; }

        public List<DataPoint> DataPoints
        {
            get
            {
                // A new list is built on every read, so it reflects the current Max and Current;
                // for example Max 10 and Current 4 give Visited 4 and Remaining 6, and a Current
                // above Max gives a negative remainder.
                return new List<DataPoint>
                    {
                        new DataPoint { Label= "Visited", Value = Current },
                        new DataPoint { Label="Remaining", Value = Max-Current }
                    };
            }
        }
    }
}
