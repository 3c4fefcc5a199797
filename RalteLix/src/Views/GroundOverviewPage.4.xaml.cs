/*
 * Builds the page's view model, makes it the binding context, and on each appearance runs either
 * its refresh or its load command depending on ExclusiveView. A helper builds a control template
 * that stacks the templated content above a fixed-height strip holding a banner ad, whose id is
 * bound to AdvertId.
 */
using MarcTron.Plugin.Controls;
using RalteLix.ViewModels;
using RalteLix.Common.Models;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundOverviewPage : ContentPage
    {
        public GroundOverviewPage()
        {
            InitializeComponent();

            // One statement sets the field and BindingContext, so the XAML bindings and the
            // commands run in OnAppearing share one instance.
            this.BindingContext = viewModel = new GroundOverviewPageViewModel();
        }

        protected override void OnAppearing()
        {
            // OnAppearing runs on every appearance, so the chosen command runs again whenever the
            // page is shown again.
            if (ExclusiveView)
            {
                viewModel.RefreshCommand.Execute(null);
            }
            else
            {
                viewModel.LoadDataCommand.Execute(null);
            }
        }

        private ControlTemplate CreateAdvertTemplate()
        {
            return new ControlTemplate(() =>
            {
                var layout = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // The grid takes the page's BindingContext so that the AdvertId binding below
                // resolves against the page's view model.
                layout.SetBinding(BindingContextProperty, new Binding("BindingContext", source: this));
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The star row gives the content all remaining height; the 65-unit row leaves 15
                // units beyond the 50-high ad.
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });

                var presenter = new ContentPresenter
                {
                    Margin = new Thickness(0)
                };
                Grid.SetRow(presenter, 0);
                // The presenter in row 0 shows whatever content the templated control supplies.
                layout.Children.Add(presenter);

                var adsHost = new Grid
                {
                    BackgroundColor = Color.WhiteSmoke
                };
                Grid.SetRow(adsHost, 1);

                var myAds = new MTAdView
                {
                    StyleId = "myAds",
                    HeightRequest = 50
                };
                // With no source given, AdvertId is read from the BindingContext the ad inherits
                // from the grid.
                myAds.SetBinding(MTAdView.AdsIdProperty, new Binding("AdvertId"));
                adsHost.Children.Add(myAds);

                layout.Children.Add(adsHost);
                return layout;
            });
        }
    }
}
