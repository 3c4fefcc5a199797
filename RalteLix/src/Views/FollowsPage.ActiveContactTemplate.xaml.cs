/*
 * Builds one contact row of a list in code: a white grid whose avatar and club badge share the
 * left column, whose name and club labels stack in the middle, and whose follow and unfollow
 * buttons share the right column. Every binding path resolves against the row's binding context,
 * so each item supplies its own images, text, visibility flags and commands. Styles come from
 * FindStaticResource, which checks the control, then the row grid, then any parentValues, then the
 * application, and throws if none has the key.
 */
namespace RalteLix.Views {
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using FFImageLoading.Svg.Forms;
    using FFImageLoading.Transformations;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    
    
    public partial class FollowsPage : ContentPage {
        
        private sealed partial class ActiveContactTemplate {
            
            /// <summary>
            /// Each call builds a fresh control tree, so no two rows share controls; the grid is
            /// returned as object.
            /// </summary>
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(20, 15, 20, 15),
                    Margin = new Thickness(0),
                    RowSpacing = 0.0,
                    ColumnSpacing = 10.0
                };
                // Gives each row's grid its own name scope, separate from the page's.
                NameScope.SetNameScope(grid, new NameScope());
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The 40-unit first column matches the avatar's 40x40 request; the star column
                // takes whatever width is left after the auto column has sized itself to the
                // buttons.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                
                var tapGesture = new TapGestureRecognizer();
                // The tap recognizer sits on the whole grid, so a tap anywhere in the row runs the
                // item's UserClickedCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UserClickedCommand"));
                grid.GestureRecognizers.Add(tapGesture);
                
                var avatarImage = new SvgCachedImage {
                    WidthRequest = 40.0,
                    HeightRequest = 40.0
                };
                // With no column set, the avatar stays in column 0 and spans both text rows.
                Grid.SetRowSpan(avatarImage, 2);
                // If the key is found nowhere, FindStaticResource throws KeyNotFoundException and
                // the row is not built.
                avatarImage.Style = (Style)FindStaticResource(avatarImage, grid, "AvatarRegular");
                avatarImage.SetBinding(CachedImage.SourceProperty, new Binding("AvatarSource"));
                // When AvatarSource fails to load, the image shows BestFallbackAvatarSource
                // instead.
                avatarImage.SetBinding(CachedImage.ErrorPlaceholderProperty, new Binding("BestFallbackAvatarSource"));
                avatarImage.Transformations.Add(new CircleTransformation());
                grid.Children.Add(avatarImage);
                
                // The badge goes into the same cell as the avatar and is added after it, so it is
                // drawn on top; its placement comes from its style.
                var badgeImage = new SvgCachedImage();
                Grid.SetRowSpan(badgeImage, 2);
                badgeImage.SetBinding(CachedImage.SourceProperty, new Binding("ClubBadgeUri"));
                badgeImage.Style = (Style)FindStaticResource(badgeImage, grid, "ClubBadgeAdornerSmall");
                grid.Children.Add(badgeImage);
                
                var nameLabel = new Label {
                    FontSize = 14.0,
                    Margin = new Thickness(0),
                    TextColor = new Color(0.2, 0.2, 0.2, 1),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                // The name takes row 0 and the club name row 1 of the star column.
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
                grid.Children.Add(nameLabel);
                
                var clubLabel = new Label {
                    FontSize = 14.0,
                    Margin = new Thickness(0),
                    TextColor = new Color(0.2, 0.2, 0.2, 1),
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                Grid.SetRow(clubLabel, 1);
                Grid.SetColumn(clubLabel, 1);
                clubLabel.SetBinding(Label.TextProperty, new Binding("ClubName"));
                grid.Children.Add(clubLabel);
                
                var followButton = new Button {
                    VerticalOptions = LayoutOptions.Center
                };
                // Both buttons sit in the same cell of column 2 across both rows; the two bound
                // Show flags decide which one is visible.
                Grid.SetColumn(followButton, 2);
                Grid.SetRowSpan(followButton, 2);
                followButton.Style = (Style)FindStaticResource(followButton, grid, "FollowButton");
                followButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFollowButton"));
                followButton.SetBinding(Button.CommandProperty, new Binding("FollowCommand"));
                grid.Children.Add(followButton);
                
                var unfollowButton = new Button {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(unfollowButton, 2);
                Grid.SetRowSpan(unfollowButton, 2);
                unfollowButton.Style = (Style)FindStaticResource(unfollowButton, grid, "UnfollowButton");
                unfollowButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUnFollowButton"));
                unfollowButton.SetBinding(Button.CommandProperty, new Binding("UnfollowCommand"));
                grid.Children.Add(unfollowButton);
                
                return grid;
            }
            
            /// <summary>
            /// Returns the first match in search order; for example, a key defined both in the
            /// grid's resources and in the application's resolves to the grid's value.
            /// </summary>
            private object FindStaticResource(object element, object container, string key) {
                var lookup = new List<object> { element, container };
                // When parentValues is null, the search covers only the element, the container and
                // the application.
                if (parentValues != null) {
                    lookup.AddRange(parentValues);
                }
                lookup.Add(Application.Current);
                foreach (var candidate in lookup) {
                    // Any candidate that is neither a VisualElement nor an Application, including
                    // a null Application.Current, yields no dictionary and is skipped.
                    var resources = candidate is VisualElement visual ? visual.Resources : (candidate as Application)?.Resources;
                    if (resources != null && resources.TryGetValue(key, out var value)) {
                        return value;
                    }
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
