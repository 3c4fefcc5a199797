/*
 * Displays a single review as a reusable Xamarin.Forms view: title, sub text, body, author,
 * photos, rating and an optional separator, plus commands for the photos, the options button and
 * the header. Each value is stored in a one-way bindable property. Three of these properties have
 * static change callbacks that act on the XAML elements created by InitializeComponent. Content
 * and photos toggle the visibility of their elements, and a new author re-raises change
 * notification for the header command. That command falls back to the author's own click command
 * when none is bound.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using RalteLix.ViewModels.Partials;
using Syncfusion.SfRating.XForms;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Border;
using RalteLix.Utilities;
using RalteLix.Converters;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Converters;
using System.ComponentModel;

namespace RalteLix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewItemView : ContentView
    {
        #region Bindable propreties
        /// <summary>
        /// Every property here is created one-way, so values flow from the binding source into the
        /// view and the view never writes back.
        /// </summary>
        public static readonly BindableProperty ReviewTitleProperty =
        BindableProperty.Create(nameof(ReviewTitle), typeof(string), typeof(ReviewItemView), null, BindingMode.OneWay);

        public static readonly BindableProperty ReviewSubTextProperty =
        BindableProperty.Create(nameof(ReviewSubText), typeof(string), typeof(ReviewItemView), null, BindingMode.OneWay);

        /// <summary>
        /// The change callback hides the content label when there is no text to show.
        /// </summary>
        public static readonly BindableProperty ReviewContentProperty =
        BindableProperty.Create(nameof(ReviewContent), typeof(string), typeof(ReviewItemView), null, propertyChanged: OnReviewContentPropertyChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The change callback exists because the ReviewHeaderClickedCommand getter reads this
        /// property.
        /// </summary>
        public static readonly BindableProperty ReviewCreatedByProperty =
        BindableProperty.Create(nameof(ReviewCreatedBy), typeof(BaseUserInfoViewModel), typeof(ReviewItemView), null, propertyChanged: OnReviewCreatedByChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The callback runs only when a different list is assigned. List&lt;T&gt; raises no change
        /// notifications, so adding to or removing from the same list does not update the photo
        /// area's visibility.
        /// </summary>
        public static readonly BindableProperty ReviewPhotosProperty =
        BindableProperty.Create(nameof(ReviewPhotos), typeof(List<PhotoPlaceholderViewModel>), typeof(ReviewItemView), null, propertyChanged: OnReviewPhotosPropertyChanged, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ReviewRatingProperty =
        BindableProperty.Create(nameof(ReviewRating), typeof(double), typeof(ReviewItemView), null, BindingMode.OneWay);

        public static readonly BindableProperty PhotosClickedCommandProperty =
        BindableProperty.Create(nameof(PhotosClickedCommand), typeof(ICommand), typeof(ReviewItemView), null, BindingMode.OneWay);

        public static readonly BindableProperty OptionsClickedCommandProperty =
        BindableProperty.Create(nameof(OptionsClickedCommand), typeof(ICommand), typeof(ReviewItemView), null, BindingMode.OneWay);

        public static readonly BindableProperty ReviewHeaderClickedCommandProperty =
        BindableProperty.Create(nameof(ReviewHeaderClickedCommand), typeof(ICommand), typeof(ReviewItemView), null, BindingMode.OneWay);

        public static readonly BindableProperty OptionsClickedCommandParameterProperty =
        BindableProperty.Create(nameof(OptionsClickedCommandParameter), typeof(object), typeof(ReviewItemView), false, BindingMode.OneWay);

        /// <summary>
        /// Defaults to true, so the separator is shown unless a binding turns it off.
        /// </summary>
        public static readonly BindableProperty ShowSeperatorProperty =
        BindableProperty.Create(nameof(ShowSeperator), typeof(bool), typeof(ReviewItemView), true, BindingMode.OneWay);
        #endregion

        #region Properties
        public ICommand OptionsClickedCommand
        {
            get { return (ICommand)GetValue(OptionsClickedCommandProperty); }
            set { SetValue(OptionsClickedCommandProperty, value); }
        }

        public object OptionsClickedCommandParameter
        {
            get { return GetValue(OptionsClickedCommandParameterProperty); }
            set { SetValue(OptionsClickedCommandParameterProperty, value); }
        }

        public ICommand PhotosClickedCommand
        {
            get { return (ICommand)GetValue(PhotosClickedCommandProperty); }
            set { SetValue(PhotosClickedCommandProperty, value); }
        }

        public bool ShowSeperator
        {
            get { return (bool)GetValue(ShowSeperatorProperty); }
            set { SetValue(ShowSeperatorProperty, value); }
        }

        public double ReviewRating
        {
            get { return (double)GetValue(ReviewRatingProperty); }
            set { SetValue(ReviewRatingProperty, value); }
        }

        public string ReviewTitle
        {
            get { return (string)GetValue(ReviewTitleProperty); }
            set { SetValue(ReviewTitleProperty, value); }
        }

        public string ReviewSubText
        {
            get { return (string)GetValue(ReviewSubTextProperty); }
            set { SetValue(ReviewSubTextProperty, value); }
        }

        public List<PhotoPlaceholderViewModel> ReviewPhotos
        {
            get { return (List<PhotoPlaceholderViewModel>)GetValue(ReviewPhotosProperty); }
            set { SetValue(ReviewPhotosProperty, value); }
        }

        public string ReviewContent
        {
            get { return (string)GetValue(ReviewContentProperty); }
            set { SetValue(ReviewContentProperty, value); }
        }

        public BaseUserInfoViewModel ReviewCreatedBy
        {
            get { return (BaseUserInfoViewModel)GetValue(ReviewCreatedByProperty); }
            set { SetValue(ReviewCreatedByProperty, value); }
        }

        /// <summary>
        /// An explicitly bound command wins. When none is set, the getter returns the author's
        /// UserClickedCommand, and it returns null when both are null.
        /// </summary>
        public ICommand ReviewHeaderClickedCommand
        {
            get => (ICommand)GetValue(ReviewHeaderClickedCommandProperty) ?? ((BaseUserInfoViewModel)GetValue(ReviewCreatedByProperty))?.UserClickedCommand;
            set { SetValue(ReviewHeaderClickedCommandProperty, value); }
        }
        #endregion

        #region Init
        /// <summary>
        /// InitializeComponent builds the XAML tree, including the named reviewContentLabel and
        /// reviewPhotos elements that the callbacks below change.
        /// </summary>
        public ReviewItemView()
        {
            InitializeComponent();
        }
        #endregion

        #region PropertyChanged handlers
        private static void OnReviewCreatedByChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ReviewItemView sfContentView = bindable as ReviewItemView;
            // Guards against the callback being attached to some other BindableObject, in which
            // case the as-cast yields null.
            if (sfContentView is null) return;

            // Setting the author does not change the stored header command, so no notification
            // would fire for it. Raising it here makes bindings re-read the getter and pick up the
            // new author's UserClickedCommand.
            sfContentView.OnPropertyChanged(nameof(ReviewHeaderClickedCommand));
        }

        private static void OnReviewContentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ReviewItemView sfContentView = bindable as ReviewItemView;
            if (sfContentView is null) return;

            // A non-string value also becomes null here and hides the label.
            var reviewContent = newValue as string;
            // An empty string or null hides the label, while text such as "Great stay" shows it.
            sfContentView.reviewContentLabel.IsVisible = !string.IsNullOrEmpty(reviewContent);
        }

        private static void OnReviewPhotosPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ReviewItemView sfContentView = bindable as ReviewItemView;
            if (sfContentView is null) return;

            // A value of another type casts to null and is treated like no photos.
            var reviewPhotos = newValue as List<PhotoPlaceholderViewModel>;
            // Visible only with at least one photo: null or an empty list hides the photo area,
            // and a list of two shows it.
            sfContentView.reviewPhotos.IsVisible = reviewPhotos != null && reviewPhotos.Count > 0;
        }
        #endregion
    }
}
