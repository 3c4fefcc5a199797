/*
 * Builds the visual for one row of a ranking list in code: a ViewCell wrapping a grid with a round
 * avatar and a club badge over it, the name and club stacked in the middle, and a total on the
 * right. Each shown value comes from a binding on the cell's binding context, so one template
 * serves every item.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace RalteLix.Views {

    /// <summary>
    /// RankingPage
    /// </summary>
    public partial class RankingPage : ContentPage {
        private sealed partial class ClubMeTemplate {
            /// <summary>
            /// Returns a new ViewCell, typed as object, on each call, so rows never share grid or
            /// control instances.
            /// </summary>
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    Padding = new Thickness(20, 15, 20, 15),
                    Margin = new Thickness(0),
                    RowSpacing = 0D,
                    BackgroundColor = Color.WhiteSmoke,
                    ColumnSpacing = 10D
                };
                // The two auto rows size to the name and club labels, and the columns are 30
                // fixed, star and 50 fixed. With 20 padding per side and two 10 spacings, a
                // 360-wide cell leaves 360 − 40 − 20 − 50 − 30 = 220 for the middle column.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var avatarImage = new SvgCachedImage {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30D,
                    HeightRequest = 30D,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                // Spanning both rows centres the 30×30 avatar against the two text lines.
                Grid.SetRowSpan(avatarImage, 2);
                avatarImage.SetBinding(CachedImage.SourceProperty, "AvatarSource");
                // If the avatar source fails to load, the bound fallback source is shown instead.
                avatarImage.SetBinding(CachedImage.ErrorPlaceholderProperty, "BestFallbackAvatarSource");
                avatarImage.Transformations.Add(new CircleTransformation());
                grid.Children.Add(avatarImage);

                // No column is set, so the badge also sits in column 0, added after the avatar and
                // drawn on top of it; its size and placement come only from the dynamic style.
                var clubBadgeImage = new SvgCachedImage();
                Grid.SetRowSpan(clubBadgeImage, 2);
                clubBadgeImage.SetBinding(CachedImage.SourceProperty, "ClubBadgeUri");
                clubBadgeImage.SetDynamicResource(VisualElement.StyleProperty, "ClubBadgeAdornerMicro");
                grid.Children.Add(clubBadgeImage);

                var fullNameLabel = new Label();
                Grid.SetRow(fullNameLabel, 0);
                Grid.SetColumn(fullNameLabel, 1);
                fullNameLabel.SetDynamicResource(VisualElement.StyleProperty, "NormalPrimaryText");
                // This is set after the style, so this local value overrides any font attributes
                // the style sets.
                fullNameLabel.FontAttributes = FontAttributes.Bold;
                fullNameLabel.Margin = new Thickness(0);
                fullNameLabel.VerticalOptions = LayoutOptions.Fill;
                fullNameLabel.HorizontalOptions = LayoutOptions.Fill;
                fullNameLabel.SetBinding(Label.TextProperty, "FullName");
                grid.Children.Add(fullNameLabel);

                var clubNameLabel = new Label();
                Grid.SetRow(clubNameLabel, 1);
                Grid.SetColumn(clubNameLabel, 1);
                clubNameLabel.SetDynamicResource(VisualElement.StyleProperty, "NormalSecondaryText");
                clubNameLabel.Margin = new Thickness(0);
                clubNameLabel.VerticalOptions = LayoutOptions.Fill;
                clubNameLabel.HorizontalOptions = LayoutOptions.Fill;
                clubNameLabel.SetBinding(Label.TextProperty, "ClubName");
                grid.Children.Add(clubNameLabel);

                // Only row 0 of column 2 is used, which keeps the total level with the name and
                // leaves the cell below it empty.
                var totalGroundsLabel = new Label();
                Grid.SetRow(totalGroundsLabel, 0);
                Grid.SetColumn(totalGroundsLabel, 2);
                totalGroundsLabel.SetDynamicResource(VisualElement.StyleProperty, "NormalPrimaryText");
                totalGroundsLabel.FontAttributes = FontAttributes.Bold;
                totalGroundsLabel.Margin = new Thickness(0);
                totalGroundsLabel.VerticalTextAlignment = TextAlignment.Start;
                totalGroundsLabel.VerticalOptions = LayoutOptions.Fill;
                totalGroundsLabel.HorizontalOptions = LayoutOptions.Fill;
                totalGroundsLabel.SetBinding(Label.TextProperty, "TotalGrounds");
                grid.Children.Add(totalGroundsLabel);

                return new ViewCell { View = grid };
            }
        }
    }
}
