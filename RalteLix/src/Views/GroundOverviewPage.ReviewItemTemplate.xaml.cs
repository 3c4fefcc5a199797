/*
 * Builds a fresh ReviewItemView whose bindable properties are bound by property name to
 * ReviewItemViewModel members. Because the bindings set only paths and no source, each view shows
 * whatever view model later becomes its BindingContext.
 */
using RalteLix.Controls;
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalteLix.Views
{
    public partial class GroundOverviewPage : ContentPage
    {
        private sealed class ReviewItemTemplate
        {
            /// <summary>
            /// Each call returns a new, unshared view. Its return type is object, which suits a
            /// parameterless factory.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var reviewItemView = new ReviewItemView();

                reviewItemView.SetBinding(ReviewItemView.ReviewTitleProperty, nameof(ReviewItemViewModel.Title));
                reviewItemView.SetBinding(ReviewItemView.ReviewContentProperty, nameof(ReviewItemViewModel.Content));
                // Binds to the whole SourceUserVm object rather than to a text value.
                reviewItemView.SetBinding(ReviewItemView.ReviewCreatedByProperty, nameof(ReviewItemViewModel.SourceUserVm));
                reviewItemView.SetBinding(ReviewItemView.ReviewPhotosProperty, nameof(ReviewItemViewModel.Photos));
                reviewItemView.SetBinding(ReviewItemView.ReviewRatingProperty, nameof(ReviewItemViewModel.Rating));
                reviewItemView.SetBinding(ReviewItemView.ShowSeperatorProperty, nameof(ReviewItemViewModel.ShowSeperator));
                reviewItemView.SetBinding(ReviewItemView.ReviewSubTextProperty, nameof(ReviewItemViewModel.SubText));
                reviewItemView.SetBinding(ReviewItemView.OptionsClickedCommandProperty, nameof(ReviewItemViewModel.OptionsClickedCommand));
                reviewItemView.SetBinding(ReviewItemView.PhotosClickedCommandProperty, nameof(ReviewItemViewModel.PhotosClickedCommand));

                // Indents the view 20 units from the left and right edges, with no top or bottom
                // spacing.
                reviewItemView.Margin = new Thickness(20, 0, 20, 0);

                return reviewItemView;
            }
        }
    }
}
