/*
 * Builds the follows page in code: a toolbar showing the bound FullName above two tabs, each with
 * a pull-to-refresh list that requests more items when its last item appears.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using RalteLix.Controls;
using RalteLix.ViewModels;
using RalteLix.Converters;
using RalteLix.Utilities;

namespace RalteLix.Views
{
    public partial class FollowsPage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Both lists share one item template, whose loader receives this page as its root.
        /// </summary>
        private void InitializeComponent()
        {
            var boolInversionConverter = new global::RalteLix.Converters.BoolInversionConverter();
            var activeContactTemplate = new DataTemplate();

            Title = "Follows";
            NavigationPage.SetHasBackButton(this, false);
            SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            Resources.Add("bc", boolInversionConverter);

            var templateLoader = new ActiveContactTemplate();
            templateLoader.parentValues = new object[] { activeContactTemplate, this };
            templateLoader.root = this;
            ((global::Xamarin.Forms.Internals.IDataTemplate)activeContactTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            Resources.Add("ActiveContactTemplate", activeContactTemplate);

            var rootGrid = new Grid { RowSpacing = 0d };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var toolbarGrid = new Grid();
            Grid.SetRow(toolbarGrid, 0);
            toolbarGrid.Style = (Style)Application.Current.Resources["Toolbar"];

            var backButton = new SfButton();
            backButton.SetBinding(SfButton.CommandProperty, "BackClickedCommand");
            backButton.Style = (Style)Application.Current.Resources["BackButton"];
            toolbarGrid.Children.Add(backButton);

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d),
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.TailTruncation,
                WidthRequest = 180d,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18d,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill
            };
            titleLabel.SetBinding(Label.TextProperty, "FullName");
            toolbarGrid.Children.Add(titleLabel);
            rootGrid.Children.Add(toolbarGrid);

            var tabView = new SfTabView();
            tabView.SetBinding(SfTabView.SelectedIndexProperty, "SelectedIndex");
            Grid.SetRow(tabView, 1);
            tabView.Margin = new Thickness(0d);
            tabView.VisibleHeaderCount = 2;
            tabView.VerticalOptions = LayoutOptions.FillAndExpand;
            tabView.BackgroundColor = (Color)Application.Current.Resources["PrimaryColour"];
            tabView.SelectionIndicatorSettings = new global::Syncfusion.XForms.TabView.SelectionIndicatorSettings
            {
                Color = Color.WhiteSmoke,
                StrokeThickness = 5d,
                Position = global::Syncfusion.XForms.TabView.SelectionIndicatorPosition.Bottom
            };

            // Followers tab
            var followersTab = new SfTabItem
            {
                Title = "Followers",
                TitleFontAttributes = FontAttributes.Bold,
                TitleFontSize = (double)Application.Current.Resources["RegularFontSize"],
                TitleFontColor = (Color)Application.Current.Resources["FontColourOnPrimaryCTA"],
                SelectionColor = (Color)Application.Current.Resources["FontColourOnPrimaryCTA"]
            };

            var followersGrid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0d, 20d, 0d, 0d)
            };

            var followersRefreshView = new RefreshView();
            followersRefreshView.SetBinding(RefreshView.CommandProperty, "RefreshFollowersCommand");
            followersRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsLoadingFollowers");

            var followersList = new CollectionView { ItemTemplate = activeContactTemplate };
            followersList.SetBinding(ItemsView.ItemsSourceProperty, "Followers");
            followersList.RemainingItemsThreshold = 0;
            followersList.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "LoadMoreFollowersCommand");

            var followersFooter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Padding = new Thickness(15d)
            };
            followersFooter.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingMoreFollowers");

            var followersIndicator = new ActivityIndicator { Color = (Color)Application.Current.Resources["PrimaryColour"] };
            followersIndicator.SetBinding(BindableObject.BindingContextProperty, ".");
            followersIndicator.HorizontalOptions = LayoutOptions.Center;
            followersIndicator.VerticalOptions = LayoutOptions.Center;
            followersIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingMoreFollowers");
            followersIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingMoreFollowers");
            followersFooter.Children.Add(followersIndicator);
            followersList.Footer = followersFooter;

            var followersEmptyView = new ScrollView();
            followersEmptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasFollowers", converter: (IValueConverter)Application.Current.Resources["biConverter"]));

            var followersEmptyStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 20d
            };
            followersEmptyStack.Children.Add(new SvgCachedImage
            {
                HeightRequest = 100d,
                DownsampleToViewSize = true,
                Source = (global::Xamarin.Forms.ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("friendsempty.svg")
            });
            followersEmptyStack.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = new Color(0.20000000298023224, 0.20000000298023224, 0.20000000298023224, 1d),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 22d,
                Text = "It's kind of lonely in here!"
            });
            followersEmptyView.Content = followersEmptyStack;
            followersList.EmptyView = followersEmptyView;

            followersRefreshView.Content = followersList;
            followersGrid.Children.Add(followersRefreshView);
            followersTab.Content = followersGrid;
            tabView.Items.Add(followersTab);

            // Following tab
            var followingTab = new SfTabItem
            {
                Title = "Following",
                TitleFontAttributes = FontAttributes.Bold,
                TitleFontSize = (double)Application.Current.Resources["RegularFontSize"],
                TitleFontColor = (Color)Application.Current.Resources["FontColourOnPrimaryCTA"],
                SelectionColor = (Color)Application.Current.Resources["FontColourOnPrimaryCTA"]
            };

            var followingGrid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0d, 20d, 0d, 0d)
            };

            var followingRefreshView = new RefreshView();
            followingRefreshView.SetBinding(RefreshView.CommandProperty, "RefreshFollowingCommand");
            followingRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsLoadingFollowing");

            var followingList = new CollectionView { ItemTemplate = activeContactTemplate };
            followingList.SetBinding(ItemsView.ItemsSourceProperty, "Following");
            followingList.RemainingItemsThreshold = 0;
            followingList.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "LoadMoreFollowingCommand");

            var followingFooter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Padding = new Thickness(15d)
            };
            followingFooter.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingMoreFollowing");

            var followingIndicator = new ActivityIndicator { Color = (Color)Application.Current.Resources["PrimaryColour"] };
            followingIndicator.SetBinding(BindableObject.BindingContextProperty, ".");
            followingIndicator.HorizontalOptions = LayoutOptions.Center;
            followingIndicator.VerticalOptions = LayoutOptions.Center;
            followingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingMoreFollowing");
            followingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingMoreFollowing");
            followingFooter.Children.Add(followingIndicator);
            followingList.Footer = followingFooter;

            var followingEmptyView = new ScrollView();
            followingEmptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasFollowing", converter: (IValueConverter)Application.Current.Resources["biConverter"]));

            var followingEmptyStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 20d
            };
            followingEmptyStack.Children.Add(new SvgCachedImage
            {
                HeightRequest = 100d,
                DownsampleToViewSize = true,
                Source = (global::Xamarin.Forms.ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("clubempty.svg")
            });
            followingEmptyStack.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = new Color(0.20000000298023224, 0.20000000298023224, 0.20000000298023224, 1d),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 22d,
                Text = "It's kind of lonely in here!"
            });
            followingEmptyView.Content = followingEmptyStack;
            followingList.EmptyView = followingEmptyView;

            followingRefreshView.Content = followingList;
            followingGrid.Children.Add(followingRefreshView);
            followingTab.Content = followingGrid;
            tabView.Items.Add(followingTab);

            rootGrid.Children.Add(tabView);
            Content = rootGrid;
        }
    }
}
