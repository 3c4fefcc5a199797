/*
 * A modal page, shown without a navigation bar, that hands itself to its view model so the model
 * can reach the page's collection view.
 */
using RalteLix.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubSelectionPage: ContentPage, IHasCollectionView
    {
        public ClubSelectionPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public CollectionView CollectionView => collection;

        protected override void OnBindingContextChanged()
        {
            if (BindingContext is IHasCollectionViewModel viewModel)
            {
                // Only binding contexts that implement IHasCollectionViewModel receive the page;
                // any other context is left as is.
                viewModel.View = this;
            }

            base.OnBindingContextChanged();
        }
    }
}
