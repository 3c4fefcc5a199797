/*
 * Holds the editable state of a review (title, text, star rating and a list of photo tiles) and
 * decides when saving is allowed. Each setter that can change the review calls UpdateCanSave.
 * UpdateCanSave compares the current values with the Original* properties that a subclass sets
 * before editing starts, and also checks for added or removed photos. Photos come from the camera
 * or the library through the media plugin, are copied into memory and added as display tiles.
 * Deleting a tile removes it from the same collection. Subclasses supply SaveClickedCommand.
 */
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// Base for the review entry and edit screens: title, text, rating and photos. Saving is
    /// offered when the review has a title and a rating and differs from the Original* values
    /// that an edit screen fills from the stored review.
    /// </summary>
    public abstract class BaseEditableReviewViewModel : PrismBaseViewModel
    {
        private readonly IErrorService _notifications;
        /// <summary>
        /// Tiles of any type live here; UpdateCanSave compares only the Display ones with
        /// OriginalImageCount.
        /// </summary>
        private ObservableCollection<PhotoPlaceholderViewModel> _photos = new ObservableCollection<PhotoPlaceholderViewModel>();
        private bool _canSave;
        private int _groundId;
        private string _groundName;
        private double _rating;
        private string _content;
        private int _characterCount;
        private bool _maxLengthReached;

        public BaseEditableReviewViewModel(IAnalyticsLoggingService analyticsLoggingService,
                                           INavigationService navigationService,
                                           IErrorService notifications,
                                           IAuthenticationService authentication,
                                           IUserRegionService userRegions,
                                           IProfileService profiles,
                                           IAvatarService avatars,
                                           IClubDataService clubs,
                                           IVisitsService visits,
                                           ITinyMessengerHub messaging)
                                         : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _notifications = notifications;
            SelectImageCommand = new AsyncCommand(SelectImageClicked);
            DeleteSelectedImageCommand = new AsyncCommand<PhotoPlaceholderViewModel>(DeleteSelectedImage);
        }

        public ObservableCollection<PhotoPlaceholderViewModel> Photos
        {
            get => _photos;
            // Replacing the whole collection does not re-run UpdateCanSave; the caller must do
            // that if the set of photos changed.
            set => SetProperty(ref _photos, value);
        }

        /// <summary>
        /// Protected setter: each subclass assigns its own save action.
        /// </summary>
        public ICommand SaveClickedCommand { get; protected set; }

        public ICommand SelectImageCommand { get; }

        public ICommand DeleteSelectedImageCommand { get; }

        public ImageSource AddImageIcon
        {
            // The string converts implicitly to an ImageSource for the add-photo button.
            get => "resource://RalteLix.cameraprofile.png";
        }

        public bool CanSave
        {
            get => _canSave;
            set => SetProperty(ref _canSave, value);
        }

        public int GroundId
        {
            get => _groundId;
            set => SetProperty(ref _groundId, value);
        }

        public string GroundName
        {
            get => _groundName;
            set => SetProperty(ref _groundName, value);
        }

        /// <summary>
        /// The review's title. It shares PrismBaseViewModel's Title and re-evaluates CanSave.
        /// </summary>
        public new string Title
        {
            get => base.Title;
            set
            {
                // The base value is written first, so UpdateCanSave compares the new title.
                base.Title = value;
                UpdateCanSave();
            }
        }

        public double Rating
        {
            get => _rating;
            set
            {
                // SetProperty stores the value first, so UpdateCanSave sees the new rating.
                SetProperty(ref _rating, value);
                UpdateCanSave();
            }
        }

        public string Content
        {
            get => _content;
            set
            {
                SetProperty(ref _content, value);
                // A null text counts as 0 characters. MaxLengthReached is true only at exactly
                // MaximumCharacters: 1000 characters gives true, while 999 or 1001 gives false.
                CharacterCount = _content?.Length ?? 0;
                MaxLengthReached = CharacterCount == MaximumCharacters;
                UpdateCanSave();
            }
        }

        public int CharacterCount
        {
            get => _characterCount;
            set => SetProperty(ref _characterCount, value);
        }

        /// <summary>
        /// Fixed at 1000; the Content setter compares CharacterCount against it to set
        /// MaxLengthReached.
        /// </summary>
        public int MaximumCharacters { get => 1000; }

        public bool MaxLengthReached
        {
            get => _maxLengthReached;
            set => SetProperty(ref _maxLengthReached, value);
        }

        /// <summary>
        /// These stay at their defaults (0, null, null) unless a subclass sets them, so a new
        /// review counts as changed as soon as it has any rating or title.
        /// </summary>
        protected double OriginalRating { get; set; }

        protected string OriginalTitle { get; set; }

        protected string OriginalContent { get; set; }

        /// <summary>
        /// The number of stored photos, not counting the "Add" tile.
        /// </summary>
        protected int OriginalImageCount { get; set; }

        /// <summary>
        /// A new photo (one with raw image data) or a removed stored photo counts as a change.
        /// </summary>
        protected void UpdateCanSave()
        {
            // Example: when editing a review with 2 stored photos, deleting one leaves 1 Display
            // tile, and 1 != 2, so photos count as changed. Adding a new picture sets RawImageData
            // and counts as a change even when the count is back to 2.
            var photosChanged = Photos.Any(p => p.RawImageData != null)
                || Photos.Count(p => p.Type == PhotoPlaceholderType.Display) != OriginalImageCount;

            // Strings compare by value, but null and empty differ, so text that goes from null to
            // empty counts as a change.
            var isDirty = Rating != OriginalRating
                || Title != OriginalTitle
                || Content != OriginalContent
                || photosChanged;

            // A rating of 0 means none was chosen, so a review without stars or without a title
            // can never be saved, however much else changed.
            CanSave = Rating > 0 && !string.IsNullOrEmpty(Title) && isDirty;
        }

        private Task DeleteSelectedImage(PhotoPlaceholderViewModel photo)
        {
            // Removing a tile that is not in the collection leaves Photos as it is, but CanSave is
            // still recomputed.
            Photos.Remove(photo);
            UpdateCanSave();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes a photo or picks several from the library and appends each as a display tile.
        /// Without a camera nothing is offered; a failure is shown as a permissions message.
        /// </summary>
        private async Task SelectImageClicked()
        {
            try
            {
                // Initialize must complete before the availability flags are read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Returns silently, without raising the permissions message.
                    return;
                }

                // Cancel returns a value that matches neither branch, so files stays empty and
                // only UpdateCanSave runs.
                var photoSource = await Application.Current.MainPage.DisplayActionSheet("Select photo source", "Cancel", null, new string[] { "Camera", "Photo Library" });
                var files = new List<MediaFile>();
                if (photoSource == "Camera")
                {
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 92
                    });
                    // A cancelled capture returns null and adds nothing.
                    if (file != null)
                    {
                        files.Add(file);
                    }
                }
                else if (photoSource == "Photo Library")
                {
                    var filesFromPicker = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 92
                    });
                    // A cancelled pick likewise yields null.
                    if (filesFromPicker != null)
                    {
                        files.AddRange(filesFromPicker);
                    }
                }

                foreach (var file in files)
                {
                    // ImageSource.FromStream may call its factory on every load, so each call gets
                    // a fresh stream over the copied bytes.
                    var msFile = new MemoryStream();
                    // Each file's stream is read to the end into msFile before the tile is built.
                    file.GetStream().CopyTo(msFile);

                    // RawImageData holds its own copy of the bytes, separate from those the
                    // ImageSource factory copies on each load. A non-null RawImageData marks the
                    // tile as new for UpdateCanSave.
                    Photos.Add(new PhotoPlaceholderViewModel
                    {
                        Type = PhotoPlaceholderType.Display,
                        Photo = ImageSource.FromStream(() => new MemoryStream(msFile.ToArray())),
                        RawImageData = msFile.ToArray()
                    });
                }

                // Runs once after all files are added, because changes to the ObservableCollection
                // do not trigger it.
                UpdateCanSave();
            }
            catch (Exception)
            {
                // Any exception from the plugin or the action sheet ends in this same message;
                // tiles already added before the failure stay in Photos.
                _notifications.RaiseError(UIMessageText.PermissionsInSettings);
            }
        }
    }
}
