/*
 * Builds the item template for a list of image pairs, where each cell is a white two-column grid
 * and each column shows one image with an owner tag laid over its bottom-left corner.
 * CreateImagePairTemplate puts the cell together from CreateImage and CreateOwnerTag, and sizes
 * both rows through GetRowHeight. Bindings resolve against the list item, which must expose
 * LeftVertical and RightVertical objects.
 */
using System;
using FFImageLoading.Forms;
using RalteLix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class ImagesPage : ContentPage
    {
        private DataTemplate CreateImagePairTemplate()
        {
            // The factory runs once for each cell created, so every cell gets its own grid and
            // controls, and RowHeight is looked up again each time.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    BackgroundColor = Color.White,
                    RowSpacing = 10d,
                    ColumnSpacing = 10d,
                    Padding = new Thickness(0d, 0d, 0d, 10d)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Both rows use RowHeight and every child spans both rows, so a cell is twice
                // RowHeight plus 10 spacing plus 10 bottom padding; a RowHeight of 100 gives 220.
                grid.RowDefinitions.Add(new RowDefinition { Height = GetRowHeight() });
                grid.RowDefinitions.Add(new RowDefinition { Height = GetRowHeight() });

                var leftImage = CreateImage("LeftVertical.Uri", 0);
                grid.Children.Add(leftImage);

                // The tag is added after the image in the same column, so it is drawn on top of
                // it.
                var leftOwner = CreateOwnerTag("LeftVertical", 0);
                grid.Children.Add(leftOwner);

                var rightImage = CreateImage("RightVertical.Uri", 1);
                grid.Children.Add(rightImage);

                var rightOwner = CreateOwnerTag("RightVertical", 1);
                grid.Children.Add(rightOwner);

                return grid;
            });
        }

        private GridLength GetRowHeight()
        {
            // A page resource takes priority over the application one, and either value must be a
            // GridLength for the cast to succeed.
            if (Resources != null && Resources.TryGetValue("RowHeight", out var value))
            {
                return (GridLength)value;
            }

            return (GridLength)Application.Current.Resources["RowHeight"];
        }

        private static CachedImage CreateImage(string sourcePath, int column)
        {
            var image = new CachedImage
            {
                BackgroundColor = Color.WhiteSmoke,
                HorizontalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill
            };
            image.SetBinding(CachedImage.SourceProperty, new Binding(sourcePath));
            Grid.SetColumn(image, column);
            // Spanning both rows lets the image fill the full height of its column.
            Grid.SetRowSpan(image, 2);
            return image;
        }

        private static OwnerTagView CreateOwnerTag(string contextPath, int column)
        {
            var owner = new OwnerTagView
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start
            };
            // The tag's BindingContext becomes the side object, so the paths below resolve from
            // it; for column 0, "CreatedBy.FullName" reads LeftVertical.CreatedBy.FullName.
            owner.SetBinding(BindableObject.BindingContextProperty, new Binding(contextPath));
            Grid.SetColumn(owner, column);
            Grid.SetRowSpan(owner, 2);
            owner.SetBinding(OwnerTagView.NameProperty, new Binding("CreatedBy.FullName"));
            owner.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayOwner"));
            owner.SetBinding(OwnerTagView.AvatarSourceProperty, new Binding("CreatedBy.AvatarSource"));
            owner.SetBinding(OwnerTagView.AvatarErrorSourceProperty, new Binding("CreatedBy.BestFallbackAvatarSource"));
            owner.SetBinding(OwnerTagView.ClickedCommandProperty, new Binding("CreatedBy.UserClickedCommand"));
            return owner;
        }
    }
}
