/*
 * Builds tap recognizers for review items, binding each tap's command to the tapped item's own
 * view model commands.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class ProfilePage : ContentPage, IHasMap
    {
        private static TapGestureRecognizer CreateReviewHeaderTap()
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ReviewItemViewModel.HeaderClickedCommand));
            // The "." path binds the parameter to the item's binding context itself, so the header
            // command receives the tapped review.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            return tap;
        }

        private static TapGestureRecognizer CreateReviewPhotosTap()
        {
            var tap = new TapGestureRecognizer();
            // No command parameter is bound here, unlike the header tap.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ReviewItemViewModel.PhotosClickedCommand));
            return tap;
        }
    }
}
