/*
 * Builds an image gallery page in code. Five row templates are stored as page resources and handed
 * to an ImageGalleryTemplateSelector, which picks one for each item of the bound PhotoSets list. A
 * toolbar sits above the list, and its back button and title bind to the view model. OnAppearing
 * passes the appearing event on to the view model.
 */
using Xamarin.Forms;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace RalteLix.Views
{
    public partial class ImagesPage : ContentPage
    {
        protected override void OnAppearing()
        {
            // Only forwards the call when the binding context is an ImagesViewModel, so any other
            // or null context is ignored.
            if (BindingContext is ImagesViewModel vm)
                vm.OnAppearing();

            base.OnAppearing();
        }

        private void InitializeComponent()
        {
            On<iOS>().SetUseSafeArea(true);

            Resources.Add("RowHeight", new GridLength(100));

            var fullWidthHorizontal = CreateHorizontalPhotoTemplate();
            Resources.Add("FullWidthHorizontal", fullWidthHorizontal);

            var doubleVertical = CreateImagePairTemplate();
            Resources.Add("DoubleVertical", doubleVertical);

            var singleVertical = new DataTemplate(CreateSingleVerticalCell);
            Resources.Add("SingleVertical", singleVertical);

            var leftHandSingleVertical = new DataTemplate(CreateLeftHandSingleVerticalCell);
            Resources.Add("LeftHandSingleVertical", leftHandSingleVertical);

            var leftHandDoubleHorizontal = new DataTemplate(CreateLeftHandDoubleHorizontalCell);
            Resources.Add("LeftHandDoubleHorizontal", leftHandDoubleHorizontal);

            var templateSelector = new ImageGalleryTemplateSelector
            {
                FullWidthHorizontal = fullWidthHorizontal,
                LeftHandDoubleHorizontal = leftHandDoubleHorizontal,
                LeftHandSingleVertical = leftHandSingleVertical,
                DoubleVertical = doubleVertical,
                SingleVertical = singleVertical
            };
            Resources.Add("ImageLayoutTemplateSelector", templateSelector);

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var toolbar = new Grid { Style = (Style)FindResource("Toolbar") };
            Grid.SetRow(toolbar, 0);

            var backButton = new SfButton { Style = (Style)FindResource("BackButton") };
            backButton.SetBinding(SfButton.CommandProperty, "BackClickedCommand");
            toolbar.Children.Add(backButton);

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            toolbar.Children.Add(titleLabel);

            rootGrid.Children.Add(toolbar);

            var contentGrid = new Grid { BackgroundColor = Color.White };
            Grid.SetRow(contentGrid, 1);

            var photoSets = new CollectionView
            {
                ItemTemplate = templateSelector,
                Header = new Grid
                {
                    HeightRequest = 10,
                    BackgroundColor = Color.White
                }
            };
            photoSets.SetBinding(ItemsView.ItemsSourceProperty, "PhotoSets");
            contentGrid.Children.Add(photoSets);

            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application resources,
        /// where "Toolbar" and "BackButton" must exist or the indexer throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
