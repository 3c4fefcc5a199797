/*
 * Builds, in code, a scrolling overview page whose controls are all data-bound to a view model,
 * and wraps it in a popup layout. No binding here sets a Source, so every path resolves against
 * the BindingContext the returned view inherits, which this code does not assign. Bare names such
 * as IsLoading are read from GroundOverviewViewModel itself. Paths starting with "GroundVm." reach
 * through its nested GroundVm object. The controls are stacked top to bottom in the order they are
 * listed in the final StackLayout. The popup's open state is driven by its own view-model flag.
 */
using RalteLix.Helpers;
using RalteLix.ViewModels;
using Syncfusion.SfRating.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundOverviewPage : ContentPage
    {
        public GroundOverviewPage()
        {
            // Loads the page's XAML; CreateOverviewLayout does not rely on any element it defines.
            InitializeComponent();
        }

        /// <summary>
        /// Creates new controls on each call and returns the root view without attaching it to the
        /// page; the caller decides where it goes.
        /// </summary>
        private View CreateOverviewLayout()
        {
            var backButton = new Button();
            // nameof turns a renamed command into a compile error, whereas the string paths such
            // as "GroundVm.Name" fail only at runtime, as a binding that silently resolves to
            // nothing.
            backButton.SetBinding(Button.CommandProperty, nameof(GroundOverviewViewModel.BackClickedCommand));

            var titleLabel = new Label();
            // The title and nameLabel both bind GroundVm.Name, so one change to the name updates
            // both places.
            titleLabel.SetBinding(Label.TextProperty, "GroundVm.Name");

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(GroundOverviewViewModel.IsLoading));

            var photo = new Image();
            photo.SetBinding(Image.SourceProperty, "GroundVm.PhotoSource");

            var viewAllImagesButton = new Button();
            viewAllImagesButton.SetBinding(Button.CommandProperty, nameof(GroundOverviewViewModel.ViewAllImagesClickedCommand));
            // The view-all button is hidden when HasPhotos is false, while the photo and the photo
            // count stay bound regardless.
            viewAllImagesButton.SetBinding(VisualElement.IsVisibleProperty, nameof(GroundOverviewViewModel.HasPhotos));

            var totalPhotosLabel = new Label();
            totalPhotosLabel.SetBinding(Label.TextProperty, nameof(GroundOverviewViewModel.TotalPhotos));

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "GroundVm.Name");

            var favouriteIcon = new Image();
            // The icon and the check box share IsFavourite. CheckBox.IsChecked binds two-way by
            // default, so ticking the box writes back to the view model and the icon's visibility
            // follows the same value.
            favouriteIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(GroundOverviewViewModel.IsFavourite));

            var favouriteCheckBox = new CheckBox();
            favouriteCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(GroundOverviewViewModel.IsFavourite));

            var rating = new SfRating();
            rating.SetBinding(SfRating.ValueProperty, nameof(GroundOverviewViewModel.Rating));

            var noReviewsLayout = new StackLayout();
            // Shares HasReviews with reviewsLayout, but this binding inverts the value, so only
            // one of the two layouts is shown at a time.
            noReviewsLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(GroundOverviewViewModel.HasReviews), BindingMode.Default, new InvertedBoolConverter());

            // The button is added straight to the outer stack rather than to either review layout,
            // so HasReviews never hides it.
            var addReviewButton = new Button();
            addReviewButton.SetBinding(Button.CommandProperty, nameof(GroundOverviewViewModel.AddReviewClickedCommand));

            var reviewsLayout = new StackLayout();
            reviewsLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(GroundOverviewViewModel.HasReviews));

            var totalReviewsLabel = new Label();
            totalReviewsLabel.SetBinding(Label.TextProperty, nameof(GroundOverviewViewModel.TotalReviews));

            var viewReviewsButton = new Button();
            viewReviewsButton.SetBinding(Button.CommandProperty, nameof(GroundOverviewViewModel.ViewReviewsClickedCommand));

            reviewsLayout.Children.Add(totalReviewsLabel);
            reviewsLayout.Children.Add(viewReviewsButton);

            var matchesLayout = new StackLayout();
            // The match check boxes and the add-match button sit inside this layout, so all three
            // disappear together when HasMatches is false.
            matchesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(GroundOverviewViewModel.HasMatches));

            var asMatchCheckBox = new CheckBox();
            asMatchCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(GroundOverviewViewModel.AsMatch));

            var asTourCheckBox = new CheckBox();
            asTourCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(GroundOverviewViewModel.AsTour));

            var addMatchButton = new Button();
            addMatchButton.SetBinding(Button.CommandProperty, nameof(GroundOverviewViewModel.AddMatchClickedCommand));

            matchesLayout.Children.Add(asMatchCheckBox);
            matchesLayout.Children.Add(asTourCheckBox);
            matchesLayout.Children.Add(addMatchButton);

            var currentClubsLayout = new StackLayout();
            currentClubsLayout.SetBinding(VisualElement.IsVisibleProperty, "GroundVm.HasCurrentClubs");
            // Each club list needs both bindings: the Has flag hides the whole section, and
            // ItemsSource supplies the entries it shows.
            currentClubsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "GroundVm.CurrentClubs");

            var historicClubsLayout = new StackLayout();
            historicClubsLayout.SetBinding(VisualElement.IsVisibleProperty, "GroundVm.HasHistoricClubs");
            historicClubsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "GroundVm.HistoricClubs");

            var addressHeader = new Label();
            // The header and the address label share HasAddress, so the header never appears
            // without an address under it.
            addressHeader.SetBinding(VisualElement.IsVisibleProperty, "GroundVm.HasAddress");

            var addressLabel = new Label();
            addressLabel.SetBinding(VisualElement.IsVisibleProperty, "GroundVm.HasAddress");
            addressLabel.SetBinding(Label.TextProperty, "GroundVm.Address");

            var addressTap = new TapGestureRecognizer();
            // The command lives on the nested GroundVm, not on the page view model, and only taps
            // on the address label trigger it.
            addressTap.SetBinding(TapGestureRecognizer.CommandProperty, "GroundVm.AddressClickedCommand");
            addressLabel.GestureRecognizers.Add(addressTap);

            var telephoneTicketsLabel = new Label();
            telephoneTicketsLabel.SetBinding(VisualElement.IsVisibleProperty, "GroundVm.HasTelephoneTickets");
            telephoneTicketsLabel.SetBinding(Label.TextProperty, "GroundVm.TelephoneTickets");

            var content = new StackLayout
            {
                Children =
                {
                    backButton,
                    titleLabel,
                    loadingIndicator,
                    photo,
                    viewAllImagesButton,
                    totalPhotosLabel,
                    nameLabel,
                    favouriteIcon,
                    favouriteCheckBox,
                    rating,
                    noReviewsLayout,
                    addReviewButton,
                    reviewsLayout,
                    matchesLayout,
                    currentClubsLayout,
                    historicClubsLayout,
                    addressHeader,
                    addressLabel,
                    telephoneTicketsLabel
                }
            };

            // The ScrollView lets the stack grow taller than the screen, and the popup layout
            // hosts it as its underlying content.
            var reviewOptionsPopup = new SfPopupLayout
            {
                Content = new ScrollView { Content = content }
            };
            // When ReviewOptionsVisible becomes true, the popup opens over this content. Setting
            // it back to false closes the popup.
            reviewOptionsPopup.SetBinding(SfPopupLayout.IsOpenProperty, nameof(GroundOverviewViewModel.ReviewOptionsVisible));

            return reviewOptionsPopup;
        }
    }
}
