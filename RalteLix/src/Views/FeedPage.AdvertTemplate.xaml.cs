/*
 * Builds the feed's advert cell: a full-width, tappable banner image whose picture and tap command
 * come from bindings on the item's view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;
using System.Runtime.CompilerServices;
using RalteLix.ViewModels.Partials;
using RalteLix.Utilities;

namespace RalteLix.Views
{
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        /// <summary>
        /// Each read builds a new view tree, so every caller gets its own instances.
        /// </summary>
        private View LoadDataTemplate
        {
            get
            {
                var advertImage = new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFill
                };
                // The path is a name string, so it only resolves when the inherited binding
                // context exposes AdvertImage.
                advertImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(FeedItemViewModel.AdvertImage));

                var advertTap = new TapGestureRecognizer();
                // The recognizer sits on the image itself, so taps on the surrounding margin do
                // not run the command.
                advertTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FeedItemViewModel.AdvertClickedCommand));
                advertImage.GestureRecognizers.Add(advertTap);

                // Thickness(0, 10) adds 10 above and below the white grid and nothing at the
                // sides.
                return new ContentView { Content = new Grid
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 10),
                    Children =
                    {
                        advertImage
                    }
                } };
            }
        }
    }
}
