/*
 * Defines holders that group PhotoViewModel instances into fixed tile arrangements, plus
 * PhotoViewModel itself. PhotoViewModel exposes a photo's uri, orientation and owner, and opens a
 * full-screen image page when tapped. The arrangement classes carry no behaviour; each only names
 * the slots of its layout. PhotoViewModel keeps the services it was given so it can build the
 * owner's user view model lazily and navigate.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// The abstract base lets every concrete arrangement below be stored and passed around under
    /// one type.
    /// </summary>
    public abstract class MultiImageLayout
    {
        protected MultiImageLayout()
        {
        }
    }

    public class LeftHandDoubleHorizontal : MultiImageLayout{
        public PhotoViewModel RightVertical { get; set; }
        public PhotoViewModel LeftTopHorizontal { get; set; }
        public PhotoViewModel LeftBottomHorizontal { get; set; }
    }

    public class LeftHandSingleVertical : MultiImageLayout
    {
        public PhotoViewModel LeftVertical { get; set; }
        public PhotoViewModel RightTopHorizontal { get; set; }
        public PhotoViewModel RightBottomHorizontal { get; set; }
    }


    public class FullWidthHorizontal : MultiImageLayout
    {
        public PhotoViewModel Horizontal { get; set; }

    }

    public class DoubleVertical : MultiImageLayout
    {
        public PhotoViewModel LeftVertical { get; set; }
        public PhotoViewModel RightVertical { get; set; }
    }

    public class SingleVertical : MultiImageLayout
    {
        public PhotoViewModel LeftVertical { get; set; }
    }




    /// <summary>
    /// Not bindable: no property raises change notifications, and nearly all state is read from the
    /// wrapped photo.
    /// </summary>
    public class PhotoViewModel
    {
        Photo _photo;

        IAuthenticationService _authentication;
        IAvatarService _avatars;
        INavigationService _navigationService;

        public Guid Id { get; set; }

        public ICommand ImageClickedCommand { get; }

        private BaseUserInfoViewModel _CreatedBy;
        public BaseUserInfoViewModel CreatedBy
        {
            get
            {
                // Returns null without caching when the photo has no creator, which also makes
                // DisplayOwner false.
                if (_photo.CreatedBy == null)
                {
                    return null;
                }

                // Built on first read and reused afterwards. It is not rebuilt if the photo's
                // creator changes later.
                if (_CreatedBy == null)
                {
                    _CreatedBy = new BaseUserInfoViewModel(_authentication, _avatars, _navigationService, _photo.CreatedBy);
                }

                return _CreatedBy;
            }
        }

        public string Uri => _photo.Uri;

        public bool IsLandscape => _photo.IsLandscape;

        /// <summary>
        /// Constant true, so DisplayOwner depends only on whether the photo has a creator.
        /// </summary>
        public bool UsernameFeatureEnabled => true;

        public bool DisplayOwner => UsernameFeatureEnabled && _photo.CreatedBy != null;

        public PhotoViewModel(Photo photo, IAuthenticationService authentication, IAvatarService avatars, INavigationService navigationService)
        {
            _photo = photo;
            _authentication = authentication;
            _avatars = avatars;
            _navigationService = navigationService;
            ImageClickedCommand = new AsyncCommand(ImageClicked);

        }

        private async Task ImageClicked()
        {
            NavigationParameters parameter = new NavigationParameters();

            // Only the uri string is passed; the image page gets no photo id or owner.
            parameter.Add("imageSource", Uri);

            await _navigationService.NavigateAsync("ImagePage", parameter);

        }
    }
}
