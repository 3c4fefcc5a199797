/*
 * Modal page without a navigation bar that exposes its collection control and hands itself to any
 * view model implementing IHasCollectionViewModel, so that view model can reach the collection.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels.Modals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroundSelectionPage : ContentPage, IHasCollectionView
    {
        public GroundSelectionPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public CollectionView CollectionView => collection;

        protected override void OnBindingContextChanged()
        {
            if (BindingContext is IHasCollectionViewModel vm)
            {
                // Set before the base call, which raises BindingContextChanged, so subscribers
                // already see the view attached.
                vm.View = this;
            }

            base.OnBindingContextChanged();
        }
    }
}
