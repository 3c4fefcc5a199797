/*
 * Supplies the edit page's photo grid with an "add photo" tile and installs it in the grid's
 * template selector whenever the binding context changes. The tile is a grey frame holding a
 * circular SVG icon, and tapping the frame runs the page view model's SelectImageCommand.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using RalteLix.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMatchPage : AddMatchPage
    {
        /// <summary>
        /// The form is AddMatchPage's, as both view models share BaseEditableMatchViewModel; the
        /// add-photo tile is this page's own.
        /// </summary>
        public EditMatchPage()
        {
            Title = "Edit match";
        }

        protected override void OnBindingContextChanged()
        {
            // The tile is rebuilt on every context change. The cast throws InvalidCastException if
            // Photos.ItemTemplate is not a PhotoPlaceholderTemplateSelector.
            base.OnBindingContextChanged();
            ((PhotoPlaceholderTemplateSelector)Photos.ItemTemplate).AddPhotoTemplate = CreateAddImageTemplate();
        }

        private DataTemplate CreateAddImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // The source is the page, so the path reaches the page's view model rather than
                // the tile's own item context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SelectImageCommand", source: this));

                // InputTransparent lets taps fall through the image to the frame's recognizer.
                var image = new SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 37,
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = "blankprofile.png",
                    InputTransparent = true
                };
                // Unlike the command, the icon binds against the tile's own item context.
                image.SetBinding(CachedImage.SourceProperty, "AddImageIcon");
                image.Transformations.Add(new CircleTransformation());

                var frame = new Frame
                {
                    HeightRequest = 89,
                    BackgroundColor = Color.WhiteSmoke,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    Content = image
                };
                frame.GestureRecognizers.Add(tapGesture);

                var container = new ContentView
                {
                    Padding = new Thickness(0, 0, 0, 15),
                    Content = frame
                };
                // A relative basis of 0.48 makes the tile 48% of the layout's width, so two fit
                // side by side: 144 each in a 300-wide layout.
                FlexLayout.SetBasis(container, new FlexBasis(0.48f, true));

                return container;
            });
        }
    }
}
