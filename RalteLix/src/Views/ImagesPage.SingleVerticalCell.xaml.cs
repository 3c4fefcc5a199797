/*
 * Builds one list cell as a white two-column grid whose left column holds a single image spanning
 * both rows, while the right column is covered by a blank white box. An owner tag sits over the
 * image's bottom-left corner. The image binds to the cell's LeftVertical item. The tag is rebound
 * to that same item, so its owner name, avatar, click command and visibility all come from
 * LeftVertical.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System;


using Xamarin.Essentials;

namespace RalteLix.Views
{
    public partial class ImagesPage : ContentPage
    {
        /// <summary>
        /// Each call builds a new, unshared tree of views and returns the root grid typed as
        /// object.
        /// </summary>
        object CreateSingleVerticalCell()
        {
            var grid = new global::Xamarin.Forms.Grid {RowSpacing=10, ColumnSpacing=10, Padding=new global::Xamarin.Forms.Thickness(left: 0, top: 0, right: 0, bottom: 10), BackgroundColor=global::Xamarin.Forms.Color.White};
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // FindRowHeight is called once per row, so the cell is two of its heights tall plus
            // the 10 units of RowSpacing and the 10-unit bottom padding.
            grid.RowDefinitions.Add(new RowDefinition { Height = FindRowHeight() });
            grid.RowDefinitions.Add(new RowDefinition { Height = FindRowHeight() });
            var LeftVerticalImage = new global::FFImageLoading.Forms.CachedImage {};
            LeftVerticalImage.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.WhiteSmoke);
            LeftVerticalImage.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
            LeftVerticalImage.SetValue(global::FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFill);
            LeftVerticalImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::Xamarin.Forms.Binding("LeftVertical.Uri"));
            LeftVerticalImage.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            // Spanning both rows makes the image fill the full cell height in column 0.
            LeftVerticalImage.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 2);
            grid.Children.Add(LeftVerticalImage);
            // This box takes column 1 across both rows, so the right half of the cell stays blank
            // white.
            var RightVertical = new global::Xamarin.Forms.BoxView {};
            RightVertical.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            RightVertical.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            RightVertical.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 2);
            grid.Children.Add(RightVertical);
            var BelongingTag = new global::RalteLix.Controls.OwnerTagView {};
            // Binding the tag's BindingContext to LeftVertical makes its later paths, such as
            // CreatedBy.FullName and DisplayOwner, resolve against that item instead of the cell's
            // context.
            BelongingTag.SetBinding(global::Xamarin.Forms.BindableObject.BindingContextProperty, new global::Xamarin.Forms.Binding("LeftVertical"));
            BelongingTag.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            BelongingTag.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 2);
            // End and Start pin the tag to the image's bottom-left. It shares that cell with the
            // image and is added after it, so it draws on top.
            BelongingTag.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
            BelongingTag.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
            BelongingTag.SetBinding(global::RalteLix.Controls.OwnerTagView.NameProperty, new global::Xamarin.Forms.Binding("CreatedBy.FullName"));
            BelongingTag.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("DisplayOwner"));
            BelongingTag.SetBinding(global::RalteLix.Controls.OwnerTagView.AvatarSourceProperty, new global::Xamarin.Forms.Binding("CreatedBy.AvatarSource"));
            BelongingTag.SetBinding(global::RalteLix.Controls.OwnerTagView.AvatarErrorSourceProperty, new global::Xamarin.Forms.Binding("CreatedBy.BestFallbackAvatarSource"));
            BelongingTag.SetBinding(global::RalteLix.Controls.OwnerTagView.ClickedCommandProperty, new global::Xamarin.Forms.Binding("CreatedBy.UserClickedCommand"));
            grid.Children.Add(BelongingTag);
            return grid;
        }
    }
}
