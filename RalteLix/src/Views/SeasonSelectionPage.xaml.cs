/*
 * Popup page built from compiled XAML that gives its collection view to any bound view model
 * implementing IHasCollectionViewModel, by setting itself as that model's View.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels.Onboarding;
using RalteLix.ViewModels.Partials;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeasonSelectionPage : PopupPage, IHasCollectionView
    {
        /// <summary>
        /// Returns the element named collection in the XAML, which InitializeComponent creates.
        /// </summary>
        public CollectionView CollectionView => collection;

        public SeasonSelectionPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Binding contexts of any other type are left unlinked.
            if (BindingContext is IHasCollectionViewModel vm)
            {
                vm.View = this;
            }

            base.OnBindingContextChanged();
        }
    }
}
