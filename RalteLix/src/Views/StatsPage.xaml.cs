/*
 * Sets up a page without a navigation bar whose top-clubs items are built in code, and hands
 * itself to any snapshot-capable view model bound to it, offering shareRoot as the area to
 * capture.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalteLix.Utilities;
using Xamarin.Essentials;
using Sharpnado.TaskLoaderView;
using Xamarin.Forms.Internals;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsPage : ContentPage, IHasSnapshotArea
    {
        public StatsPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // Each bound item's view comes from a CreateViewedClubItem call, made once per item
            // the layout creates.
            BindableLayout.SetItemTemplate(topClubs, new DataTemplate(CreateViewedClubItem));
        }

        public VisualElement VisualElement => shareRoot;

        /// <summary>
        /// When the binding context changes, set the snapshot area view model to this.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Binding contexts that don't implement IHasSnapshotViewModel are left untouched.
            if (this.BindingContext is IHasSnapshotViewModel vm)
                vm.SnapshotArea = this;

            base.OnBindingContextChanged();
        }
    }
}
