using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// One club, for lists and as a picked value. Built with the messenger, its select command
    /// publishes ClubSelectedMessage with this view model as the sender; built from the club
    /// alone, it only displays.
    /// </summary>
    public class ClubViewModel : BindableBase
    {
        private readonly ITinyMessengerHub _messaging;

        public ClubViewModel(Club club)
        {
            ClubSource = club;
        }

        public ClubViewModel(ITinyMessengerHub messaging, IVisitsService visits, int userId, Club club) : this(club)
        {
            _messaging = messaging;
            ClubSelectedCommand = new AsyncCommand(ClubSelected);
        }

        private Task ClubSelected()
        {
            _messaging.Publish(new ClubSelectedMessage(this));
            return Task.CompletedTask;
        }

        public Club ClubSource { get; }

        public int Id => ClubSource.Id;

        public string Name => ClubSource.Name;

        public string BadgeUri => ClubSource.BadgeUri;

        public ICommand ClubSelectedCommand { get; }
    }
}
