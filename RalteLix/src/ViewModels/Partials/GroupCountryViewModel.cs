/*
 * A collapsible country heading over club groups. Groups receives every group at construction,
 * while VisibleGroups starts empty and is only filled the first time the heading expands, so a
 * list bound to it loads lazily. GroupClicked toggles IsExpanded.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Partials
{
    public class GroupCountryViewModel : BindableBase
    {
        private string _name;
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        private ObservableCollection<ClubGroupViewModel> _groups = new ObservableCollection<ClubGroupViewModel>();
        public ObservableCollection<ClubGroupViewModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value, nameof(Groups));
        }

        private ObservableCollection<ClubGroupViewModel> _visibleGroups = new ObservableCollection<ClubGroupViewModel>();
        public ObservableCollection<ClubGroupViewModel> VisibleGroups
        {
            get => _visibleGroups;
            set => SetProperty(ref _visibleGroups, value, nameof(VisibleGroups));
        }

        public GroupCountryViewModel(IEnumerable<ClubGroupViewModel> groups)
        {
            foreach (var group in groups)
            {
                Groups.Add(group);
            }

            GroupClicked = new AsyncCommand(ChangeExpandState);
        }

        private Task ChangeExpandState()
        {
            IsExpanded = !IsExpanded;

            if (IsExpanded)
            {
                // The first expansion makes VisibleGroups refer to the same collection as Groups.
                // Later toggles skip this step, and anything added to Groups afterwards also shows
                // in VisibleGroups.
                if (_visibleGroups == null || _visibleGroups.Count == 0)
                    VisibleGroups = Groups;
            }

            return Task.CompletedTask;
        }

        public ImageSource IconSource
        {
            get
            {
                // IconUri must hold an absolute URI before this is read, because new Uri throws on
                // null or relative text.
                return new System.Uri(_iconUri);
            }
        }


        private string _iconUri;
        public string IconUri
        {
            get => _iconUri;
            set
            {
                // Both names are raised on every set, even when the value is unchanged, so an
                // image bound to IconSource reloads.
                _iconUri = value;
                RaisePropertyChanged(nameof(IconUri));
                RaisePropertyChanged(nameof(IconSource));
            }
        }

        private ICommand _countryClicked;
        public ICommand GroupClicked { get => _countryClicked; set => SetProperty(ref _countryClicked, value); }

        private bool _isExpanded;
        public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }
    }
}
