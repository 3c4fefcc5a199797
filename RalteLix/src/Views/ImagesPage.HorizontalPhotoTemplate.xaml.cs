/*
 * Builds in code the cell for a horizontal photo item: a two-by-two grid whose image fills all
 * four cells, with an owner tag laid over its bottom-left corner. Bindings read from the item's
 * "Horizontal" property. Row heights come from a "RowHeight" resource, looked up on the page first
 * and then on the application.
 */
namespace RalteLix.Views
{
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using RalteLix.Controls;
    using Xamarin.Forms;

    public partial class ImagesPage : ContentPage
    {
        private DataTemplate CreateHorizontalPhotoTemplate()
        {
            // The factory runs for each new cell, so every item gets its own grid and controls.
            return new DataTemplate(LoadDataTemplate);
        }

        private object LoadDataTemplate()
        {
            var rootGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 10d,
                ColumnSpacing = 10d,
                Padding = new Thickness(0d, 0d, 0d, 10d),
            };

            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // If RowHeight is an absolute 150, the grid is 150 + 10 spacing + 150 + 10 bottom
            // padding = 320 tall.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = FindRowHeight() });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = FindRowHeight() });

            var image = new CachedImage
            {
                BackgroundColor = Color.WhiteSmoke,
                HorizontalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill,
            };
            image.SetBinding(CachedImage.SourceProperty, "Horizontal.Uri");
            Grid.SetColumnSpan(image, 2);
            Grid.SetRowSpan(image, 2);

            var imageTap = new TapGestureRecognizer();
            imageTap.SetBinding(TapGestureRecognizer.CommandProperty, "Horizontal.ImageClickedCommand");
            image.GestureRecognizers.Add(imageTap);
            rootGrid.Children.Add(image);

            var ownerTag = new OwnerTagView
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
            };
            // Later paths on the tag resolve against the Horizontal item, while the image uses
            // full paths.
            ownerTag.SetBinding(BindableObject.BindingContextProperty, "Horizontal");
            // Spanning both rows with End alignment pins the tag to the bottom; it is added after
            // the image, so it draws on top.
            Grid.SetRowSpan(ownerTag, 2);
            ownerTag.SetBinding(OwnerTagView.NameProperty, "CreatedBy.FullName");
            ownerTag.SetBinding(VisualElement.IsVisibleProperty, "DisplayOwner");
            ownerTag.SetBinding(OwnerTagView.AvatarSourceProperty, "CreatedBy.AvatarSource");
            ownerTag.SetBinding(OwnerTagView.AvatarErrorSourceProperty, "CreatedBy.BestFallbackAvatarSource");
            ownerTag.SetBinding(OwnerTagView.ClickedCommandProperty, "CreatedBy.UserClickedCommand");
            rootGrid.Children.Add(ownerTag);

            return rootGrid;
        }

        private GridLength FindRowHeight()
        {
            object value = null;
            // "== true" turns a null from a missing resource dictionary into false, so the
            // application lookup still runs.
            if (Resources?.TryGetValue("RowHeight", out value) == true
                || Application.Current?.Resources?.TryGetValue("RowHeight", out value) == true)
            {
                // Throws InvalidCastException if the resource is not a GridLength.
                return (GridLength)value;
            }

            throw new KeyNotFoundException("RowHeight");
        }
    }
}
