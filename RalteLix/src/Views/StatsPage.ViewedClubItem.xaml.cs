/*
 * Builds, in code, the grid that shows one viewed club: a bold rank number, the club's badge, its
 * name and a "Seen" line with a count. Every shown value comes from a binding against the cell's
 * binding context, which must expose Rank, Count and an Item with Name and BadgeUri. The text
 * after the count comes from a converter fetched through FindResource, which looks in the page's
 * resources before the application's.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using RalteLix.Utilities;
using Xamarin.Forms;

namespace RalteLix.Views
{
    public partial class StatsPage : ContentPage, IHasSnapshotArea
    {
        private Grid CreateViewedClubItem()
        {
            // Three columns: a fixed 30-unit rank column, an auto-sized badge column, and a star
            // column that takes the remaining width for the name and seen rows.
            var grid = new Grid
            {
                ColumnSpacing = 10d,
                RowSpacing = 0d,
                Margin = new Thickness(0d),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30d) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition(),
                },
            };

            var rankSpan = new Span();
            rankSpan.SetBinding(Span.TextProperty, "Rank");

            // The bound rank and the literal period are separate spans, so a Rank of 3 shows as
            // "3." without a string format.
            var rankLabel = new Label
            {
                FontSize = 30d,
                FontAttributes = FontAttributes.Bold,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        rankSpan,
                        new Span { Text = "." },
                    },
                },
            };
            Grid.SetColumn(rankLabel, 0);
            // The rank and the badge span both rows, so the name and seen lines stack beside them.
            Grid.SetRowSpan(rankLabel, 2);
            grid.Children.Add(rankLabel);

            // Downsampling to the 40 by 40 request keeps the decoded image no larger than its
            // displayed size.
            var badge = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40d,
                HeightRequest = 40d,
                DownsampleToViewSize = true,
            };
            Grid.SetRowSpan(badge, 2);
            Grid.SetColumn(badge, 1);
            badge.SetBinding(CachedImage.SourceProperty, "Item.BadgeUri");
            grid.Children.Add(badge);

            var nameLabel = new Label
            {
                FontSize = 16d,
                TextColor = new Color(0.41960784792900085d, 0.41960784792900085d, 0.41960784792900085d, 1d),
            };
            Grid.SetColumn(nameLabel, 2);
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Item.Name");
            grid.Children.Add(nameLabel);

            var countSpan = new Span();
            countSpan.SetBinding(Span.TextProperty, "Count");

            var countSuffixSpan = new Span();
            // Count is bound twice: once as the raw number and once through the countConverter
            // resource for the trailing text. If that resource is not an IValueConverter, the cast
            // yields null and the binding has no converter.
            countSuffixSpan.SetBinding(Span.TextProperty, new Binding("Count", converter: FindResource("countConverter") as IValueConverter));

            var seenLabel = new Label
            {
                FontSize = 12d,
                TextColor = new Color(0.41960784792900085d, 0.41960784792900085d, 0.41960784792900085d, 1d),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Seen " },
                        countSpan,
                        countSuffixSpan,
                    },
                },
            };
            Grid.SetColumn(seenLabel, 2);
            Grid.SetRow(seenLabel, 1);
            grid.Children.Add(seenLabel);

            return grid;
        }

        private object FindResource(string key)
        {
            // A key found on the page shadows an application resource with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
