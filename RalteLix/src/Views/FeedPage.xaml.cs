/*
 * Shows a feed in a collection view whose item template is chosen per item type by a selector
 * built in the constructor. When the page gets a binding context that implements
 * IHasCollectionViewModel, it hands itself to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalteLix.Utilities;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        #region Properties

        /// <summary>
        /// Exposes the XAML-named collection through IHasCollectionView so code holding only that
        /// interface can reach the list.
        /// </summary>
        public CollectionView CollectionView => collection;

        #endregion

        #region Constructor

        public FeedPage()
        {
            // This must run first, because collection and Resources are only filled in here and
            // the steps below read both.
            InitializeComponent();
            BuildFeedLayout();

            // Each feed item shows through the template of its type: the pieces build them in
            // code (StatusUpdate from CellXaml), the XAML holds the Match and Donate ones.
            var page = new object[] { this };
            // The Visited and Joined templates receive the same one-element array holding this
            // page as parentValues.
            collection.ItemTemplate = new FeedItemTemplateSelector
            {
                StatusUpdateTemplate = new DataTemplate(() => new ContentView().LoadFromXaml(CellXaml)),
                VisitedTemplate = new DataTemplate(new VisitedTemplate { parentValues = page }.LoadDataTemplate),
                JoinedTemplate = new DataTemplate(new JoinedTemplate { parentValues = page }.LoadDataTemplate),
                MatchTemplate = (DataTemplate)Resources["MatchItemTemplate"],
                AdvertTemplate = new DataTemplate(() => LoadDataTemplate),
                DonateTemplate = (DataTemplate)Resources["AdvertItemTemplate"],
                FeedbackTemplate = new DataTemplate(new FeedbackTemplate().LoadDataTemplate)
            };

            NavigationPage.SetHasNavigationBar(this, false);
        }

        // The elements whose resources the code-built templates look up first.
        private sealed partial class JoinedTemplate { internal object[] parentValues; }
        private sealed partial class VisitedTemplate { internal object[] parentValues; }

        #endregion

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            // Only a view model implementing IHasCollectionViewModel gets this page as its View;
            // any other binding context is passed to the base call untouched.
            if (BindingContext is IHasCollectionViewModel viewModel)
                viewModel.View = this;

            base.OnBindingContextChanged();
        }

        #endregion
    }
}
