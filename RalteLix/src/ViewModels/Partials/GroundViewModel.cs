/*
 * Presents one Ground for a detail view by copying its fields into bindable properties. Each
 * optional field's setter also raises its matching Has flag, so the view can hide empty sections.
 * Image sources are derived from the URI strings, with fallbacks when there is no photo. The
 * ground's clubs and former clubs are wrapped as ClubViewModel lists, and two commands open the
 * address in the platform's maps app or dial the ticket number.
 */
using RalteLix.Common.Models.Tx;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.Windows.Input;

namespace RalteLix.ViewModels.Partials
{
	public class GroundViewModel : BindableBase
	{
		private Ground _g;

		private int _id;
		public int Id { get => _id; set => SetProperty(ref _id, value); }

		/// <summary>
		/// Both lists are set only by the constructor and stay null when the ground has none. Their
		/// Has flags use a null check, so null gives false.
		/// </summary>
		public ObservableCollection<ClubViewModel> CurrentClubs { get; set; }
		public ObservableCollection<ClubViewModel> HistoricClubs { get; set; }

		private string _address;
		public string Address { get => _address; set { SetProperty(ref _address, value); RaisePropertyChanged(nameof(HasAddress)); } }
		public bool HasAddress { get => !String.IsNullOrEmpty(Address); }

		private string _name;
		public string Name { get => _name; set => SetProperty(ref _name, value); }

		private string _capacity;
		/// <summary>
		/// A capacity of "0" reads as empty, so a ground with zero capacity gets HasCapacity false.
		/// </summary>
		public string Capacity { get => _capacity != "0" ? _capacity : ""; set { SetProperty(ref _capacity, value); RaisePropertyChanged(nameof(HasCapacity)); } }
		public bool HasCapacity { get => !String.IsNullOrEmpty(Capacity); }

		private bool _isActive;
		public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }

		private double _longitude;
		public double Longitude { get => _longitude; set => SetProperty(ref _longitude, value); }

		private double _latitude;
		public double Latitude { get => _latitude; set => SetProperty(ref _latitude, value); }

		private string _location;
		public string Location { get => _location; set { SetProperty(ref _location, value); RaisePropertyChanged(nameof(HasLocation)); } }
		public bool HasLocation { get => !String.IsNullOrEmpty(Location); }

		private string _photoUri;
		public string PhotoUri { get => _photoUri; set { SetProperty(ref _photoUri, value); RaisePropertyChanged(nameof(PhotoSource)); } }

		private string _primaryClubBadgeUri;
		public string PrimaryClubBadgeUri { get => _primaryClubBadgeUri; set { SetProperty(ref _primaryClubBadgeUri, value); RaisePropertyChanged(nameof(PrimaryClubBadgeSource)); } }

		/// <summary>
		/// A URI string becomes an image source by implicit conversion. Without a photo, an active
		/// ground shows the loading image and an inactive one shows the old ground banner.
		/// </summary>
		public ImageSource PhotoSource
		{
			get
			{
				if (!String.IsNullOrEmpty(_photoUri))
					return new Uri(_photoUri);
				else if (IsActive)
					return "ground_loading.svg";
				else
					return "old_ground_banner.png";
			}
		}

		private string _pitchDimensions;
		public string PitchDimensions { get => _pitchDimensions; set { SetProperty(ref _pitchDimensions, value); RaisePropertyChanged(nameof(HasPitchDimensions)); } }
		public bool HasPitchDimensions { get => !String.IsNullOrEmpty(PitchDimensions); }

		private string _telephoneTickets;
		public string TelephoneTickets { get => _telephoneTickets; set { SetProperty(ref _telephoneTickets, value); RaisePropertyChanged(nameof(HasTelephoneTickets)); } }
		public bool HasTelephoneTickets { get => !String.IsNullOrEmpty(TelephoneTickets); }

		private int _yearOpened;
		public int YearOpened { get => _yearOpened; set { SetProperty(ref _yearOpened, value); RaisePropertyChanged(nameof(HasYearOpened)); } }
		public bool HasHistoricClubs { get => HistoricClubs?.Count() > 0; }
		public bool HasCurrentClubs { get => CurrentClubs?.Count() > 0; }
		/// <summary>
		/// Years are kept as ints, where 0 or less hides the year; the constructor passes years
		/// through unchanged.
		/// </summary>
		public bool HasYearOpened { get => YearOpened > 0; }

		private int _yearClosed;
		public int YearClosed { get => _yearClosed; set { SetProperty(ref _yearClosed, value); RaisePropertyChanged(nameof(HasYearClosed)); } }
		public bool HasYearClosed { get => YearClosed > 0; }

		private string _primaryClubName;
		public string PrimaryClubName { get => _primaryClubName; set => SetProperty(ref _primaryClubName, value); }

        public ImageSource PrimaryClubBadgeSource
        {
            get
            {
                // With no badge URI this returns null, so no image is shown.
                return string.IsNullOrEmpty(_primaryClubBadgeUri) ? null : new Uri(_primaryClubBadgeUri);
            }
        }
        
		public GroundViewModel(Ground g)
		{
			_g = g;

			Id = g.Id;
			IsActive = g.IsActive;
			Latitude = g.Latitude;
			Location = g.Location;
			Longitude = g.Longitude;
			Name = g.Name;
			// Capacity is stored as text, so a numeric 0 becomes "0", which the getter hides.
			Capacity = g.Capacity.ToString();
			PhotoUri = g.PhotoUri;
			PitchDimensions = g.PitchDimensions;
			TelephoneTickets = g.TelephoneTickets;
			YearOpened = g.YearOpened;
			YearClosed = g.YearClosed;
			Address = g.Address;

			// The first listed club is treated as the primary one and supplies the badge and name.
			if (g.Clubs != null && g.Clubs.Any())
			{
				Club c = g.Clubs.First();
				PrimaryClubBadgeUri = c.BadgeUri;
				PrimaryClubName = c.Name;
				CurrentClubs = new ObservableCollection<ClubViewModel>(g.Clubs.Select(c => new ClubViewModel(c)));
			}

			if (g.HistoryClubs != null && g.HistoryClubs.Any())
				HistoricClubs = new ObservableCollection<ClubViewModel>(g.HistoryClubs.Select(c => new ClubViewModel(c)));

			AddressClickedCommand = new AsyncCommand(AddressClicked);
			TelephoneClickedCommand = new AsyncCommand(TelephoneClicked);
		}

		public async Task AddressClicked()
		{
			string uri = string.Empty;
			// On iOS the address goes to Apple Maps and on Android to Google Maps as a query; on
			// any other platform the uri stays empty.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					uri = $"http://maps.apple.com/maps?q={_address}";
					break;
				case Device.Android:
					uri = $"http://maps.google.com/maps?q={_address}";
					break;
			}

			await Launcher.TryOpenAsync(uri);
		}

		private ICommand _addressClickedCommand;
		public ICommand AddressClickedCommand { get => _addressClickedCommand; set { _addressClickedCommand = value; RaisePropertyChanged(nameof(AddressClickedCommand)); } }

		public Task TelephoneClicked()
		{
			// Every exception from the dialer is swallowed, including a null number and an
			// unsupported device, so a failed tap does nothing.
			try
			{
				PhoneDialer.Open(_telephoneTickets);
			}
			catch (ArgumentNullException)
			{

			}
			catch (FeatureNotSupportedException)
			{

			}
			catch (Exception)
			{

			}

			// The work is synchronous, so a completed task is returned to fit AsyncCommand.
			return Task.CompletedTask;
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
	}
}
