/*
 * Builds in code the list row for a club friend on the ranking page: a ViewCell around a grid with
 * a round avatar under a club badge, the name and club name stacked in the middle, and a grounds
 * total on the right. All shown data comes from bindings to the cell's binding context, so any
 * item exposing these property names can fill the row. Styles are fetched by key through
 * FindResource, which checks the elements in parentValues before the application's resources.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace RalteLix.Views;

public partial class RankingPage : ContentPage
{
    private sealed partial class ClubFriendTemplate
    {
        /// <summary>
        /// Each call builds a new, independent cell tree with fresh bindings.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var cell = new ViewCell();

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 15, 20, 15),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            // Two auto-height rows hold the name above the club name. The columns are a fixed 30
            // for the avatar, the rest for the text and a fixed 50 for the total.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var tapGesture = new TapGestureRecognizer();
            // The command is resolved from the row's binding context, so a tap anywhere on the
            // grid runs that item's UserClickedCommand.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UserClickedCommand"));
            grid.GestureRecognizers.Add(tapGesture);

            var avatarImage = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true
            };
            // No column is set, so the avatar stays in column 0 and spans both rows. It is centred
            // vertically against the two text lines.
            Grid.SetRowSpan(avatarImage, 2);
            avatarImage.SetBinding(CachedImage.SourceProperty, new Binding("AvatarSource"));
            // If AvatarSource fails to load, the image shows BestFallbackAvatarSource instead.
            avatarImage.SetBinding(CachedImage.ErrorPlaceholderProperty, new Binding("BestFallbackAvatarSource"));
            avatarImage.Transformations.Add(new CircleTransformation());
            grid.Children.Add(avatarImage);

            var clubBadgeImage = new SvgCachedImage();
            // The badge shares column 0 and both rows with the avatar. It is added after the
            // avatar, so it is drawn on top of it.
            Grid.SetRowSpan(clubBadgeImage, 2);
            clubBadgeImage.SetBinding(CachedImage.SourceProperty, new Binding("ClubBadgeUri"));
            // If no resource has this key, FindResource returns null, and casting null to Style
            // leaves the badge with no style.
            clubBadgeImage.Style = (Style)FindResource("ClubBadgeAdornerMicro");
            grid.Children.Add(clubBadgeImage);

            var fullNameLabel = new Label();
            Grid.SetRow(fullNameLabel, 0);
            Grid.SetColumn(fullNameLabel, 1);
            fullNameLabel.Style = (Style)FindResource("NormalPrimaryText");
            fullNameLabel.Margin = new Thickness(0);
            fullNameLabel.VerticalOptions = LayoutOptions.Fill;
            fullNameLabel.HorizontalOptions = LayoutOptions.Fill;
            fullNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
            grid.Children.Add(fullNameLabel);

            var clubNameLabel = new Label();
            Grid.SetRow(clubNameLabel, 1);
            Grid.SetColumn(clubNameLabel, 1);
            clubNameLabel.Style = (Style)FindResource("NormalSecondaryText");
            clubNameLabel.Margin = new Thickness(0);
            clubNameLabel.VerticalOptions = LayoutOptions.Fill;
            clubNameLabel.HorizontalOptions = LayoutOptions.Fill;
            clubNameLabel.SetBinding(Label.TextProperty, new Binding("ClubName"));
            grid.Children.Add(clubNameLabel);

            var totalGroundsLabel = new Label();
            Grid.SetRow(totalGroundsLabel, 0);
            Grid.SetColumn(totalGroundsLabel, 2);
            totalGroundsLabel.Style = (Style)FindResource("NormalPrimaryText");
            totalGroundsLabel.Margin = new Thickness(0);
            // Text is pinned to the top, so the total lines up with the name row.
            totalGroundsLabel.VerticalTextAlignment = TextAlignment.Start;
            totalGroundsLabel.VerticalOptions = LayoutOptions.Fill;
            totalGroundsLabel.HorizontalOptions = LayoutOptions.Fill;
            totalGroundsLabel.SetBinding(Label.TextProperty, new Binding("TotalGrounds"));
            grid.Children.Add(totalGroundsLabel);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Returns the first match in order: the first VisualElement in parentValues whose
        /// Resources has the key, then the application's resources, otherwise null.
        /// </summary>
        private object FindResource(string key)
        {
            if (parentValues != null)
            {
                foreach (var parent in parentValues)
                {
                    // Entries that are not a VisualElement, or that have no resource dictionary,
                    // are skipped.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;

            // A missing key gives null rather than an exception, so each caller's style cast must
            // handle null.
            return null;
        }
    }
}
