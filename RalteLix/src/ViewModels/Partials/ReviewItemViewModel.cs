/*
 * Presents one Review in a list, either on a personal reviews page or on a ground overview, as
 * chosen by IsUserCentric. The constructor builds the author's user view model and, when the
 * review has photos, a strip of exactly three photo tiles. It also wires commands for options,
 * photos and, optionally, the header. Most display properties read the wrapped review on each
 * access rather than copying it. The options command hands this whole view model to subscribers
 * through the messenger hub.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RalteLix.ViewModels.Partials
{
    public class ReviewItemViewModel : BindableBase
    {
        RalteLix.Services.Interfaces.IAuthenticationService _authentication;
        RalteLix.Services.Interfaces.IAvatarService Avatars;
        INavigationService NavigationService;
        public ITinyMessengerHub Messaging { get; }


        /// <summary>
        /// SubText, SourceUserName, SourceAvatarId, SourceAvatarSource and ClubBadgeUri all read
        /// _r.CreatedBy directly on each access.
        /// </summary>
        private Review _r;

        public bool ShowSeperator { get; set; } = true;

        private BaseUserInfoViewModel _sourceUserVm;

        public List<PhotoPlaceholderViewModel> Photos { get; set; }

        public ReviewItemViewModel(RalteLix.Services.Interfaces.IAuthenticationService authentication,
            RalteLix.Services.Interfaces.IAvatarService avatars,
            INavigationService navigationService,
            ITinyMessengerHub messaging,
            Review r, 
            bool isUserCentric,
            bool redirectToGround = false)
        {
            _authentication = authentication;
            Avatars = avatars;
            NavigationService = navigationService;
            Messaging = messaging;
            _r = r;

            IsUserCentric = isUserCentric;
            SourceUserVm = new BaseUserInfoViewModel(authentication, Avatars, NavigationService, r.CreatedBy);

            Photos = new List<PhotoPlaceholderViewModel>();

            // Photos are counted once up front, and a null collection counts as zero.
            int PhotoCount = r.Photos?.Count() ?? 0;
            int i = 0;

            // At most the first three photos become tiles. Example: with 5 photos, tiles 1 and 2
            // are Display, and tile 3 is ShowMore with MoreImagesCount 5 - 3 = 2.
            foreach (Photo p in r.Photos?.Take(3) ?? Enumerable.Empty<Photo>())
            {
                i++;
                // new Uri requires each photo uri to be absolute.
                var photoVm = new PhotoPlaceholderViewModel()
                {
                    Photo = Xamarin.Forms.ImageSource.FromUri(new Uri(p.Uri)),
                };


                // Only the third tile becomes the show-more tile, and only when there are more
                // than three photos. Exactly three photos gives three Display tiles.
                if (PhotoCount > 3 && i == 3)
                {
                    photoVm.Type = PhotoPlaceholderType.ShowMore;
                    photoVm.HasMoreImages = true;
                    photoVm.MoreImagesCount = PhotoCount - 3;
                } else
                {
                    photoVm.Type = PhotoPlaceholderType.Display;
                    photoVm.HasMoreImages = false;
                }

                Photos.Add(photoVm);
            }

            // Pads the strip to three tiles with Empty placeholders: 1 photo adds 2, and 2 photos
            // add 1. With 0 photos nothing is added and Photos stays empty.
            if (PhotoCount == 1 || PhotoCount == 2)
            {
                for (int j = PhotoCount; j < 3; j++)
                {
                    var photoVm = new PhotoPlaceholderViewModel()
                    {
                        Type = PhotoPlaceholderType.Empty,
                    };
                    Photos.Add(photoVm);
                }
            }


            // Set once here; these plain properties raise no change notifications.
            HasPhotos = PhotoCount > 0;
            HasContent = !string.IsNullOrEmpty(r.Content);

            OptionsClickedCommand = new AsyncCommand(OptionsClicked);
            PhotosClickedCommand = new AsyncCommand(PhotosClicked);

            // Without redirectToGround, HeaderClickedCommand stays null, so a bound header has no
            // command to run.
            if (redirectToGround)
            {
                HeaderClickedCommand = new AsyncCommand(ReviewHeaderClicked);
            }
        }



        private async Task ReviewHeaderClicked()
        {
            NavigationParameters parameter = new NavigationParameters();
            parameter.Add("groundId", _r.GroundId);
            await NavigationService.NavigateAsync("GroundOverviewPage", parameter);
        }

        private async Task PhotosClicked()
        {
            NavigationParameters parameter = new NavigationParameters();
            parameter.Add("reviewId", _r.Id);
            await NavigationService.NavigateAsync("ImagesPage", parameter);
        }

        /// <summary>
        /// Compares ids on every read against the authentication service's current user.
        /// </summary>
        public bool OwnedByCurrentUser { get => _r.CreatedById == _authentication.CurrentUser.Id; }


        private Task OptionsClicked()
        {
            // Completes synchronously; returning a Task only fits the AsyncCommand signature.
            Messaging.Publish(new ReviewItemOptionsMessage(this));
            return Task.CompletedTask;
        }

        public bool HasPhotos { get; set; }
        public bool HasContent { get; set; }    

        public ICommand OptionsClickedCommand { get; }
        public ICommand PhotosClickedCommand { get; }

        public BaseUserInfoViewModel SourceUserVm
        {
            get => _sourceUserVm;
            set => SetProperty(ref _sourceUserVm, value);
        }

        public Guid Id
        {
            get => _r.Id;
        }

        public double Rating
        {
            get => _r.Rating;
        }

        public string Content
        {
            get => _r.Content;
        }

        public string GroundName
        {
            get => _r.Ground?.Name;
        }

        public string Title
        {
            get => _r.Title;
        }

        public bool IsUserCentric { get; set; }


        public string SubText
        {
            get
            {
                // On the personal page this shows the author's club as "<name> fan", or empty text
                // when there is no club or its name is blank. Otherwise it shows "Reviewed "
                // followed by the ground name, which leaves just "Reviewed " when Ground is null.
                if (IsUserCentric)
                {
                    // personal reviews page
                    string c = _r.CreatedBy.Club?.Name;

                    if (!string.IsNullOrWhiteSpace(c))
                    {
                        return c + " fan";
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    // ground overview page
                    return "Reviewed " + _r.Ground?.Name;
                }
            }
        }

        public ICommand HeaderClickedCommand { get; set; }


        public int SourceUserId
        {
            get => _r.CreatedById;
        }

        public string SourceUserName
        {
            get => _r.CreatedBy.FullName;
        }

        public string SourceAvatarId
        {
            get => _r.CreatedBy.AvatarId;
        }

        public Xamarin.Forms.ImageSource SourceAvatarSource
        {
            // Asks the avatar service for a new image source on every read.
            get => Avatars.ProfileImage(_r.CreatedBy.AvatarId);
        }


        public DateTime Date
        {
            // CreatedUtc is passed through unchanged, so any local-time conversion is left to the
            // consumer.
            get => _r.CreatedUtc;
        }

        public string ClubBadgeUri
        {
            get => _r.CreatedBy.Club?.BadgeUri;
        }

    }
}
