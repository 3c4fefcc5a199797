/*
 * Builds one photo tile for AddMatchPage in code: a bound photo with a round delete button laid
 * over its top-right corner. The button's command is taken from the page through root, and the
 * tile's own item is its parameter.
 */
namespace RalteLix.Views;
using FFImageLoading.Svg.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

public partial class AddMatchPage : ContentPage
{
	private sealed partial class ShowPhotoTemplate
	{
		/// <summary>
		/// Must be set before LoadDataTemplate runs, since the command binding uses it as its
		/// source.
		/// </summary>
		internal AddMatchPage root;

		internal object LoadDataTemplate()
		{
			var photo = new SvgCachedImage
			{
				WidthRequest = 156,
				HeightRequest = 89,
				HorizontalOptions = LayoutOptions.Fill,
				Aspect = Aspect.AspectFill,
				DownsampleToViewSize = true
			};
			photo.SetBinding(SvgCachedImage.SourceProperty, new Binding("Photo"));

			var icon = new Label
			{
				Text = (string)FindResource("IconDelete"),
				TextColor = Color.White,
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = "FA-S"
			};

			var iconBorder = new SfBorder
			{
				WidthRequest = 30,
				HeightRequest = 30,
				CornerRadius = new Thickness(15),
				BorderThickness = new Thickness(0),
				BorderWidth = 0,
				BackgroundColor = new Color(0, 0, 0, 0.5215686559677124),
				Content = icon
			};

			var deleteButton = new SfButton
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(8),
				Padding = new Thickness(0),
				BackgroundColor = Color.Transparent,
				Content = iconBorder
			};
			// The tile's binding context is the photo item, so the delete command is reached
			// through the page's BindingContext instead.
			deleteButton.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.DeleteSelectedImageCommand", source: root));
			// "." passes the item itself, telling the command which photo to remove.
			deleteButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));

			var grid = new Grid
			{
				Padding = new Thickness(0),
				BackgroundColor = Color.WhiteSmoke
			};
			// Both children share the grid's single cell; the button, added second, draws above
			// the photo.
			grid.Children.Add(photo);
			grid.Children.Add(deleteButton);

			var tile = new ContentView
			{
				Padding = new Thickness(0, 0, 0, 15),
				Content = grid
			};
			// A relative basis of 0.48 gives each tile just under half the FlexLayout's width, so
			// two fit per row.
			FlexLayout.SetBasis(tile, new FlexBasis(0.48f, true));
			return tile;
		}

		private object FindResource(string key)
		{
			// A key found on the page wins over the application's entry of the same name.
			if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
