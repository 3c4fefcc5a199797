/*
 * Holds a user's editable profile fields and signals edits through IsDirty. The full constructor
 * keeps the source User and writes FullName and EmailAddress changes back into it, while the short
 * constructor keeps only the id, name and avatar id. Every setter raises its property change
 * before IsDirty, so handlers see the new value.
 */
using RalteLix.Services.Interfaces;
using Prism.Mvvm;
using System;
using TinyMessenger;

namespace RalteLix.ViewModels.Partials
{
    public class UserViewModel : BindableBase
    {
        private Common.Models.Tx.User _u;
        private ClubViewModel _club;
        private string _fullName;
        private string _avatarId;
        private int _id;
        private string _emailAddress;

        public event EventHandler IsDirty;

        public UserViewModel(int userid, string fullname, string avatarid)
        {
            _id = userid;
            _fullName = fullname;
            _avatarId = avatarid;
        }

        /// <summary>
        /// A user with no club gets an empty Club model, so Club is never null when this
        /// constructor is used.
        /// </summary>
        public UserViewModel(ITinyMessengerHub messaging, IVisitsService visits, Common.Models.Tx.User u)
            : this(u.Id, u.FullName, u.AvatarId)
        {
            _u = u;
            _emailAddress = u.EmailAddress;
            _club = new ClubViewModel(messaging, visits, u.Id, u.Club != null ? u.Club : new Common.Models.Tx.Club());
        }

        public ClubViewModel Club
        {
            // Unlike FullName and EmailAddress, assigning Club raises the change and IsDirty even
            // when the same value is assigned again.
            get => _club; set
            {
                _club = value;

                RaisePropertyChanged(nameof(Club));

                if (IsDirty != null)
                {
                    IsDirty(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Both follow flags read _u directly, so they need an instance built from a User; the
        /// short constructor leaves _u null.
        /// </summary>
        public bool IFollow { get => _u.IFollow; }
        public bool FollowsMe { get => _u.FollowsMe; }
        public string FullName
        {
            get => _fullName; set
            {
                if (_fullName != value)
                {
                    _fullName = value;

                    // Without a source User, the new name is kept only in this view model.
                    if (_u != null)
                    {
                        _u.FullName = value;
                    }

                    RaisePropertyChanged(nameof(FullName));

                    if (IsDirty != null)
                    {
                        IsDirty(this, new EventArgs());
                    }
                }
            }
        }
        public string AvatardId => _avatarId;
        public int Id => _id;
        public string EmailAddress
        {
            get => _emailAddress; set
            {
                if (_emailAddress != value)
                {
                    _emailAddress = value;
                    if (_u != null)
                    {
                        _u.EmailAddress = value;
                    }

                    RaisePropertyChanged(nameof(EmailAddress));

                    if (IsDirty != null)
                    {
                        IsDirty(this, new EventArgs());
                    }
                }
            }
        }
    }
}
