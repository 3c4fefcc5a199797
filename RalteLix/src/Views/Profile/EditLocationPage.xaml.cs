/*
 * Page that hides its navigation bar, exposes its map grid and hands itself to a map view model.
 */
using RalteLix.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLocationPage : ContentPage, IHasMap
    {
        public EditLocationPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public Grid MapContainer => mapContainer;

        protected override void OnBindingContextChanged()
        {
            if (BindingContext is IHasMapViewModel vm)
            {
                // Gives the view model this page, so it can reach MapContainer; other binding
                // contexts are ignored.
                vm.View = this;
            }

            base.OnBindingContextChanged();
        }
    }
}
