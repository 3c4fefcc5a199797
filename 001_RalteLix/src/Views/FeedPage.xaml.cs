using Syncfusion.XForms.PopupLayout;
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
        /// Exposes the XAML-named collection so view models can reach the feed's list.
        /// </summary>
        public CollectionView CollectionView => collection;

        #endregion

        #region Constructor

        public FeedPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        #endregion

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            // The view model gets this page only through the interface, so a context that doesn't
            // implement it never receives the view.
            if (BindingContext is IHasCollectionViewModel viewModel)
                viewModel.View = this;

            base.OnBindingContextChanged();
        }

        #endregion
    }
}
