using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        public FeedPage()
        {
            // The bar is hidden before InitializeComponent so the page never lays out with it.
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // Both handlers route to the same command, so a group can be selected either by
            // scrolling or by expanding it.
            FeedCollection.VisibleChanged += FeedCollection_VisibleChanged;
            FeedCollection.GroupExpandCollapseChanging += FeedCollection_GroupExpandCollapseChanging;
        }

        // When this item is scrolled into view, get the feed items for it
        private void FeedCollection_VisibleChanged(object sender, CollectionView.BindingObjectVisibilityChangedEventArgs e)
        {
            // Only the first visible item is considered, so the group nearest the top of the
            // viewport becomes the selected one.
            if (e.VisibleItems.Count > 0 && e.VisibleItems[0] != null && e.VisibleItems[0].BindingContext is FeedItemGroup group)
            {
                (BindingContext as FeedViewModel)?.SetSelectedGroupCommand.Execute(group);
            }
        }

        // When this group is expanded, get the feed updates for it
        private void FeedCollection_GroupExpandCollapseChanging(object sender, GroupExpandCollapseEventArgs e)
        {
            // Collapsing is ignored; only an expanding group triggers loading its updates.
            if (sender is CollectionView collectionView && e.Expanding && collectionView.GetGroupFromIndex(e.GroupIndex) is FeedItemGroup group)
            {
                (BindingContext as FeedViewModel)?.SetSelectedGroupCommand.Execute(group);
            }
        }

        public async Task ScrollToTop(bool animated)
        {
            // Getting things to scroll properly requires a bit of trickery.  There used to be a scroll feature that worked fine on
            // Xamarin, but then there was an update to the CollectionView that changed some things.  Nothing got fixed, and even
            // though there are scroll-related updates in later versions of the CollectionView, it lost some implementation that
            // it had before.  This is why we need to check if the scroll succeeds, and if it doesn't, we need to have a delay
            // and try again.
            try 
            {

                if(BindingContext is FeedViewModel vm)
                {
                    // An empty selection or the "All" entry scrolls by plain index; any other
                    // filter scrolls to the first item of the first group.
                    if(string.IsNullOrEmpty(vm.SelectedDropdownItem)
                        || vm.SelectedDropdownItem == AppResources.General_All)
                    {
                        await FeedCollection.ScrollTo(0, 0, position: ScrollToPosition.Start);
                    }
                    else if(FeedCollection.ItemsSource is FeedItemCollection groupedCollection)
                    {
                        // With no groups there is no item to target, so this falls back to the
                        // index-based scroll used for the unfiltered feed.
                        var scrollSuccess = groupedCollection.Any() ?
                            await FeedCollection.ScrollTo(groupedCollection.First().FirstOrDefault(), group: groupedCollection.First(), position: ScrollToPosition.Start, animate: false) :
                            await FeedCollection.ScrollTo(0, 0, position: ScrollToPosition.Start);

                        // A false result gets exactly one more attempt after a one second pause;
                        // the outcome of the second attempt is not checked or reported.
                        if(!scrollSuccess)
                        {
                            // The choice to delay scrolling here is deliberate.  This seems to have been necessary for the
                            // scroll feature to ever work in the collection-view, so there's no reason for someone to
                            // "optimize" that and call this method to see if the scroll succeeds
                            await Task.Delay(1000);

                            scrollSuccess = groupedCollection.Any() ?
                                await FeedCollection.ScrollTo(groupedCollection.First().FirstOrDefault(), group: groupedCollection.First(), position: ScrollToPosition.Start, animate: false) :
                                await FeedCollection.ScrollTo(0, 0, position: ScrollToPosition.Start);
                        }
                    }
                }
            }
            catch
            {
                // The catch rethrows on every platform except Android, so Android callers never
                // see a scroll failure from this method.
                if(!DeviceInfo.Platform.Equals(DevicePlatform.Android)) throw; // On Android we allow exceptions since scroll-up is always failing for some reason
            }
        }

        // Menu entry for deleting the selected status update
        private DataTemplate CreateDeleteFeedItemTemplate() => new DataTemplate(() =>
        {
            var deleteButton = new SfButton
            {
                Text = "Delete status update",
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 5, 5, 5),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = new Color(0.2, 0.2, 0.2, 1),
                BorderThickness = new Thickness(0),
                BorderColor = Color.White,
                BackgroundColor = Color.White
            };
            // The binding resolves against the menu's binding context, which must expose
            // DeleteSelectedFeedItemCommand for the button to do anything.
            deleteButton.SetBinding(SfButton.CommandProperty, nameof(FeedViewModel.DeleteSelectedFeedItemCommand));

            // The white grid matches the button's white background and border so the entry reads
            // as one plain row.
            var grid = new Grid { BackgroundColor = Color.White };
            grid.Children.Add(deleteButton);
            return grid;
        });

        #region -- IHasCollectionView implementation --

        public CollectionView GetCollectionView() => FeedCollection;
        /// <summary>
        /// Reports whether the carousel holding the feed is visible, not the collection view
        /// itself.
        /// </summary>
        public bool IsCollectionViewInView() => MainCarouselView.IsInView;

        #endregion
    }
}
