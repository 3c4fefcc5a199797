/*
 * Builds a DataTemplate whose factory lays out a white vertical stack of three flat review-action
 * buttons. Their visibility and commands come from bindings on the layout's binding context, so
 * that context must expose FocusedReviewItem and the two review commands. Shared button styling
 * comes from one static helper, and resources are found through FindResource.
 */
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Resources;

namespace RalteLix.Views
{
    public partial class GroundOverviewPage : ContentPage
    {
        /// <summary>
        /// Opaque dark grey, with each RGB component at 0.2 on the 0–1 scale.
        /// </summary>
        private static readonly Color ReviewOptionTextColor = new Color(0.2, 0.2, 0.2, 1);

        private DataTemplate CreateReviewOptionsTemplate()
        {
            // The factory runs each time the template is instantiated, so each instance gets its
            // own buttons and bindings.
            return new DataTemplate(() =>
            {
                var optionsLayout = new StackLayout
                {
                    Spacing = 5,
                    Padding = new Thickness(0, 10, 0, 0),
                    Margin = new Thickness(0),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Start
                };

                var followButton = CreateReviewOptionButton("Follow");
                // Uses the same ownership flag as Edit and Delete, but passed through the
                // converter stored under "bc"; if that key is absent, the as-cast yields null and
                // the raw value is bound.
                followButton.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("FocusedReviewItem.OwnedByCurrentUser", converter: FindResource("bc") as IValueConverter));
                optionsLayout.Children.Add(followButton);

                var editButton = CreateReviewOptionButton("Edit review");
                editButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("FocusedReviewItem.OwnedByCurrentUser"));
                editButton.SetBinding(SfButton.CommandProperty, new Binding("EditReviewClickedCommand"));
                optionsLayout.Children.Add(editButton);

                var deleteButton = CreateReviewOptionButton("Delete review");
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("FocusedReviewItem.OwnedByCurrentUser"));
                deleteButton.SetBinding(SfButton.CommandProperty, new Binding("DeleteReviewClickedCommand"));
                // Replaces the shared text colour set by the helper. If neither dictionary holds
                // "DeleteRed", unboxing the null result throws.
                deleteButton.TextColor = (Color)FindResource("DeleteRed");
                optionsLayout.Children.Add(deleteButton);

                return optionsLayout;
            });
        }

        private static SfButton CreateReviewOptionButton(string text)
        {
            return new SfButton
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ReviewOptionTextColor,
                BorderColor = Color.White,
                BackgroundColor = Color.White
            };
        }

        private object FindResource(string key)
        {
            // The page dictionary is checked first, so a page entry shadows an application entry
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Callers handle a missing key themselves, either with an as-cast or a direct cast.
            return null;
        }
    }
}
