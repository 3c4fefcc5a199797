/*
 * Builds, in code, one cell of the images page: a two-column grid with one image on the left
 * spanning both rows and two images stacked on the right. Each image has an owner tag over its
 * bottom-left corner. Everything binds by path to the cell's binding context, which must expose
 * LeftVertical, RightTopHorizontal and RightBottomHorizontal objects.
 */
using FFImageLoading.Forms;
using RalteLix.Controls;
using RalteLix.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
	public partial class ImagesPage : ContentPage
	{
		private object CreateLeftHandSingleVerticalCell()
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
			// Both rows take their height from FindRowHeight, so the left tile is two rows tall
			// plus the 10-unit row spacing.
			grid.RowDefinitions.Add(new RowDefinition { Height = FindRowHeight() });
			grid.RowDefinitions.Add(new RowDefinition { Height = FindRowHeight() });

			var leftImage = CreateTileImage("LeftVertical.Uri");
			Grid.SetColumn(leftImage, 0);
			Grid.SetRowSpan(leftImage, 2);
			grid.Children.Add(leftImage);

			var leftOwner = CreateOwnerTag("LeftVertical");
			Grid.SetColumn(leftOwner, 0);
			// The tag gets the same two-row span as its image, so its End alignment puts it at the
			// bottom of the full left tile.
			Grid.SetRowSpan(leftOwner, 2);
			grid.Children.Add(leftOwner);

			var rightTopImage = CreateTileImage("RightTopHorizontal.Uri");
			Grid.SetColumn(rightTopImage, 1);
			Grid.SetRow(rightTopImage, 0);
			grid.Children.Add(rightTopImage);

			var rightTopOwner = CreateOwnerTag("RightTopHorizontal");
			// No row is set here, so the tag stays in the default row 0 with the top-right image.
			Grid.SetColumn(rightTopOwner, 1);
			grid.Children.Add(rightTopOwner);

			var rightBottomImage = CreateTileImage("RightBottomHorizontal.Uri");
			Grid.SetColumn(rightBottomImage, 1);
			Grid.SetRow(rightBottomImage, 1);
			grid.Children.Add(rightBottomImage);

			var rightBottomOwner = CreateOwnerTag("RightBottomHorizontal");
			Grid.SetColumn(rightBottomOwner, 1);
			Grid.SetRow(rightBottomOwner, 1);
			grid.Children.Add(rightBottomOwner);

			return grid;
		}

		private static CachedImage CreateTileImage(string sourcePath)
		{
			// AspectFill scales the image to cover the whole tile and crops any overflow. The
			// WhiteSmoke background shows wherever no image is drawn.
			var image = new CachedImage
			{
				BackgroundColor = Color.WhiteSmoke,
				HorizontalOptions = LayoutOptions.Fill,
				Aspect = Aspect.AspectFill
			};
			image.SetBinding(CachedImage.SourceProperty, sourcePath);
			return image;
		}

		private static OwnerTagView CreateOwnerTag(string contextPath)
		{
			var ownerTag = new OwnerTagView
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Start
			};
			// The tag's binding context is narrowed to one tile object, so the paths below resolve
			// inside it: "LeftVertical" plus "CreatedBy.FullName" reads
			// LeftVertical.CreatedBy.FullName.
			ownerTag.SetBinding(BindingContextProperty, contextPath);
			ownerTag.SetBinding(OwnerTagView.NameProperty, "CreatedBy.FullName");
			ownerTag.SetBinding(IsVisibleProperty, "DisplayOwner");
			ownerTag.SetBinding(OwnerTagView.AvatarSourceProperty, "CreatedBy.AvatarSource");
			ownerTag.SetBinding(OwnerTagView.AvatarErrorSourceProperty, "CreatedBy.BestFallbackAvatarSource");
			ownerTag.SetBinding(OwnerTagView.ClickedCommandProperty, "CreatedBy.UserClickedCommand");
			return ownerTag;
		}
	}
}
