/*
 * Wraps a Ground model so one favourite ground can be bound in a list. The constructor copies the
 * ground's values into notifying properties, builds club view models from the current and former
 * club lists, and creates a tap command that opens the ground overview page for this ground's id.
 * Each text or year setter also raises the notification for its matching Has* flag, so views can
 * hide rows whose value is empty or zero. The image properties turn stored URI strings into
 * ImageSource values, with bundled fallbacks for the ground photo. The address and telephone
 * helpers pass values to the platform maps launcher and phone dialer.
 */
using RalteLix.Common.Models.Tx;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Partials
{
    public class FavouriteGroundViewModel : BindableBase
    {
        /// <summary>
        /// Source model, kept so Clicked can read the ground's Id when navigation happens.
        /// </summary>
        private Ground _g;
        private INavigationService _navigation;

        public FavouriteGroundViewModel(Ground g, INavigationService navigation)
        {
            _g = g;
            _navigation = navigation;

            // Assigning through the property setters means every dependent Has* notification fires
            // once during construction.
            Id = g.Id;
            IsActive = g.IsActive;
            Latitude = g.Latitude;
            Location = g.Location;
            Longitude = g.Longitude;
            Name = g.Name;
            // Capacity is held as text, so a zero capacity becomes "0", which the Capacity getter
            // then hides.
            Capacity = g.Capacity.ToString();
            PhotoUri = g.PhotoUri;
            PitchDimensions = g.PitchDimensions;
            TelephoneTickets = g.TelephoneTickets;
            YearOpened = g.YearOpened;
            YearClosed = g.YearClosed;
            Address = g.Address;

            // Only the first club supplies the primary name and badge. When Clubs is null or
            // empty, CurrentClubs stays null and HasCurrentClubs evaluates to false.
            if (g.Clubs != null && g.Clubs.Any())
            {
                var firstClub = g.Clubs.First();

                PrimaryClubBadgeUri = firstClub.BadgeUri;
                PrimaryClubName = firstClub.Name;

                CurrentClubs = new ObservableCollection<ClubViewModel>(g.Clubs.Select(c => new ClubViewModel(c)));
            }

            // HistoricClubs likewise stays null when there are no former clubs, which makes
            // HasHistoricClubs false.
            if (g.HistoryClubs != null && g.HistoryClubs.Any())
                HistoricClubs = new ObservableCollection<ClubViewModel>(g.HistoryClubs.Select(c => new ClubViewModel(c)));

            ClickedCommand = new AsyncCommand(Clicked);
        }

        /// <summary>
        /// Sends the ground id plus an InNav flag of true. Parameter keys and the page name are
        /// plain strings, so they are matched by exact text.
        /// </summary>
        private async Task Clicked()
        {
            var p = new NavigationParameters();
            p.Add("groundId", _g.Id);
            p.Add("InNav", true);
            await _navigation.NavigateAsync("GroundOverviewPage", p);
        }

        private int _id;
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public ObservableCollection<ClubViewModel> CurrentClubs { get; set; }

        public ObservableCollection<ClubViewModel> HistoricClubs { get; set; }

        private string _address;
        public string Address
        {
            get => _address;
            set
            {
                SetProperty(ref _address, value);
                // HasAddress is computed on read, so bound views only see it change because this
                // setter raises it.
                RaisePropertyChanged(nameof(HasAddress));
            }
        }

        public bool HasAddress
        {
            get => !string.IsNullOrEmpty(Address);
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _capacity;
        public string Capacity
        {
            // The stored "0" reads as an empty string, which makes HasCapacity false. For example,
            // capacity 0 shows nothing, while 12000 shows "12000".
            get => _capacity == "0" ? "" : _capacity;
            set
            {
                SetProperty(ref _capacity, value);
                RaisePropertyChanged(nameof(HasCapacity));
            }
        }

        public bool HasCapacity { get => !string.IsNullOrEmpty(Capacity); }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        private double _longitude;
        public double Longitude
        {
            get { return _longitude; }
            set { SetProperty(ref _longitude, value); }
        }

        private double _latitude;
        public double Latitude
        {
            get { return _latitude; }
            set { SetProperty(ref _latitude, value); }
        }

        private string _location;

        public string Location
        {
            get { return _location; }
            set
            {
                SetProperty(ref _location, value);
                RaisePropertyChanged(nameof(HasLocation));
            }
        }

        public bool HasLocation { get => !string.IsNullOrEmpty(Location); }

        private string _photoUri;
        public string PhotoUri
        {
            get => _photoUri;
            set
            {
                SetProperty(ref _photoUri, value);
                RaisePropertyChanged(nameof(PhotoSource));
            }
        }

        private string _primaryClubBadgeUri;
        public string PrimaryClubBadgeUri
        {
            get => _primaryClubBadgeUri;
            set
            {
                SetProperty(ref _primaryClubBadgeUri, value);
                RaisePropertyChanged(nameof(PrimaryClubBadgeSource));
            }
        }

        /// <summary>
        /// Rebuilt on every read. A non-empty photo URI becomes a Uri image through the implicit
        /// conversion to ImageSource; otherwise an active ground gets the loading svg and an
        /// inactive one the old banner. A string that new Uri cannot parse as an absolute URI
        /// throws.
        /// </summary>
        public ImageSource PhotoSource
        {
            get
            {
                if (!string.IsNullOrEmpty(_photoUri))
                    return new Uri(_photoUri);

                if (IsActive)
                    return "ground_loading.svg";
                else
                    return "old_ground_banner.png";
            }
        }

        private string _pitchDimensions;
        public string PitchDimensions
        {
            get => _pitchDimensions;
            set
            {
                SetProperty(ref _pitchDimensions, value);
                RaisePropertyChanged(nameof(HasPitchDimensions));
            }
        }

        public bool HasPitchDimensions { get => !string.IsNullOrEmpty(PitchDimensions); }

        private string _telephoneTickets;
        public string TelephoneTickets
        {
            get => _telephoneTickets;
            set
            {
                SetProperty(ref _telephoneTickets, value);
                RaisePropertyChanged(nameof(HasTelephoneTickets));
            }
        }

        public bool HasTelephoneTickets { get => !string.IsNullOrEmpty(TelephoneTickets); }

        private int _yearOpened;
        public int YearOpened
        {
            get => _yearOpened;
            set
            {
                SetProperty(ref _yearOpened, value);
                RaisePropertyChanged(nameof(HasYearOpened));
            }
        }

        public bool HasHistoricClubs
        {
            // When the collection is null, the lifted comparison null > 0 is false, so the flag
            // needs no separate null check.
            get => HistoricClubs?.Count() > 0;
        }

        public bool HasCurrentClubs
        {
            get => CurrentClubs?.Count() > 0;
        }

        /// <summary>
        /// A year of zero or below counts as absent. For example, YearOpened 0 hides the opened
        /// row, while 1899 shows it.
        /// </summary>
        public bool HasYearOpened { get => YearOpened > 0; }

        private int _yearClosed;
        public int YearClosed
        {
            get => _yearClosed;
            set
            {
                SetProperty(ref _yearClosed, value);
                RaisePropertyChanged(nameof(HasYearClosed));
            }
        }

        public bool HasYearClosed { get => YearClosed > 0; }

        private string _primaryClubName;

        public string PrimaryClubName
        {
            get { return _primaryClubName; }
            set { SetProperty(ref _primaryClubName, value); }
        }

        /// <summary>
        /// Unlike PhotoSource, this returns null when no badge URI exists; it has no fallback
        /// image.
        /// </summary>
        public ImageSource PrimaryClubBadgeSource
        {
            get
            {
                if (!string.IsNullOrEmpty(_primaryClubBadgeUri))
                    return new Uri(_primaryClubBadgeUri);

                return null;
            }
        }

        /// <summary>
        /// Picks a maps query by platform. On any platform other than iOS or Android, uri stays
        /// empty and that empty string is handed to TryOpenAsync. The address is inserted into the
        /// query as it is.
        /// </summary>
        public async Task AddressClicked()
        {
            string uri = string.Empty;

            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Device.iOS:
                    uri = string.Format("http://maps.apple.com/maps?q={0}", _address);
                    break;
                case Device.Android:
                    uri = string.Format("http://maps.google.com/maps?q={0}", _address);
                    break;
            }

            await Launcher.TryOpenAsync(uri);
        }

        /// <summary>
        /// Settable with a change notification so a command can be assigned after construction; the
        /// constructor assigns none.
        /// </summary>
        private ICommand _addressClickedCommand;
        public ICommand AddressClickedCommand
        {
            get => _addressClickedCommand;
            set
            {
                _addressClickedCommand = value;
                RaisePropertyChanged(nameof(AddressClickedCommand));
            }
        }

        /// <summary>
        /// Every exception from the dialer is caught and dropped, including a null or blank number
        /// and an unsupported feature. The returned task therefore always completes normally.
        /// </summary>
        public async Task TelephoneClicked()
        {
            try
            {
                PhoneDialer.Open(_telephoneTickets);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }

            await System.Threading.Tasks.Task.FromResult(true);
        }

        private ICommand _telephoneClickedCommand;
        public ICommand TelephoneClickedCommand
        {
            get => _telephoneClickedCommand;
            set
            {
                _telephoneClickedCommand = value;
                RaisePropertyChanged(nameof(TelephoneClickedCommand));
            }
        }

        /// <summary>
        /// Created once in the constructor and bound to the list-item tap.
        /// </summary>
        public ICommand ClickedCommand { get; }
    }
}
