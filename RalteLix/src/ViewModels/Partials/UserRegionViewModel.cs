/*
 * Represents one selectable user region, exposing its name, phone prefix and flag address for
 * binding.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Utilities;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RalteLix.ViewModels.Partials
{
    public class UserRegionViewModel : Prism.Mvvm.BindableBase
    {
        private string _name;
        private string _phonePrefix;
        private string _flagUri;
        private bool _isSelected;
        public event UserRegionSelectedEventHandler Selected;
        public delegate void UserRegionSelectedEventHandler(object sender, UserRegionSelectedEventArgs e);

        public UserRegionViewModel(UserRegion region)
        {
            // The three display values are copied once; setting Name, PhonePrefix or FlagUri later
            // changes only this view model, not Region.
            Region = region;
            _name = region.Name;
            _phonePrefix = region.PhonePrefix;
            _flagUri = region.FlagUri;            

            UserRegionClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(SelectedClicked);
        }

        /// <summary>
        /// Tapping marks this region selected and raises Selected with null arguments; it never
        /// clears IsSelected, so turning off other regions must come from outside.
        /// </summary>
        private Task SelectedClicked()
        {
            IsSelected = true;
            Selected?.Invoke(this, null);

            return Task.CompletedTask;
        }

        public UserRegion Region { get; set; }
        public string Name
        {
            get => _name; set => SetProperty(ref _name, value);
        }
        public string PhonePrefix
        {
            get => _phonePrefix; set => SetProperty(ref _phonePrefix, value);
        }
        public string FlagUri
        {
            get => _flagUri; set => SetProperty(ref _flagUri, value);
        }
        public bool IsSelected
        {
            get => _isSelected; set => SetProperty(ref _isSelected, value);
        }


        /// <summary>
        /// Get-only, created in the constructor and bound to SelectedClicked.
        /// </summary>
        public ICommand UserRegionClickedCommand { get; }
    }
}
