/*
 * Builds the popup content offering edit and delete actions for a review, with both buttons shown
 * only when the focused review belongs to the current user. The template's bindings resolve
 * against whatever binding context its content receives. Colours are looked up first in the page's
 * resources, then in the application's.
 */
using RalteLix.Controls;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Prism.Mvvm;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Xamarin.Forms.BetterMaps;
using Syncfusion.XForms.Buttons;

namespace RalteLix.Views
{
    public partial class ProfilePage : ContentPage, IHasMap
    {
        private DataTemplate CreateReviewOptionsTemplate()
        {
            // A new StackLayout with fresh buttons is built each time the template is
            // instantiated, so instances never share controls.
            return new DataTemplate(() =>
            {
                var editButton = new SfButton
                {
                    Text = "Edit review",
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(10),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = new Color(0.2, 0.2, 0.2, 1),
                    BorderColor = Color.White,
                    BackgroundColor = Color.White
                };
                // If OwnedByCurrentUser is false, both buttons are hidden and the layout shows
                // only its 10-unit top padding.
                editButton.SetBinding(VisualElement.IsVisibleProperty, "FocusedReviewItem.OwnedByCurrentUser");
                editButton.SetBinding(SfButton.CommandProperty, "EditReviewClickedCommand");

                var deleteButton = new SfButton
                {
                    Text = "Delete review",
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(10),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = GetResourceColor("DeleteRed"),
                    BorderColor = Color.White,
                    BackgroundColor = Color.White
                };
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, "FocusedReviewItem.OwnedByCurrentUser");
                deleteButton.SetBinding(SfButton.CommandProperty, "DeleteReviewClickedCommand");

                var layout = new StackLayout
                {
                    Spacing = 5,
                    Padding = new Thickness(0, 10, 0, 0),
                    Margin = new Thickness(0),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Start
                };
                layout.Children.Add(editButton);
                layout.Children.Add(deleteButton);
                return layout;
            });
        }

        /// <summary>
        /// Returns the colour stored under the key, checking the page's own dictionary before the
        /// application's.
        /// </summary>
        private Color GetResourceColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                // The cast throws if the stored resource is not a Color.
                return (Color)value;
            }
            // No existence check is made here, so a key missing from both dictionaries fails at
            // this lookup.
            return (Color)Application.Current.Resources[key];
        }
    }
}
