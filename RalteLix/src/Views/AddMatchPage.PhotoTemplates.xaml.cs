/*
 * Builds the item templates for the page's Photos list. On each binding context change, a template
 * selector receives two templates: an add-photo tile built here, and a show-photo template built
 * by ShowPhotoTemplate with this page as its root. The add tile sends taps to SelectImageCommand
 * on the page's view model, while its icon comes from the item.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class AddMatchPage : ContentPage
    {
        public AddMatchPage()
        {
            this.InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            Photos.ItemTemplate = new PhotoPlaceholderTemplateSelector
            {
                AddPhotoTemplate = LoadDataTemplate(),
                ShowPhotoTemplate = new DataTemplate(new ShowPhotoTemplate { root = this }.LoadDataTemplate)
            };
            base.OnBindingContextChanged();
        }

        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {

                ContentView root = new ContentView
                {
                    Padding = new Thickness(0, 0, 0, 15),
                };
                // A relative basis of 0.48 sizes each tile at 48% of the flex container's
                // main-axis length.
                FlexLayout.SetBasis(root, new FlexBasis(0.48f, true));

                Frame containerFrame = new Frame { HeightRequest = 89, BackgroundColor = Color.WhiteSmoke, HasShadow = false, Padding = 0 };

                TapGestureRecognizer containerTap = new TapGestureRecognizer();
                // The source is the page, not the list item, so the command is resolved on the
                // page's view model rather than on the item.
                containerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = this, Path = "BindingContext.SelectImageCommand" });
                containerFrame.GestureRecognizers.Add(containerTap);

                SvgCachedImage cachedPhoto = new SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 37,
                    DownsampleToViewSize = true,                    
                    LoadingPlaceholder = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("blankprofile.png") as ImageSource,
                };

                // With no source set, this binding resolves against the item's own binding
                // context.
                cachedPhoto.SetBinding(CachedImage.SourceProperty, new Binding("AddImageIcon"));
                // Lets taps on the icon fall through to the frame's tap recognizer.
                cachedPhoto.InputTransparent = true;
                cachedPhoto.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation());

                containerFrame.Content = cachedPhoto;
                root.Content = containerFrame;
                return root;

            });
        }
    }
}
