/*
 * Builds, in code, the visual tree for one progress list item. An outer grid holds a tap
 * recognizer bound to the item's ClickedCommand and wraps a bordered card. Inside the card, an
 * icon placeholder sits beside three stacked rows: the item name, a "current/max grounds"
 * subtitle, and a progress bar. The bar's two column widths come from the "asc" converter in
 * application resources, applied to the whole item. The returned grid is the root of the template.
 */
using Prism.Unity;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace RalteLix
{
    public partial class App : PrismApplication
    {
        #region dataTemplates

        private sealed partial class ProgressItemTemplate
        {
            internal object LoadDataTemplate()
            {
                //Create layout
                var pr = new Grid {RowSpacing = 0};
                pr.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.Self));
                pr.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                // Nothing is placed in this fixed 20-unit row, so it serves as empty space below
                // each card.
                pr.RowDefinitions.Add(new RowDefinition {Height = new GridLength(20)});
                var tapGesture = new TapGestureRecognizer();
                // The path is resolved against the item's BindingContext, so every item must
                // expose ClickedCommand for taps to do anything.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ClickedCommand");
                pr.GestureRecognizers.Add(tapGesture);

                // InputTransparent stops the card and its children from taking input, so taps fall
                // through to the outer grid's recognizer.
                var pi = new SfBorder
                {
                    CornerRadius = new Thickness(4),
                    InputTransparent = true,
                    BorderColor = Color.FromHex("#DBDBDB"),
                    Padding = new Thickness(10),
                    HasShadow = false
                };

                // The rows hold the title (0), the subtitle (2) and the progress bar (4), with
                // 2-unit gaps at rows 1 and 3.
                var pg = new Grid
                    {RowSpacing = 0, ColumnSpacing = 10};
                pg.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
                pg.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
                pg.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                pg.RowDefinitions.Add(new RowDefinition {Height = new GridLength(2)});
                pg.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                pg.RowDefinitions.Add(new RowDefinition {Height = new GridLength(2)});
                pg.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                //Create icon
                var icon = new BoxView
                {
                    WidthRequest = 42, HeightRequest = 42,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.WhiteSmoke
                };
                // Spanning all five rows keeps the 42-unit icon beside the full text stack.
                Grid.SetRowSpan(icon, 5);
                pg.Children.Add(icon);

                //Create title
                var label = new Label
                {
                    TranslationY = -4, Margin = new Thickness(0), LineBreakMode = LineBreakMode.TailTruncation, Padding = new Thickness(0),
                    Style = (Style) Application.Current.Resources["NormalPrimaryText"],
                    FontSize = 14
                };
                Grid.SetColumn(label, 1);
                label.SetBinding(Label.TextProperty, "Name");
                pg.Children.Add(label);

                var lblSubtitle = new Label
                {
                    Style = (Style) Application.Current.Resources["NormalPrimaryText"],
                    FontSize = 10,
                    Text = "1/18 grounds"
                };
                Grid.SetColumn(lblSubtitle, 1);
                Grid.SetRow(lblSubtitle, 2);
                // With CurrentValue 3 and MaxValue 18, the spans render as "3/18 grounds".
                var formattedString = new FormattedString();
                var currentSpan = new Span();
                currentSpan.SetBinding(Span.TextProperty, "CurrentValue");
                formattedString.Spans.Add(currentSpan);
                formattedString.Spans.Add(new Span{Text = "/"});
                var maxSpan = new Span();
                maxSpan.SetBinding(Span.TextProperty, "MaxValue");
                formattedString.Spans.Add(maxSpan);
                formattedString.Spans.Add(new Span {Text = " grounds"});
                lblSubtitle.FormattedText = formattedString;
                pg.Children.Add(lblSubtitle);

                var p = new Grid();
                Grid.SetColumn(p, 1);
                Grid.SetRow(p, 4);
                var progressColumn = new ColumnDefinition();
                // The converter gets the whole item, with "false" for this filled column and
                // "true" for the remaining column. The two results together decide how the row's
                // width is split.
                progressColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding(".",
                    converter: (IValueConverter) Application.Current.Resources["asc"], converterParameter: "false"));
                p.ColumnDefinitions.Add(progressColumn);
                var remainingColumn = new ColumnDefinition();
                remainingColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding(".",
                    converter: (IValueConverter) Application.Current.Resources["asc"], converterParameter: "true"));
                p.ColumnDefinitions.Add(remainingColumn);

                var pl = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.Fill, HeightRequest = 8,
                    BorderColor = Color.WhiteSmoke, CornerRadius = new Thickness(5), BackgroundColor = Color.WhiteSmoke
                };
                // The grey track spans both columns, so it always shows full length behind the
                // fill.
                Grid.SetColumnSpan(pl, 2);

                var pv = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.Fill, HeightRequest = 8,
                    BorderColor = Color.FromHex("#2994CC"), CornerRadius = new Thickness(5), BackgroundColor = Color.FromHex("#2994CC")
                };
                // The blue fill stays in column 0, so its length follows the converted width of
                // the first column.
                Grid.SetColumn(pv, 0);

                p.Children.Add(pl);
                // The fill is added after the track so it is drawn on top of it.
                p.Children.Add(pv);

                pg.Children.Add(p);

                pi.Content = pg;
                // The card is placed in the outer grid's first, auto-height row, above the spacer
                // row.
                pr.Children.Add(pi);

                return pr;
            }
        }

        #endregion
    }
}
