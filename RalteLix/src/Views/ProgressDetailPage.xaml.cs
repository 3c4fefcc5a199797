/*
 * Xamarin.Forms page without a navigation bar that passes itself, and so its map grid, to any
 * bound view model implementing IHasMapViewModel.
 */
namespace RalteLix.Views
{
    using Xamarin.Forms;
    using RalteLix.Utilities;

    public partial class ProgressDetailPage : ContentPage, IHasMap
    {
        public ProgressDetailPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public Grid MapContainer => this.mapContainer;

        protected override void OnBindingContextChanged()
        {
            // Other binding context types are ignored and get no reference to the page.
            if (BindingContext is IHasMapViewModel viewModel) viewModel.View = this;

            base.OnBindingContextChanged();
        }
    }
}
