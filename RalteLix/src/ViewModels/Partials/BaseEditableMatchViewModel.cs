/*
 * Holds the editable state of a match record (two clubs, ground, score, date, competition type,
 * notes and photos) and keeps CanSave current as any of it changes. Nearly every setter ends by
 * calling UpdateCanSave, which requires home club, visiting club and ground to be set and then
 * asks the subclass through IsDirty whether there is a change worth saving. Selections made on
 * other pages return through OnNavigatedTo. Photos are added from the camera or library and
 * removed by command. Reset restores blank defaults on the main thread, and subclasses supply
 * IsDirty and the save command.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.Views;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Unity;
using Syncfusion.SfRating.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using Microsoft.AppCenter.Crashes;
using System.Collections.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    public abstract class BaseEditableMatchViewModel : BaseClubSelectionViewModel
    {
        /// <summary>
        /// The constructor and Reset both seed this collection with a single Add-type placeholder
        /// at the front, and picked photos are appended after it as Display entries.
        /// </summary>
        public ObservableCollection<PhotoPlaceholderViewModel> _photos = new ObservableCollection<PhotoPlaceholderViewModel>();

        public ObservableCollection<PhotoPlaceholderViewModel> Photos
        {
            get => _photos;
            set => SetProperty(ref _photos, value);
        }

        public ICommand DeleteSelectedImageCommand { get; }

        /// <summary>
        /// Removing an entry marks the image data as changed and recomputes CanSave. The completed
        /// task only satisfies the AsyncCommand signature.
        /// </summary>
        private async Task DeleteSelectedImage(PhotoPlaceholderViewModel obj)
        {
            Photos.Remove(obj);
            groundImageDataChanged = true;
            UpdateCanSave();
            await Task.FromResult(true);
        }

        private bool _canSave;
        private DateTime _date = DateTime.Now;
        private string _notes;
        private int _homeGoals;
        private int _visitorGoals;
        private List<ClubViewModel> _homeClubResults;
        private List<ClubViewModel> _visitingClubResults;
        private bool _hasSelectedHomeClub;
        private bool _hasSelectedVisitingClub;
        private bool _hasSelectedGround;
        private ClubViewModel _selectedHomeClub;
        private ClubViewModel _selectedVisitingClub;
        private BasicGroundViewModel _selectedGround;
        private IErrorService _notifications;

        /// <summary>
        /// Consulted last in UpdateCanSave, so because &amp;&amp; short-circuits it is evaluated
        /// only once both clubs and the ground are set.
        /// </summary>
        protected abstract bool IsDirty();

        public BaseEditableMatchViewModel(IAnalyticsLoggingService analyticsLoggingService,
                                          INavigationService navigationService,
                                          IErrorService notifications,
                                          IAuthenticationService authentication,
                                          IUserRegionService userRegions,
                                          IProfileService profiles,
                                          IAvatarService avatars,
                                          IClubDataService clubs,
                                          IVisitsService visits,
                                          ITinyMessengerHub messaging,
                                          IFeedService feedSvc)
                                        : base(analyticsLoggingService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            SelectImageCommand = new AsyncCommand(SelectImageClicked);
            DeleteSelectedImageCommand = new AsyncCommand<PhotoPlaceholderViewModel>(DeleteSelectedImage);

            _notifications = notifications;
            Photos = new ObservableCollection<PhotoPlaceholderViewModel>()
            {
                new PhotoPlaceholderViewModel()
                {
                    Type = PhotoPlaceholderType.Add
                }
            };
        }

        public bool CanSave
        {
            get => _canSave;
            set => SetProperty(ref _canSave, value);
        }

        public ICommand SaveClickedCommand { get; protected set; }

        public ImageSource AddImageIcon
        {
            get => "resource://RalteLix.cameraprofile.png";
        }

        public string Notes
        {
            get => _notes;
            set
            {
                try
                {
                    // CharacterCount counts a null note as 0. MaxLengthReached is true only at
                    // exactly MaximumCharacters, so 999 characters gives false and 1000 gives
                    // true. Any exception from this chain, including one thrown by a subclass's
                    // IsDirty, is reported to App Center Crashes and swallowed.
                    SetProperty(ref _notes, value);
                    CharacterCount = _notes?.Length ?? 0;
                    MaxLengthReached = (_notes?.Length ?? 0) == MaximumCharacters;
                    UpdateCanSave();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        public int HomeGoals
        {
            get => _homeGoals;
            set
            {
                SetProperty(ref _homeGoals, value);
                UpdateCanSave();
            }
        }

        public int VisitorGoals
        {
            get => _visitorGoals;
            set
            {
                SetProperty(ref _visitorGoals, value);
                UpdateCanSave();
            }
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                SetProperty(ref _date, value);
                UpdateCanSave();
            }
        }

        protected int OriginalImageCount
        {
            get;
            set;
        }

        private void UpdateCanSave()
        {
            // For example, with both clubs chosen but no ground, CanSave is false and IsDirty is
            // never called.
            CanSave = SelectedVisitingClub != null && SelectedHomeClub != null && SelectedGround != null && IsDirty();
        }

        public List<ClubViewModel> HomeClubResults
        {
            get => _homeClubResults;
            set => SetProperty(ref _homeClubResults, value);
        }

        public List<ClubViewModel> VisitingClubResults
        {
            get => _visitingClubResults;
            set => SetProperty(ref _visitingClubResults, value);
        }

        public bool HasSelectedHomeClub
        {
            get => _hasSelectedHomeClub;
            set => SetProperty(ref _hasSelectedHomeClub, value);
        }

        public bool HasSelectedVisitingClub
        {
            get => _hasSelectedVisitingClub;
            set => SetProperty(ref _hasSelectedVisitingClub, value);
        }

        public bool HasSelectedGround
        {
            get => _hasSelectedGround;
            set => SetProperty(ref _hasSelectedGround, value);
        }

        public ClubViewModel SelectedHomeClub
        {
            get => _selectedHomeClub;
            set
            {
                SetProperty(ref _selectedHomeClub, value);
                // The flag is set after the selection, so anything bound to HasSelectedHomeClub
                // already sees the new club in place.
                HasSelectedHomeClub = (value != null);
                UpdateCanSave();
            }
        }

        public ClubViewModel SelectedVisitingClub
        {
            get => _selectedVisitingClub;
            set
            {
                SetProperty(ref _selectedVisitingClub, value);
                HasSelectedVisitingClub = (value != null);
                UpdateCanSave();
            }
        }

        public BasicGroundViewModel SelectedGround
        {
            get => _selectedGround;
            set
            {
                SetProperty(ref _selectedGround, value);
                HasSelectedGround = (value != null);
                UpdateCanSave();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // On new or back navigation a "ground" parameter holding a GroundBasic is converted to
            // a view model, with its HomeOf copied into ClubNames.
            if ((parameters.GetNavigationMode() == NavigationMode.New) || (parameters.GetNavigationMode() == NavigationMode.Back))
            {
                if ((parameters != null) && parameters.ContainsKey("ground"))
                {
                    GroundBasic g = parameters.GetValue<GroundBasic>("ground");
                    SelectedGround = new BasicGroundViewModel()
                    {
                        Id = g.Id,
                        Name = g.Name,
                        ClubNames = g.HomeOf
                    };
                }
            }

            // Back navigation also accepts ready-made view models. If both "ground" and
            // "selectedGround" arrive, the later "selectedGround" assignment wins. Each assignment
            // re-runs UpdateCanSave.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (parameters.ContainsKey("HomeClub"))
                {
                    SelectedHomeClub = parameters.GetValue<ClubViewModel>("HomeClub");
                }

                if (parameters.ContainsKey("VisitingClub"))
                {
                    SelectedVisitingClub = parameters.GetValue<ClubViewModel>("VisitingClub");
                }

                if ((parameters != null) && parameters.ContainsKey("selectedGround"))
                {
                    BasicGroundViewModel g = parameters.GetValue<BasicGroundViewModel>("selectedGround");
                    SelectedGround = g;
                }
            }

        }

        private string _stringHomeGoals = "0";
        public string StringHomeGoals
        {
            get => _stringHomeGoals;
            set
            {
                SetProperty(ref _stringHomeGoals, value);
                // Null or non-numeric text, such as "" or "3a", stores 0 while the text property
                // keeps what was typed. The backing field is written directly, so no change
                // notification is raised for HomeGoals.
                _homeGoals = int.TryParse(_stringHomeGoals ?? "0", out int homeGoals) ? homeGoals : 0;
                UpdateCanSave();
            }
        }
        private string _stringVisitorGoals = "0";

        public string StringVisitorGoals
        {
            get => _stringVisitorGoals;
            set
            {
                SetProperty(ref _stringVisitorGoals, value);
                // Same parsing as StringHomeGoals: invalid text gives 0 and VisitorGoals raises no
                // notification.
                _visitorGoals = int.TryParse(_stringVisitorGoals ?? "0", out int visitorGoals) ? visitorGoals : 0;
                UpdateCanSave();
            }
        }

        public ICommand SelectImageCommand { get; }
        /// <summary>
        /// Set by adding or deleting photos and cleared here only by Reset. Both fields are
        /// protected so subclasses can read them when saving.
        /// </summary>
        protected bool groundImageDataChanged = false;
        protected byte[] groundImageData = null;

        private async Task SelectImageClicked()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                // The check runs before the source is chosen, so on a device without camera
                // capture the method returns even if the photo library is available.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                // The action sheet returns the pressed button's text. Cancel or dismissal matches
                // neither branch, leaves files empty and ends at the count check.
                string photoSource = await PickPhotoSource();
                List<MediaFile> files = new List<MediaFile>();
                if (photoSource == "Camera")
                {
                    // The camera path yields at most one file, while the library picker may return
                    // several. A null result from either adds nothing.
                    MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 92
                    });
                    if (file != null)
                    {
                        files.Add(file);
                    }
                }
                else if (photoSource == "Photo Library")
                {
                    var filesFromPicker = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions()
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 92
                    });
                    if (filesFromPicker != null)
                    {
                        files.AddRange(filesFromPicker);
                    }
                }

                if ((files == null) || (files.Count == 0))
                {
                    return;
                }

                
                foreach (var file in files)
                {
                    // ImageSource.FromStream may call its factory on every load, so each call gets
                    // a fresh stream over the copied bytes; RawImageData takes its own byte copy
                    // for saving.
                    MemoryStream msFile = new MemoryStream();
                    // The whole MediaFile stream is copied into memory, and msFile stays alive
                    // because the image factory lambda captures it.
                    file.GetStream().CopyTo(msFile);

                    PhotoPlaceholderViewModel photoPlaceholder = new PhotoPlaceholderViewModel()
                    {
                        Type = PhotoPlaceholderType.Display,
                        Photo = ImageSource.FromStream(() => new MemoryStream(msFile.ToArray())),
                        RawImageData = msFile.ToArray()
                        
                    };
                    Photos.Add(photoPlaceholder);
                    // The flag is set per file, but CanSave is recomputed once after the loop.
                    groundImageDataChanged = true;
                }
                UpdateCanSave();
            }
            catch (Exception)
            {
                // Every failure here, including initialization errors or denied permissions, shows
                // the same permissions message. Photos added before the exception stay in the
                // list.
                _notifications.RaiseError(UIMessageText.PermissionsInSettings);
            }
        }

        private ImageSource _myPhoto;

        public ImageSource MyPhoto
        {
            get => _myPhoto;
            set => SetProperty(ref _myPhoto, value);
        }

        private async Task<string> PickPhotoSource()
        {
            // The button texts must match the exact strings compared in SelectImageClicked.
            return await Application.Current.MainPage.DisplayActionSheet("Select photo source", "Cancel", null, new string[] { "Camera", "Photo Library" });
        }

        private int _CharacterCount;
        public int CharacterCount
        {
            get => _CharacterCount;
            set => SetProperty(ref _CharacterCount, value);
        }
        /// <summary>
        /// Fixed at 1000 and used by the Notes setter only for counting. Nothing in this class
        /// truncates longer text.
        /// </summary>
        public int MaximumCharacters { get => 1000; }

        private bool _maxLengthReached;
        public bool MaxLengthReached
        {
            get => _maxLengthReached;
            set => SetProperty(ref _maxLengthReached, value);
        }

        private bool _isCup;
        public bool IsCup
        {
            get => _isCup;
            set
            {
                SetProperty(ref _isCup, value);
                UpdateCanSave();
            }
        }


        private bool _isLeague;
        public bool IsLeague
        {
            get => _isLeague;
            set
            {
                SetProperty(ref _isLeague, value);
                UpdateCanSave();
            }
        }

        private bool _isFriendly;
        public bool IsFriendly
        {
            get => _isFriendly;
            set
            {
                SetProperty(ref _isFriendly, value);
                UpdateCanSave();
            }
        }

        public CompetitionType GetCompetitionType()
        {
            // Friendly takes precedence over Cup, and League is the fallback. For example, IsCup
            // and IsFriendly both true gives Friendly, and all three false gives League even
            // though IsLeague is false.
            if (_isFriendly)
            {
                return CompetitionType.Friendly;
            }
            else if (_isCup)
            {
                return CompetitionType.Cup;
            }
            else
            {
                return CompetitionType.League;
            } 
        }

        public void SetCompetitionType(CompetitionType compType)
        {
            // Clearing all three first leaves exactly one flag true afterwards. Any value other
            // than Cup or Friendly selects League. Each setter calls UpdateCanSave, so IsDirty may
            // run several times during one call.
            IsCup = false;
            IsFriendly = false;
            IsLeague = false;

            switch (compType)
            {
                case CompetitionType.Cup:
                    IsCup = true;
                    break;
                case CompetitionType.Friendly:
                    IsFriendly = true;
                    break;
                default:
                    IsLeague = true;
                    break;
            }
            UpdateCanSave();
        }

        public void Reset(bool resetGround = true)
        {
            // The work is posted to the UI thread, so the fields change after Reset returns. Code
            // that reads state straight after calling it can still see the old values.
            Device.BeginInvokeOnMainThread(() =>
            {
                SelectedGround = null;
                StringHomeGoals = "0";
                StringVisitorGoals = "0";
                groundImageData = null;
                groundImageDataChanged = false;
                SelectedHomeClub = null;
                SelectedVisitingClub = null;
                Notes = string.Empty;
                MyPhoto = null;
                Date = DateTime.Now;
                IsLeague = true;
                IsCup = false;
                IsFriendly = false;
                // A new collection is assigned rather than cleared, so bindings get a
                // PropertyChanged for Photos. The Add placeholder is reinserted at index 0.
                Photos = new ObservableCollection<PhotoPlaceholderViewModel>();
                Photos.Insert(0, new PhotoPlaceholderViewModel() { Type = PhotoPlaceholderType.Add });
                UpdateCanSave();
            });
        }
    }
}
