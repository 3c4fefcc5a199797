/*
 * Defines part of a XAML-compiled Xamarin.Forms page: a constructor that builds the declared
 * layout, a map-type enum, and a factory for club list items whose badge image and name label bind
 * to each item's BadgeUri and Name.
 */
#region Using Directives

using System;

using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

using RalteLix.Core.Managers.Interfaces;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

using ContentPage = Xamarin.Forms.ContentPage;
using NavigationMode = Prism.Navigation.NavigationMode;

#endregion


namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundOverviewPage : ContentPage
    {
        [Flags]
        public enum MapTypes : int
        {
            Country, State, City, Ground
        }

        public GroundOverviewPage()
        {
            InitializeComponent();
        }

        // Item template for a club: badge on the left, bold name on the right.
        private static DataTemplate CreateClubTemplate()
        {
            // The lambda runs for each realized item, so every row gets its own controls, bound
            // against that item's binding context.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };

                // The 20 by 35 box with AspectFit keeps the badge's proportions, and
                // DownsampleToViewSize decodes it at view size.
                var badgeImage = new SvgCachedImage
                {
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20d,
                    Margin = new Thickness(0d),
                    HeightRequest = 35d,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                // SourceProperty comes from the CachedImage base class, so the bound URI is loaded
                // through FFImageLoading.
                badgeImage.SetBinding(CachedImage.SourceProperty, nameof(ClubViewModel.BadgeUri));
                layout.Children.Add(badgeImage);

                var nameLabel = new Label
                {
                    Margin = new Thickness(0d),
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 35d,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // A dynamic resource lets the label restyle if the resource changes later; values
                // set directly above override the style's setters.
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "GroundAttributeValue");
                nameLabel.SetBinding(Label.TextProperty, nameof(ClubViewModel.Name));
                layout.Children.Add(nameLabel);

                return layout;
            });
        }
    }
}
