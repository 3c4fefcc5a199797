/*
 * Popup page that exposes its XAML collection view and, on each binding context change, hands
 * itself to any view model implementing IHasCollectionViewModel.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegionSelectionPage : PopupPage, IHasCollectionView
    {
        public RegionSelectionPage()
        {
            InitializeComponent();
        }

        public CollectionView CollectionView => collection;

        protected override void OnBindingContextChanged()
        {
            // A null context or one of any other type is skipped, so only a matching view model
            // receives this page.
            if (BindingContext is IHasCollectionViewModel viewModel)
            {
                viewModel.View = this;
            }

            base.OnBindingContextChanged();
        }
    }
}
