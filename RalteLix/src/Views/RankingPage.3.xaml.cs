/*
 * Builds the ranking page entirely in code as a two-tab view, with every binding resolved against
 * the page's binding context. Each tab pairs a TaskLoaderView with a task-loader property and
 * holds a command button above a pull-to-refresh list. The list's items come from the loader's
 * Result, and refresh state and command go through the same loader. The selected tab is kept in
 * sync with the view model's SelectedTabIndex.
 */
using FFImageLoading.Forms;
using RalteLix.ViewModels;
using Sharpnado.TaskLoaderView;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingPage : ContentPage
    {
		private Sharpnado.CollectionView.RenderedViews.CollectionView CollectionView;

		public RankingPage()
		{
			BuildLayout();
		}

		private void BuildLayout()
		{
			var tabView = new SfTabView();
			// TwoWay means a tap on a tab updates SelectedTabIndex, and a change in the view model
			// switches the visible tab.
			tabView.SetBinding(SfTabView.SelectedIndexProperty, nameof(RankingViewModel.SelectedTabIndex), BindingMode.TwoWay);

			var followsLoader = new TaskLoaderView();
			followsLoader.SetBinding(TaskLoaderView.TaskLoaderNotifierProperty, nameof(RankingViewModel.LoaderFollows));

			var addFriendsButton = new Button { Text = "Add friends" };
			addFriendsButton.SetBinding(Button.CommandProperty, nameof(RankingViewModel.AddFriendsClicked));

			var followsList = new Xamarin.Forms.CollectionView();
			// A path string reaches into the loader, so the list fills once the loader sets
			// Result.
			followsList.SetBinding(ItemsView.ItemsSourceProperty, "LoaderFollows.Result");

			var followsRefresh = new RefreshView
			{
				Content = followsList,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			// TwoWay lets the pull gesture and the loader both turn the spinner on and off.
			followsRefresh.SetBinding(RefreshView.IsRefreshingProperty, "LoaderFollows.ShowRefresher", BindingMode.TwoWay);
			followsRefresh.SetBinding(RefreshView.CommandProperty, "LoaderFollows.RefreshCommand");

			followsLoader.Content = new StackLayout
			{
				Children = { addFriendsButton, followsRefresh },
			};

			var rankingLoader = new TaskLoaderView();
			rankingLoader.SetBinding(TaskLoaderView.TaskLoaderNotifierProperty, nameof(RankingViewModel.Loader));

			var editProfileButton = new Button { Text = "Edit profile" };
			editProfileButton.SetBinding(Button.CommandProperty, nameof(RankingViewModel.EditProfileClicked));

			// Only the ranking list is kept in a field; the friends list stays local.
			CollectionView = new Sharpnado.CollectionView.RenderedViews.CollectionView();
			CollectionView.SetBinding(Sharpnado.CollectionView.RenderedViews.CollectionView.ItemsSourceProperty, "Loader.Result");

			var rankingRefresh = new RefreshView
			{
				Content = CollectionView,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			rankingRefresh.SetBinding(RefreshView.IsRefreshingProperty, "Loader.ShowRefresher", BindingMode.TwoWay);
			rankingRefresh.SetBinding(RefreshView.CommandProperty, "Loader.RefreshCommand");

			rankingLoader.Content = new StackLayout
			{
				Children = { editProfileButton, rankingRefresh },
			};

			// The order sets the indices: Friends is 0 and Ranking is 1.
			tabView.Items.Add(new SfTabItem { Title = "Friends", Content = followsLoader });
			tabView.Items.Add(new SfTabItem { Title = "Ranking", Content = rankingLoader });

			Content = tabView;
		}
	}
}
