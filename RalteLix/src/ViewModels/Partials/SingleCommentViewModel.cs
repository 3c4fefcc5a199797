/*
 * Wraps one comment for display. Either constructor stores the text and date and builds a
 * BaseUserInfoViewModel for the author, which also decides ownership through its IsMe flag. The
 * options button does not act on its own; it publishes a CommentOptionsMessage carrying this
 * instance on the messenger hub. TimeAgo is computed on each read, and RefreshTime tells bindings
 * to read it again so the relative time keeps up with the clock.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    public class SingleCommentViewModel : Prism.Mvvm.BindableBase
    {
        private readonly ITinyMessengerHub Messaging;
        private string _content;
        private BaseUserInfoViewModel _author;
        private DateTime? _dateAdded;
        private bool _ownedByCurrentUser;
        private bool _isSaving;

        /// <summary>
        /// c.Date must hold a value, because reading Value on an empty nullable throws before the
        /// main constructor runs.
        /// </summary>
        public SingleCommentViewModel(Comment c,
                                    IAuthenticationService authentication,
                                    IAvatarService avatars,
                                    INavigationService navigationService,
                                    ITinyMessengerHub messaging) :
            this(c.Id, c.Content, c.UserId, c.UserAvatarId, c.Date.Value, c.UserName, authentication, avatars, navigationService, messaging)
        { }

        public SingleCommentViewModel(int commentId,
                                    string content,
                                    int authorUserId,
                                    string authorAvatarId,
                                    DateTime createdDate,
                                    string authorName,
                                    IAuthenticationService authentication,
                                    IAvatarService avatars,
                                    INavigationService navigationService,
                                    ITinyMessengerHub messaging)
        {
            _content = content;
            _dateAdded = createdDate;
            CommentId = commentId;
            _author = new BaseUserInfoViewModel(authentication, avatars, navigationService, authorUserId, authorAvatarId, authorName);

            Messaging = messaging;

            OptionsClickedCommand = new AsyncCommand(OptionsClicked);
        }

        private Task OptionsClicked()
        {
            // Passing this lets the receiver act on the exact comment that was tapped.
            Messaging.Publish(new CommentOptionsMessage(this));
            return Task.CompletedTask;
        }

        public string Content
        {
            get => _content; set => SetProperty(ref _content, value);
        }

        public int CommentId { get; set; }

        public ICommand OptionsClickedCommand
        {
            get; set;
        }
        public BaseUserInfoViewModel Author
        {
            get => _author; set => SetProperty(ref _author, value);
        }
        public DateTime? DateAdded
        {
            get => _dateAdded; set => SetProperty(ref _dateAdded, value);
        }
        public bool OwnedByCurrentUser
        {
            // Reads through to the author, so it has no setter and raises no change of its own.
            get => Author.IsMe;
        }

        public string TimeAgo
        {
            // The stored date is converted to local time before formatting; a date cleared to null
            // shows the fixed fallback text instead.
            get => DateAdded.HasValue ? DateAdded.Value.ToLocalTime().TimeAgo() : "Sometime in the past";
        }

        /// <summary>
        /// Setting DateAdded raises no change for TimeAgo; this method is what makes bindings read
        /// it again.
        /// </summary>
        public void RefreshTime()
        {
            RaisePropertyChanged(nameof(TimeAgo));
        }

        public bool IsSaving
        {
            get => _isSaving; set => SetProperty(ref _isSaving, value);
        }
    }
}
