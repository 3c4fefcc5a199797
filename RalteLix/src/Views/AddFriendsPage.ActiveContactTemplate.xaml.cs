/*
 * Builds, in code, the row shown for one contact: a tappable grid with a circular avatar under a
 * club badge, name and club text stacked in the middle, and follow and unfollow buttons sharing
 * the right-hand cell. Every value shown comes from bindings on property names, so the row only
 * fills in once its BindingContext has those properties. Styles and a converter are looked up by
 * key through FindResource, which checks page resources first.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace RalteLix.Views {
    public partial class AddFriendsPage : ContentPage {
        /// <summary>
        /// Each call builds a fresh grid and fresh controls, so no control is shared between rows.
        /// </summary>
        private object LoadDataTemplate() {
            var grid = new Grid {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 15, 20, 15),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            // The two auto rows hold the name and club text. The columns are a fixed 40-unit slot
            // that matches the avatar's 40x40 request, a star column that takes the remaining
            // width for text, and an auto column sized to the button.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var tap = new TapGestureRecognizer();
            // The tap recognizer is on the whole grid, so it binds UserClickedCommand from the
            // row's BindingContext rather than from any single control.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UserClickedCommand"));
            grid.GestureRecognizers.Add(tap);

            var avatar = new SvgCachedImage {
                WidthRequest = 40,
                HeightRequest = 40
            };
            // With no row or column set, the avatar sits in row 0, column 0; spanning both rows
            // lets it cover the height of both text lines.
            Grid.SetRowSpan(avatar, 2);
            // The cast to Style throws if the key resolves to an object of another type.
            avatar.Style = (Style)FindResource("AvatarRegular");
            avatar.SetBinding(CachedImage.SourceProperty, new Binding("AvatarSource"));
            // If AvatarSource fails to load, the image shows BestFallbackAvatarSource instead.
            avatar.SetBinding(CachedImage.ErrorPlaceholderProperty, new Binding("BestFallbackAvatarSource"));
            avatar.Transformations.Add(new CircleTransformation());
            grid.Children.Add(avatar);

            // The badge shares the avatar's cell and is added after it, so it draws on top. It
            // sets no size itself.
            var clubBadge = new SvgCachedImage();
            Grid.SetRowSpan(clubBadge, 2);
            clubBadge.SetBinding(CachedImage.SourceProperty, new Binding("ClubBadgeUri"));
            clubBadge.Style = (Style)FindResource("ClubBadgeAdornerSmall");
            grid.Children.Add(clubBadge);

            var nameLabel = new Label {
                FontSize = 14,
                Margin = new Thickness(0)
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            nameLabel.Style = (Style)FindResource("NormalPrimaryText");
            nameLabel.VerticalOptions = LayoutOptions.Fill;
            nameLabel.HorizontalOptions = LayoutOptions.Fill;
            nameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
            grid.Children.Add(nameLabel);

            var clubLabel = new Label {
                FontSize = 14,
                Margin = new Thickness(0)
            };
            Grid.SetRow(clubLabel, 1);
            Grid.SetColumn(clubLabel, 1);
            clubLabel.Style = (Style)FindResource("NormalSecondaryText");
            clubLabel.VerticalOptions = LayoutOptions.Fill;
            clubLabel.HorizontalOptions = LayoutOptions.Fill;
            clubLabel.SetBinding(Label.TextProperty, new Binding("ClubName"));
            grid.Children.Add(clubLabel);

            var followButton = new Button {
                VerticalOptions = LayoutOptions.Center
            };
            // Both buttons occupy this same cell, so their IsVisible bindings decide which one
            // shows.
            Grid.SetColumn(followButton, 2);
            Grid.SetRowSpan(followButton, 2);
            followButton.Style = (Style)FindResource("FollowButton");
            followButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFollowButton"));
            followButton.SetBinding(Button.CommandProperty, new Binding("FollowCommand"));
            grid.Children.Add(followButton);

            var unfollowButton = new Button {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(unfollowButton, 2);
            Grid.SetRowSpan(unfollowButton, 2);
            unfollowButton.Style = (Style)FindResource("UnfollowButton");
            // This button's visibility is ShowFollowButton passed through the converter under key
            // bc, while the follow button uses the raw value.
            unfollowButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFollowButton", converter: (IValueConverter)FindResource("bc")));
            unfollowButton.SetBinding(Button.CommandProperty, new Binding("UnfollowCommand"));
            grid.Children.Add(unfollowButton);

            return grid;
        }

        private object FindResource(string key) {
            // A page-level resource wins over an application-wide one with the same key.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
