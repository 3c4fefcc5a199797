/*
 * Builds three static data templates for photo tiles placed in a flex layout: an empty gray tile,
 * a photo tile, and a "View all" tile that dims a photo and shows a count. All share one fixed
 * height and relative basis, and bind to a PhotoPlaceholderViewModel's Photo and MoreImagesCount.
 */
using FFImageLoading.Svg.Forms;
using RalteLix.ViewModels.Partials;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
	public partial class StatsPage : ContentPage, Utilities.IHasSnapshotArea
	{
		/// <summary>
		/// Relative basis of 31% of the line; three tiles take 93%, while a fourth would need 124%.
		/// </summary>
		private static readonly FlexBasis PhotoTileBasis = new FlexBasis(0.31f, true);

		/// <summary>
		/// One height for all three tile kinds, so they line up in a row.
		/// </summary>
		private const double PhotoTileHeight = 90d;

		private static DataTemplate CreateEmptyPhotoTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Padding = new Thickness(0d),
					BackgroundColor = new Color(0.9411764740943909, 0.9411764740943909, 0.9411764740943909, 1d),
					HeightRequest = PhotoTileHeight
				};
				// The basis goes on the template's root element, since that is the child the flex
				// layout sizes.
				FlexLayout.SetBasis(grid, PhotoTileBasis);
				return grid;
			});
		}

		private static DataTemplate CreateMorePhotosTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					HeightRequest = PhotoTileHeight
				};
				FlexLayout.SetBasis(grid, PhotoTileBasis);

				var image = new SvgCachedImage
				{
					InputTransparent = true,
					BackgroundColor = Color.WhiteSmoke,
					HorizontalOptions = LayoutOptions.Fill,
					Aspect = Aspect.AspectFill,
					DownsampleToViewSize = true
				};
				image.SetBinding(SvgCachedImage.SourceProperty, nameof(PhotoPlaceholderViewModel.Photo));
				grid.Children.Add(image);

				var overlay = new BoxView
				{
					HorizontalOptions = LayoutOptions.Fill,
					InputTransparent = true,
					VerticalOptions = LayoutOptions.Fill,
					Opacity = 0.5,
					BackgroundColor = Color.Black
				};
				// Grid children added later draw on top, so the half-opaque black layer dims the
				// photo under the label.
				grid.Children.Add(overlay);

				var countSpan = new Span();
				countSpan.SetBinding(Span.TextProperty, nameof(PhotoPlaceholderViewModel.MoreImagesCount));

				var formattedText = new FormattedString();
				// The fixed text is followed by the bound count, so a MoreImagesCount of 12 reads
				// "View all 12".
				formattedText.Spans.Add(new Span { Text = "View all " });
				formattedText.Spans.Add(countSpan);

				var label = new Label
				{
					FontAttributes = FontAttributes.Bold,
					InputTransparent = true,
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					FormattedText = formattedText
				};
				grid.Children.Add(label);

				return grid;
			});
		}

		private static DataTemplate CreatePhotoTemplate()
		{
			return new DataTemplate(() =>
			{
				var image = new SvgCachedImage
				{
					HorizontalOptions = LayoutOptions.Fill,
					Aspect = Aspect.AspectFill,
					DownsampleToViewSize = true
				};
				image.SetBinding(SvgCachedImage.SourceProperty, nameof(PhotoPlaceholderViewModel.Photo));

				var container = new ContentView
				{
					HeightRequest = PhotoTileHeight,
					Content = image
				};
				FlexLayout.SetBasis(container, PhotoTileBasis);
				return container;
			});
		}
	}
}
