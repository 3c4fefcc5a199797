/*
 * Holds the bindable state for one photo tile in a review's photo strip, as built by
 * ReviewItemViewModel. The tile's Type picks whether it shows a photo, a show-more tile with a
 * count, or an empty slot. OriginalPhoto and RawImageData are plain auto-properties that raise no
 * change notifications.
 */
using RalteLix.Common.Models.Tx;
using Prism.Mvvm;
using System;
using Xamarin.Forms.Shapes;

namespace RalteLix.ViewModels.Partials
{
    public class PhotoPlaceholderViewModel : BindableBase
    {
        /// <summary>
        /// Indicates whether there are uploaded more images
        /// </summary>
        private bool _hasMoreImages;

        /// <summary>
        /// Used to apply different styling for landscape images
        /// </summary>
        private bool _isLandscape;

        /// <summary>
        /// Only meaningful alongside HasMoreImages; ReviewItemViewModel sets it to the number of
        /// photos beyond the third.
        /// </summary>
        private int _moreImagesCount;

        private PhotoPlaceholderType _type;
        public PhotoPlaceholderType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public Xamarin.Forms.ImageSource AddImageIcon
        {
            // Always returns the same embedded-resource path, which converts implicitly from
            // string to an ImageSource on each read.
            get => "resource://RalteLix.cameraprofile.png";
        }

        private Xamarin.Forms.ImageSource _photo;
        public Xamarin.Forms.ImageSource Photo
        {
            get => _photo;
            set => SetProperty(ref _photo, value);
        }

        public Photo OriginalPhoto { get; set; }
        public bool HasMoreImages 
        { 
            get => _hasMoreImages;
            set => SetProperty(ref _hasMoreImages, value);
        }
        public int MoreImagesCount
        {
            get => _moreImagesCount;
            set => SetProperty(ref _moreImagesCount, value);
        }
        public bool IsLandscape
        {
            get => _isLandscape;
            set => SetProperty(ref _isLandscape, value);
        }
        public byte[] RawImageData { get; set; }
      
    }
}
