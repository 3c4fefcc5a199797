/*
 * A Xamarin.Forms page without a navigation bar that hands itself as View to any IHasMapViewModel
 * binding context, exposing a settable Map and the XAML grid mapContainer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapDistancePage : ContentPage, Utilities.IHasMap
    {
		public MapDistancePage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}

		public Xamarin.Forms.Maps.Map Map { get; set; }
		public Grid MapContainer { get => this.mapContainer; }

        protected override void OnBindingContextChanged()
        {
			Utilities.IHasMapViewModel viewModel = this.BindingContext as Utilities.IHasMapViewModel;
            // A binding context not implementing IHasMapViewModel, or null, is skipped without
            // error.
            if (viewModel != null)
                viewModel.View = this;

            base.OnBindingContextChanged();
        }
	}
}
