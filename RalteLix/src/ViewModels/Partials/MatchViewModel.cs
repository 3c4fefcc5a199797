/*
 * Represents one match the user attended, copied from a VisitInstance for a list row.
 * ViewDetailsClickedCommand opens MatchDetailsPage with the match id and user id. ApplyChangesFrom
 * copies edited fields from another instance, so an existing row updates in place through change
 * notifications.
 */
using RalteLix.Common.Models.Tx;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
	public class MatchViewModel : BindableBase
	{
		public MatchViewModel(INavigationService navigationService)
		{
			// The command is created before the navigation service is stored, which only matters
			// once the command runs.
			ViewDetailsClickedCommand = new AsyncCommand(ViewDetailsClicked);
			_navigationService = navigationService;
		}

		private async Task ViewDetailsClicked()
		{
			INavigationParameters navParams = new NavigationParameters();
			// Id and UserId are read at tap time and passed as matchId and userId.
			navParams.Add("matchId", Id);
			navParams.Add("userId", UserId);

			await _navigationService.NavigateAsync("MatchDetailsPage", navParams);
		}

		/// <summary>
		/// The chained constructor sets up the command and navigation first. ClubHomeId and
		/// ClubVisitingId are not filled here and stay 0 unless set later.
		/// </summary>
		public MatchViewModel(VisitInstance vi, INavigationService navigationService) : this(navigationService)
		{
			Id = vi.Id;
			GroundId = vi.GroundId;
			Ground = vi.Ground;
			HomeTeamGoals = vi.HomeTeamGoals;
			AwayTeamGoals = vi.AwayTeamGoals;
			ClubHome = vi.ClubHome;
			ClubVisiting = vi.ClubVisiting;
			Date = vi.Date;
			ImageUri = vi.ImageUri;
			Notes = vi.Notes;
			UserId = vi.UserId;
			User = vi.User;
		}

		/// <summary>
		/// Id, GroundId, Ground, UserId and User are plain properties that raise no change
		/// notification.
		/// </summary>
		public Guid Id { get; set; }

		public int GroundId { get; set; }

		public Ground Ground { get; set; }

		private string _imageUri;
		public string ImageUri { get => _imageUri; set => SetProperty(ref _imageUri, value); }

		public int UserId { get; set; }

		public User User { get; set; }

		private DateTime _date;
		public DateTime Date { get => _date; set => SetProperty(ref _date, value); }

		private int _clubVisitingId;
		public int ClubVisitingId { get => _clubVisitingId; set => SetProperty(ref _clubVisitingId, value); }

		private Club _clubVisiting;
		public Club ClubVisiting { get => _clubVisiting; set => SetProperty(ref _clubVisiting, value); }

		private int _clubHomeId;
		public int ClubHomeId { get => _clubHomeId; set => SetProperty(ref _clubHomeId, value); }

		private Club _clubHome;
		public Club ClubHome { get => _clubHome; set => SetProperty(ref _clubHome, value); }

		private int _homeTeamGoals;
		public int HomeTeamGoals { get => _homeTeamGoals; set => SetProperty(ref _homeTeamGoals, value); }

		private int _awayTeamGoals;
		public int AwayTeamGoals { get => _awayTeamGoals; set => SetProperty(ref _awayTeamGoals, value); }

		private string _notes;
		public string Notes { get => _notes; set => SetProperty(ref _notes, value); }

		public ICommand ViewDetailsClickedCommand { get; }
		private INavigationService _navigationService;

		/// <summary>
		/// Identity fields such as Id, GroundId and UserId are left alone. Each copied value raises
		/// a change only when it differs, because SetProperty compares before assigning.
		/// </summary>
		public void ApplyChangesFrom(MatchViewModel source)
		{
			HomeTeamGoals = source.HomeTeamGoals;
			AwayTeamGoals = source.AwayTeamGoals;
			ClubHome = source.ClubHome;
			ClubVisiting = source.ClubVisiting;
			ClubVisitingId = source.ClubVisitingId;
			ClubHomeId = source.ClubHomeId;
			Date = source.Date;
			ImageUri = source.ImageUri;
			Notes = source.Notes;
		}
	}
}
