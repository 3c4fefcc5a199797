/*
 * Builds a data template for a match options menu: a white stack of two left-aligned buttons whose
 * commands bind to the edit and delete commands of the view model. The delete button's text color
 * is looked up by key, first in the page's resources and then in the application's. If neither
 * holds a Color under that key, the default color is used.
 */
using RalteLix.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace RalteLix.Views
{
    public partial class MatchDetailsPage : ContentPage
    {
        private DataTemplate CreateMatchOptionsTemplate()
        {
            // The factory lambda runs each time the template is instantiated, so every use gets
            // its own layout and buttons.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };

                var editButton = new SfButton
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = new Thickness(15, 10, 5, 5),
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = "Edit match details",
                    TextColor = Color.FromHex("#333333"),
                    BorderColor = Color.White,
                    BackgroundColor = Color.White
                };
                // The path resolves against the binding context the created layout inherits;
                // nameof keeps it matched to the property name.
                editButton.SetBinding(SfButton.CommandProperty, nameof(MatchDetailsViewModel.EditMatchDetailsClickedCommand));
                layout.Children.Add(editButton);

                var deleteButton = new SfButton
                {
                    Text = "Delete match",
                    TextColor = FindColorResource("DeleteRed"),
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = new Thickness(15, 10, 5, 5),
                    HorizontalTextAlignment = TextAlignment.Start,
                    BorderColor = Color.White,
                    BackgroundColor = Color.White
                };
                deleteButton.SetBinding(SfButton.CommandProperty, nameof(MatchDetailsViewModel.DeleteMatchClickedCommand), BindingMode.OneWay);
                layout.Children.Add(deleteButton);

                return layout;
            });
        }

        private Color FindColorResource(string key)
        {
            // Page resources take precedence over application resources. A non-Color value under
            // the key is skipped and the application resources are tried.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color pageColor)
            {
                return pageColor;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color appColor)
            {
                return appColor;
            }

            // Returned when neither resource dictionary has a Color under the key.
            return Color.Default;
        }
    }
}
