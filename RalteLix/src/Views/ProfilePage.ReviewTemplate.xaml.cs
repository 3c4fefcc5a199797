/*
 * Builds the item template for a review list: each ReviewItemView it creates binds its text,
 * author, photos, rating, separator, header and photo commands to properties of the item it shows,
 * while the options command comes from the page's own view model.
 */
using RalteLix.Controls;
using RalteLix.Utilities;
using Xamarin.Forms;

namespace RalteLix.Views
{
    public partial class ProfilePage : ContentPage, IHasMap
    {
        // -- Methods * --
        private DataTemplate LoadDataTemplate() => new DataTemplate(() =>
        {
            ReviewItemView template = new ReviewItemView
            {
                Margin = new Thickness(20, 0, 20, 0)
            };

            template.SetBinding(ReviewItemView.ReviewTitleProperty, "Title");
            template.SetBinding(ReviewItemView.ReviewContentProperty, "Content");
            template.SetBinding(ReviewItemView.ReviewCreatedByProperty, "SourceUserVm");
            template.SetBinding(ReviewItemView.ReviewPhotosProperty, "Photos");
            template.SetBinding(ReviewItemView.ReviewRatingProperty, "Rating");
            template.SetBinding(ReviewItemView.ReviewSubTextProperty, "SubText");
            template.SetBinding(ReviewItemView.ShowSeperatorProperty, "ShowSeperator");
            template.SetBinding(ReviewItemView.ReviewHeaderClickedCommandProperty, "HeaderClickedCommand");
            // Source is the page, so the path reads the command from the page's BindingContext
            // instead of the item, and one page-level command serves every row.
            template.SetBinding(ReviewItemView.OptionsClickedCommandProperty, new Binding()
            {
                Path = "BindingContext.ReviewOptionsClickedCommand",
                Source = this
            });
            // "." binds the whole item as the parameter, so the shared command knows which review
            // was clicked.
            template.SetBinding(ReviewItemView.OptionsClickedCommandParameterProperty, ".");
            template.SetBinding(ReviewItemView.PhotosClickedCommandProperty, "PhotosClickedCommand");

            return template;
        });
    }
}
