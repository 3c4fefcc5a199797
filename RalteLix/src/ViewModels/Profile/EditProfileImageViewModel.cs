/*
 * Lets the user replace their profile picture by taking a photo or picking one from the device
 * library, previewing it, and uploading it. Both picture commands run CameraClicked with a source
 * label, which fills the shared avatarImage bytes and the MyPhoto preview and sets the dirty
 * flags. Save reads avatarImage only when IsMyPhotoDirty is set. It uploads on a background task,
 * stores the returned avatar id on the current user and saves the user, then returns to the
 * previous page on the main thread with a refresh parameter. LoadData, run only on a fresh
 * navigation, shows the user's existing avatar.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Services.Interfaces;
using RalteLix.Common.Communication;
using RalteLix.Utilities;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Profile
{
    public class EditProfileImageViewModel : PrismBaseViewModel
    {
        private bool _showError;
        private string _errorMessage;
        private bool _isDirty;
        private bool _canSave;
        /// <summary>
        /// Raw bytes of the chosen photo. CameraClicked writes them and Save uploads them; they
        /// stay null until a photo has been chosen.
        /// </summary>
        private byte[] avatarImage;
        private ImageSource _myPhoto;
        IErrorService _notifications;
        public EditProfileImageViewModel
            (
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IErrorService notifications,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc) : base(
                navigationService,
            analyticsLoggingService,
            authentication,
            userRegions,
            profiles,
            avatars,
            clubs,
            visits,
            messaging)
        {
            UpdateClickedCommand = new AsyncCommand(UpdateClicked);
            BackClickedCommand = new AsyncCommand(this.BackClicked);
            // The camera and gallery commands share CameraClicked and differ only in the label.
            // The label must match one of the strings CameraClicked compares against, or no photo
            // is requested and the method returns without changes.
            CameraClickedCommand = new AsyncCommand(async () =>
            {
                await CameraClicked("Camera");
            });
            GalleryClickedCommand = new AsyncCommand(async () =>
            {
                await CameraClicked("Photo Library");
            });
            _notifications = notifications;
        }
        /// <summary>
        /// Gets a small photo compressed at quality 92 from the camera or the library and records
        /// it as the pending change. A cancelled pick returns null and leaves all state untouched.
        /// Any exception, such as a denied permission, is not rethrown; it raises the permissions
        /// message through the error service.
        /// </summary>
        private async Task CameraClicked(string action)
        {
            try
            {
                // Awaited before any of the plugin's availability checks or capture calls are
                // used.
                await CrossMedia.Current.Initialize();

                // This check applies only to camera captures; gallery picks don't need a camera.
                if (action == "Camera" && (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported))
                {
                    return;
                }

                MediaFile selectedPhoto = null;

                if (action == "Camera")
                {
                    selectedPhoto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 92
                    });
                }
                else if (action == "Photo Library")
                {
                    selectedPhoto = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 92
                    });
                }

                if (selectedPhoto == null)
                {
                    return;
                }
                // Save checks this private flag. IsDirty and CanSave, set below, are the bindable
                // counterparts for the page.
                IsMyPhotoDirty = true;
                // The bytes are copied once for upload. ImageSource may call the factory on every
                // load, so each call gets a fresh stream over those bytes.
                var byteStream = new MemoryStream();
                selectedPhoto.GetStream().CopyTo(byteStream);
                avatarImage = byteStream.ToArray();
                MyPhoto = ImageSource.FromStream(() => new MemoryStream(byteStream.ToArray()));
                IsDirty = true;
                CanSave = true;
            }
            catch (Exception ex)
            {
                // The exception itself is not logged, so the user sees the permissions message
                // whatever the cause was.
                _notifications.RaiseError(UIMessageText.PermissionsInSettings);
            }
        }
        private async Task BackClicked()
        {
            await NavigationService.NavigateAsync("../");
        }
        public ICommand UpdateClickedCommand { get; }

        public bool ShowError
        {
            get { return _showError; }
            set { this.SetProperty(ref _showError, value); }
        }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { this.SetProperty(ref _errorMessage, value); }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { this.SetProperty(ref _isDirty, value); }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set { this.SetProperty(ref _canSave, value); }
        }

        /// <summary>
        /// Only CameraClicked sets this flag, and nothing in this class clears it. Once a photo has
        /// been chosen, every later Save that isn't blocked by IsSaving goes on to upload.
        /// </summary>
        bool IsMyPhotoDirty
        {
            get;
            set;
        }

        public ImageSource MyPhoto
        {
            get { return _myPhoto; }
            set { this.SetProperty(ref _myPhoto, value); }
        }


        /// <summary>
        /// Clears any earlier error first, so a stale message is not shown during a new attempt.
        /// </summary>
        async Task UpdateClicked()
        {
            this.ErrorMessage = "";
            this.ShowError = false;

            await this.Save();
        }

        /// <summary>
        /// Returns at once when no new photo was chosen or a save is already running, so a second
        /// tap can't start a duplicate upload. IsBusy and IsSaving stay true until a main-thread
        /// callback resets them: after navigation on success, or together with the error text on
        /// failure.
        /// </summary>
        async Task Save()
        {
            if (!this.IsMyPhotoDirty || IsSaving)
            {
                return;
            }

            IsBusy = true;
            IsSaving = true;
            await Task.Run(async () =>
            {
                try
                {
                    if (IsMyPhotoDirty)
                    {
                        // The verb is picked before the upload overwrites AvatarId. For example,
                        // an empty id logs "Added avatar" and an existing id logs "Changed
                        // avatar".
                        var avatarVerb = string.IsNullOrEmpty(Authentication.CurrentUser.AvatarId) ? "Added" : "Changed";

                        Authentication.CurrentUser.AvatarId = await Avatars.UploadAvatar(avatarImage);
                        Analytics.TrackEvent(avatarVerb + " avatar");
                    }
                    // Persists the user with the new AvatarId. If the upload throws, this step is
                    // skipped and the outer handler shows the error.
                    await Authentication.SaveUser();

                    // Navigation and bound properties are updated on the main thread because this
                    // code runs on a pool thread inside Task.Run.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            //Go back with a refresh parameter to show the updated image.
                            var navParams = new NavigationParameters
                                    {
                                        { "refresh", "Your image has successfully been updated" }
                                    };
                            var navResult = await NavigationService.NavigateAsync("../", navParams);
                            if (!navResult.Success)
                            {
                                // The fallback passes the same parameters, so the previous page
                                // still receives the refresh key.
                                await NavigationService.GoBackAsync(navParams);
                            }

                            IsBusy = false;
                            IsSaving = false;
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = "Unexpected error. Please try again";
                            this.ShowError = true;
                            IsBusy = false;
                            IsSaving = false;
                            Crashes.TrackError(ex);
                        }
                    });
                }
                catch (Exception e2)
                {
                    // Unlike the inner handler, this one doesn't report the error to Crashes.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ErrorMessage = "Unexpected error. Please try again";
                        ShowError = true;
                        IsBusy = false;
                        IsSaving = false;
                    });
                }
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Data loads only on a new navigation. Coming back to this page keeps whatever photo
            // is currently previewed.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                this.LoadData();
            }
        }
        public string AvatarId { get; set; }
        /// <summary>
        /// Recomputed from AvatarId on every read. Bindings see a new value only when a change
        /// notification is raised for this property after AvatarId is set, as LoadData does.
        /// </summary>
        public ImageSource MyLargePhoto => Avatars.LargeProfileImage(AvatarId);
        public ICommand CameraClickedCommand { get; }
        public ICommand GalleryClickedCommand { get; }
        /// <summary>
        /// The Task.Run result is not awaited, so the caller returns before the user is fetched. A
        /// null user or an exception only clears IsLoading, and exceptions are also sent to
        /// Crashes.
        /// </summary>
        public void LoadData()
        {
            IsLoading = true;

            Task.Run(async () =>
            {
                try
                {
                    var user = await Authentication.GetUser();
                    if (user == null)
                    {
                        Device.BeginInvokeOnMainThread(() => IsLoading = false);
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AvatarId = user.AvatarId;
                        RaisePropertyChanged(nameof(MyLargePhoto));
                        // The preview shows the stored avatar, and IsDirty is cleared because the
                        // preview now matches the saved image.
                        MyPhoto = Avatars.ProfileImageIfEditing(AvatarId);

                        IsLoading = false;
                        IsDirty = false;
                    });
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }
    }
}
