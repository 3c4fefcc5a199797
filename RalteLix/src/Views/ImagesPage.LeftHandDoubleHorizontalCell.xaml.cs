/*
 * Builds one page cell as a two-by-two Grid: one image fills the right column across both rows,
 * and two images are stacked in the left column. Each image takes its source from a property of
 * the grid's BindingContext, which must expose LeftTopHorizontal, LeftBottomHorizontal and
 * RightVertical items whose Uri feeds the image. Each image gets an OwnerTagView laid over it,
 * showing that item's creator.
 */
using System;
using RalteLix;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using RalteLix.Controls;
using RalteLix.Utilities;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace RalteLix.Views
{
    public partial class ImagesPage : ContentPage
    {
        /// <summary>
        /// Returns the grid as object. The grid has no BindingContext of its own; it inherits one
        /// from whatever hosts it.
        /// </summary>
        private object CreateLeftHandDoubleHorizontalCell()
        {
                    // Equal star columns split the width in half. The bottom padding of 10
                    // separates this cell from the next one below it.
                    var grid = new Grid
                    {
                        BackgroundColor = Color.White,
                        RowSpacing = 10,
                        ColumnSpacing = 10,
                        Padding = new Thickness(0, 0, 0, 10),
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition
                            {
                                // Both rows use the shared "RowHeight" resource, so the right
                                // image is two rows plus the 10 RowSpacing tall. The stored value
                                // must be a GridLength or this cast throws.
                                Height = (GridLength)Application.Current.Resources["RowHeight"]
                            },
                            new RowDefinition
                            {
                                Height = (GridLength)Application.Current.Resources["RowHeight"]
                            }
                        }
                    };

                    // AspectFill crops the picture to fill its cell. The WhiteSmoke background is
                    // what shows while the source loads or when it is empty.
                    var TopRightImage = new CachedImage
                    {
                        BackgroundColor = Color.WhiteSmoke,
                        HorizontalOptions = LayoutOptions.Fill,
                        Aspect = Aspect.AspectFill,
                    };
                    // The path is relative to the grid's context, so the source is the Uri of its
                    // RightVertical item.
                    TopRightImage.SetBinding(CachedImage.SourceProperty, "RightVertical.Uri");

                    var TopRightTagView = new OwnerTagView
                    {

                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    // Rebinding the tag's BindingContext to the RightVertical item makes the
                    // bindings below resolve against that item, not the grid's context.
                    TopRightTagView.SetBinding(BindingContextProperty, "RightVertical");
                    // The name, avatar, fallback avatar and click command all come from the item's
                    // CreatedBy object.
                    TopRightTagView.SetBinding(OwnerTagView.NameProperty, "CreatedBy.FullName");
                    // DisplayOwner is read from the item itself, so each tag can be hidden
                    // separately.
                    TopRightTagView.SetBinding(IsVisibleProperty, "DisplayOwner");
                    TopRightTagView.SetBinding(OwnerTagView.AvatarSourceProperty, "CreatedBy.AvatarSource");
                    TopRightTagView.SetBinding(OwnerTagView.AvatarErrorSourceProperty, "CreatedBy.BestFallbackAvatarSource");
                    TopRightTagView.SetBinding(OwnerTagView.ClickedCommandProperty, "CreatedBy.UserClickedCommand");

                    // The two left images repeat the same image-and-tag pattern, bound to
                    // LeftTopHorizontal and LeftBottomHorizontal instead.
                    var TopLeftImage = new CachedImage
                    {
                        BackgroundColor = Color.WhiteSmoke,
                        HorizontalOptions = LayoutOptions.Fill,
                        Aspect = Aspect.AspectFill,
                    };
                    TopLeftImage.SetBinding(CachedImage.SourceProperty, "LeftTopHorizontal.Uri");

                    var TopLeftTagView = new OwnerTagView
                    {

                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    TopLeftTagView.SetBinding(BindingContextProperty, "LeftTopHorizontal");
                    TopLeftTagView.SetBinding(OwnerTagView.NameProperty, "CreatedBy.FullName");
                    TopLeftTagView.SetBinding(IsVisibleProperty, "DisplayOwner");
                    TopLeftTagView.SetBinding(OwnerTagView.AvatarSourceProperty, "CreatedBy.AvatarSource");
                    TopLeftTagView.SetBinding(OwnerTagView.AvatarErrorSourceProperty, "CreatedBy.BestFallbackAvatarSource");
                    TopLeftTagView.SetBinding(OwnerTagView.ClickedCommandProperty, "CreatedBy.UserClickedCommand");

                    var BotLeftImage = new CachedImage
                    {
                        BackgroundColor = Color.WhiteSmoke,
                        HorizontalOptions = LayoutOptions.Fill,
                        Aspect = Aspect.AspectFill,
                    };
                    BotLeftImage.SetBinding(CachedImage.SourceProperty, "LeftBottomHorizontal.Uri");

                    var BotLeftTagView = new OwnerTagView
                    {

                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    BotLeftTagView.SetBinding(BindingContextProperty, "LeftBottomHorizontal");
                    BotLeftTagView.SetBinding(OwnerTagView.NameProperty, "CreatedBy.FullName");
                    BotLeftTagView.SetBinding(IsVisibleProperty, "DisplayOwner");
                    BotLeftTagView.SetBinding(OwnerTagView.AvatarSourceProperty, "CreatedBy.AvatarSource");
                    BotLeftTagView.SetBinding(OwnerTagView.AvatarErrorSourceProperty, "CreatedBy.BestFallbackAvatarSource");
                    BotLeftTagView.SetBinding(OwnerTagView.ClickedCommandProperty, "CreatedBy.UserClickedCommand");

                    // Column 1, row 0, spanning two rows, puts this image in the full-height right
                    // half.
                    grid.Children.Add(TopRightImage, 1, 0);
                    Grid.SetRowSpan(TopRightImage, 2);
                    // The tag is added after its image so it draws on top. It also spans two rows,
                    // so VerticalOptions.End pins it to the bottom of the tall image rather than
                    // the bottom of row 0.
                    grid.Children.Add(TopRightTagView, 1, 0);
                    Grid.SetRowSpan(TopRightTagView, 2);

                    // The left-column pairs each sit in a single row, so their tags align to the
                    // bottom of their own half-height image.
                    grid.Children.Add(TopLeftImage, 0, 0);
                    grid.Children.Add(TopLeftTagView, 0, 0);

                    grid.Children.Add(BotLeftImage, 0, 1);
                    grid.Children.Add(BotLeftTagView, 0, 1);

                    // The caller receives a grid whose content appears only once a context with
                    // the bound properties reaches it.
                    return grid;
        }


    }
}
