/*
 * Builds a fresh list row each time LoadDataTemplate runs: a ViewCell whose view is a padded white
 * Grid with one placeholder label per column.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalteLix.Views
{
	public partial class RankingPage : ContentPage {
        private sealed class RankingRowTemplate {
            internal object[] parentValues;
            internal RankingPage root;
            public RankingRowTemplate() {
            }
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    BackgroundColor = Color.White,
                    Padding = new Thickness (20, 15, 20, 15),
                    Margin = new Thickness (0),
                    RowSpacing = 0,
                    ColumnSpacing = 10
                };
                // Widths are two fixed 30-unit columns, a star column taking the remaining width,
                // and a fixed 50-unit column. For example, a 400-wide row minus 40 padding and
                // three 10-unit gaps leaves 220 for the star column.
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });

                AddColumnLabel (grid, 0, LayoutOptions.Start);
                // Only the second column's label is centered; the others align to the start.
                AddColumnLabel (grid, 1, LayoutOptions.Center);
                AddColumnLabel (grid, 2, LayoutOptions.Start);
                AddColumnLabel (grid, 3, LayoutOptions.Start);

                var cell = new ViewCell ();
                // The new name scope keeps name lookups inside this row apart from other rows.
                NameScope.SetNameScope (cell, new NameScope ());
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Since no row is set, each label lands in row 0 of the given column.
            /// </summary>
            private static void AddColumnLabel (Grid grid, int column, LayoutOptions horizontalOptions) {
                var label = new Label {
                    Text = "...",
                    HorizontalOptions = horizontalOptions
                };
                Grid.SetColumn (label, column);
                grid.Children.Add (label);
            }
        }
    }
}
