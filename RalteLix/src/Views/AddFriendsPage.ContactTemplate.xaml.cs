/*
 * Builds in code the visual tree for one contact row: a grid with a circular avatar, the contact's
 * full name and an invite button, each bound by property name to the row's binding context, whose
 * paths come from ContactViewModel. LoadDataTemplate creates and wires the controls. Each style
 * comes from FindStaticResource, which returns the first match from the elements passed in, then
 * parentValues, then the application's resources.
 */
namespace RalteLix.Views {
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using FFImageLoading.Svg.Forms;
    using FFImageLoading.Transformations;
    using RalteLix.ViewModels.Partials;
    using Xamarin.Forms;
    
    
    public partial class AddFriendsPage : global::Xamarin.Forms.ContentPage {
        private sealed partial class ContactTemplate {
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    Padding = new Thickness(20, 15, 20, 15),
                    Margin = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 10,
                };
                // Each row gets its own name scope, so names registered inside one row cannot
                // clash with those of another row built from the same template.
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(grid, new global::Xamarin.Forms.Internals.NameScope());
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The first column is fixed at 40 to fit the 40×40 avatar. The name column takes
                // the remaining width, and the button column sizes to its content.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                
                var avatarImage = new SvgCachedImage {
                    WidthRequest = 40,
                    HeightRequest = 40,
                };
                Grid.SetRowSpan(avatarImage, 2);
                // The image and grid are searched first, but neither is given resources here, so
                // in practice the style comes from parentValues or the application.
                avatarImage.Style = (Style)FindStaticResource("AvatarRegular", avatarImage, grid);
                avatarImage.SetBinding(CachedImage.SourceProperty, nameof(ContactViewModel.AvatarSource));
                // FFImageLoading shows the error placeholder when AvatarSource fails to load, so
                // the fallback avatar replaces a broken image.
                avatarImage.SetBinding(CachedImage.ErrorPlaceholderProperty, nameof(ContactViewModel.BestFallbackAvatarSource));
                avatarImage.Transformations.Add(new CircleTransformation());
                grid.Children.Add(avatarImage);
                
                var nameLabel = new Label {
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    Margin = new Thickness(0),
                    TextColor = Color.FromHex("#333333"),
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, nameof(ContactViewModel.FullName));
                grid.Children.Add(nameLabel);
                
                var inviteButton = new Button {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                };
                Grid.SetColumn(inviteButton, 2);
                Grid.SetRowSpan(inviteButton, 2);
                inviteButton.Style = (Style)FindStaticResource("InviteButton", inviteButton, grid);
                // No CommandParameter is set, so the command runs with a null parameter.
                inviteButton.SetBinding(Button.CommandProperty, nameof(ContactViewModel.InviteFriendCommand));
                grid.Children.Add(inviteButton);
                
                return grid;
            }
            
            /// <summary>
            /// Argument order sets precedence. For ("InviteButton", inviteButton, grid), the button
            /// is checked, then the grid, then parentValues, then Application.Current. Entries that
            /// are not VisualElements are skipped.
            /// </summary>
            private object FindStaticResource(string key, params object[] elements) {
                var lookup = new List<object>(elements);
                if (parentValues != null)
                    lookup.AddRange(parentValues);
                
                foreach (object element in lookup) {
                    ResourceDictionary resources = element is VisualElement visualElement ? visualElement.Resources : null;
                    if (resources != null && resources.TryGetValue(key, out object value))
                        return value;
                }
                
                // Application.Current can be null when no application is running. The lookup then
                // ends in the exception, so a missing key fails the whole row instead of returning
                // null.
                ResourceDictionary applicationResources = Application.Current?.Resources;
                if (applicationResources != null && applicationResources.TryGetValue(key, out object applicationValue))
                    return applicationValue;
                
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
