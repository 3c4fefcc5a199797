/*
 * Builds the visual row for one highlighted ranked person and returns it as a ViewCell whose
 * controls bind by name to properties of the item's binding context. The layout is a two-row,
 * four-column grid: the rank spans both rows at the left, an avatar with a club badge laid over it
 * comes next, then the full name above the club name, and the total grounds at the top right.
 * Every style is resolved by key through FindStyle, which searches parentValues before the
 * application's resources.
 */
using RalteLix.ViewModels;

using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;

using Syncfusion.XForms.TabView;

using Xamarin.Forms;

namespace RalteLix.Views
{
    public partial class RankingPage : ContentPage
    {
		private sealed partial class RankedPersonHighlightedTemplate {
			internal object LoadDataTemplate()
			{
				// Column widths run 30 for the rank, 30 for the avatar and badge, star for the
				// name column, which takes the remaining width, and 50 for the total; both rows
				// size to their content.
				var rowGrid = new Grid
				{
					BackgroundColor = Color.WhiteSmoke,
					Padding = new Thickness(20, 15, 20, 15),
					Margin = new Thickness(0),
					RowSpacing = 0.0,
					ColumnSpacing = 10.0
				};
				rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

				var avatarImage = new SvgCachedImage
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 30.0,
					HeightRequest = 30.0,
					Aspect = Aspect.AspectFit,
					DownsampleToViewSize = true
				};
				Grid.SetColumn(avatarImage, 1);
				// Spanning both rows keeps the avatar centred against the two stacked text lines
				// in column 2.
				Grid.SetRowSpan(avatarImage, 2);
				avatarImage.SetBinding(CachedImage.SourceProperty, "AvatarSource");
				// When the image from AvatarSource fails to load, the image bound from
				// BestFallbackAvatarSource is shown in its place.
				avatarImage.SetBinding(CachedImage.ErrorPlaceholderProperty, "BestFallbackAvatarSource");
				avatarImage.Transformations.Add(new CircleTransformation());
				rowGrid.Children.Add(avatarImage);

				// The badge shares the avatar's cell and is added after it, so it draws on top;
				// its size and placement come only from the ClubBadgeAdornerMicro style.
				var clubBadgeImage = new SvgCachedImage();
				Grid.SetColumn(clubBadgeImage, 1);
				Grid.SetRowSpan(clubBadgeImage, 2);
				clubBadgeImage.SetBinding(CachedImage.SourceProperty, "ClubBadgeUri");
				clubBadgeImage.Style = FindStyle("ClubBadgeAdornerMicro");
				rowGrid.Children.Add(clubBadgeImage);

				var rankingLabel = new Label();
				Grid.SetRowSpan(rankingLabel, 2);
				Grid.SetColumn(rankingLabel, 0);
				rankingLabel.Style = FindStyle("NormalPrimaryText");
				rankingLabel.Margin = new Thickness(0);
				rankingLabel.FontAttributes = FontAttributes.Bold;
				rankingLabel.VerticalOptions = LayoutOptions.Center;
				rankingLabel.HorizontalOptions = LayoutOptions.Start;
				rankingLabel.SetBinding(Label.TextProperty, "Ranking");
				rowGrid.Children.Add(rankingLabel);

				var fullNameLabel = new Label();
				Grid.SetRow(fullNameLabel, 0);
				Grid.SetColumn(fullNameLabel, 2);
				fullNameLabel.Style = FindStyle("NormalPrimaryText");
				fullNameLabel.Margin = new Thickness(0);
				fullNameLabel.VerticalOptions = LayoutOptions.Fill;
				fullNameLabel.HorizontalOptions = LayoutOptions.Start;
				fullNameLabel.FontAttributes = FontAttributes.Bold;
				fullNameLabel.SetBinding(Label.TextProperty, "FullName");
				rowGrid.Children.Add(fullNameLabel);

				var clubNameLabel = new Label();
				Grid.SetRow(clubNameLabel, 1);
				Grid.SetColumn(clubNameLabel, 2);
				clubNameLabel.Style = FindStyle("NormalSecondaryText");
				clubNameLabel.Margin = new Thickness(0);
				clubNameLabel.VerticalOptions = LayoutOptions.Fill;
				clubNameLabel.HorizontalOptions = LayoutOptions.Start;
				clubNameLabel.SetBinding(Label.TextProperty, "ClubName");
				rowGrid.Children.Add(clubNameLabel);

				var totalGroundsLabel = new Label();
				// Only row 0 of column 3 is used, so the total lines up with the full name and the
				// cell below it stays empty.
				Grid.SetRow(totalGroundsLabel, 0);
				Grid.SetColumn(totalGroundsLabel, 3);
				totalGroundsLabel.Style = FindStyle("NormalPrimaryText");
				totalGroundsLabel.Margin = new Thickness(0);
				totalGroundsLabel.VerticalTextAlignment = TextAlignment.Start;
				totalGroundsLabel.FontAttributes = FontAttributes.Bold;
				totalGroundsLabel.VerticalOptions = LayoutOptions.Fill;
				totalGroundsLabel.HorizontalOptions = LayoutOptions.Start;
				totalGroundsLabel.SetBinding(Label.TextProperty, "TotalGrounds");
				rowGrid.Children.Add(totalGroundsLabel);

				var cell = new ViewCell
				{
					View = rowGrid
				};
				return cell;
			}

			private Style FindStyle(string key)
			{
				// The first VisualElement in parentValues whose resources contain the key wins,
				// and application resources are then not checked. If that resource is not a Style,
				// the cast yields null.
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element
							&& element.Resources != null
							&& element.Resources.TryGetValue(key, out var resource))
						{
							return resource as Style;
						}
					}
				}

				if (Application.Current != null
					&& Application.Current.Resources != null
					&& Application.Current.Resources.TryGetValue(key, out var applicationResource))
				{
					return applicationResource as Style;
				}

				// The key was found nowhere, so the control's Style is assigned null.
				return null;
			}
		}
    }
}
