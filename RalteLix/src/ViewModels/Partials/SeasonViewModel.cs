/*
 * Represents one selectable season in a list, labelled with its full start and end years, such as
 * 2023/2024.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Utilities;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RalteLix.ViewModels.Partials
{
    public class SeasonViewModel : Prism.Mvvm.BindableBase
    {
        private string _name;
        private bool _isSelected;
        public event SeasonSelectedEventHandler Selected;
        public delegate void SeasonSelectedEventHandler(object sender, SeasonSelectedEventArgs e);

        public SeasonViewModel(Season season)
        {
            SeasonClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(SelectedClicked);

            Season = season;
            // Name is fixed at construction; replacing Season later does not update it.
            _name = $"{Season.StartYear}/{Season.EndYear}";
        }

        /// <summary>
        /// Tapping marks this season selected and raises Selected with null arguments; it never
        /// clears IsSelected itself, so deselecting other seasons must come from outside.
        /// </summary>
        private Task SelectedClicked()
        {
            IsSelected = true;
            Selected?.Invoke(this, null);

            return Task.CompletedTask;
        }

        public Season Season { get; set; }
        public string Name
        {
            get => _name; set => SetProperty(ref _name, value);
        }
        public bool IsSelected
        {
            get => _isSelected; set => SetProperty(ref _isSelected, value);
        }


        public ICommand SeasonClickedCommand { get; }
    }
}
