/*
 * Builds the AddFriendsPage layout in code as a toolbar over a two-tab view. In the Contacts tab,
 * ShowConnectButton switches between a connect prompt and a refreshable, shimmering contacts list.
 * In the All users tab, SearchCommand runs once typing pauses for 500 ms with at least 3
 * characters entered.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using RalteLix.Controls.Shimmers;
using RalteLix.Converters;
using RalteLix.Utilities;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Shimmer;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class AddFriendsPage : ContentPage
    {
        /// <summary>
        /// Looks the key up in the application-wide resources only, not page resources; the cast
        /// throws if the key is absent or holds a value of another type.
        /// </summary>
        private static T GetStaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the page in code instead of XAML, so the page dictionary is set before any view
        /// reads "bc" or "ts".
        /// </summary>
        private void InitializeComponent()
        {
            var boolInversionConverter = new BoolInversionConverter();
            var activeContactTemplate = new DataTemplate(LoadDataTemplate);
            var contactTemplate = new DataTemplate(new ContactTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            var templateSelector = new ContactTemplateSelector
            {
                RichTemplate = activeContactTemplate,
                BasicTemplate = contactTemplate
            };

            var resources = new ResourceDictionary();
            resources.Add("bc", boolInversionConverter);
            resources.Add("ActiveContactTemplate", activeContactTemplate);
            resources.Add("ContactTemplate", contactTemplate);
            resources.Add("ts", templateSelector);
            Resources = resources;

            Title = "Find and connect";
            NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            var rootGrid = new Grid
            {
                RowSpacing = 0d,
                BackgroundColor = Color.White
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Toolbar
            var toolbar = new Grid
            {
                Style = GetStaticResource<Style>("Toolbar")
            };
            Grid.SetRow(toolbar, 0);

            var backButton = new SfButton
            {
                Style = GetStaticResource<Style>("BackButton")
            };
            backButton.SetBinding(IsVisibleProperty, "ShowBackButton");
            backButton.SetBinding(SfButton.CommandProperty, "BackClickedCommand");
            toolbar.Children.Add(backButton);

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18d,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                Text = "Find and connect"
            };
            toolbar.Children.Add(titleLabel);
            rootGrid.Children.Add(toolbar);

            // Tabs
            var tabView = new SfTabView
            {
                Margin = new Thickness(0d),
                VisibleHeaderCount = 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetStaticResource<Color>("PrimaryColour"),
                SelectionIndicatorSettings = new SelectionIndicatorSettings
                {
                    Color = Color.WhiteSmoke,
                    StrokeThickness = 5d,
                    Position = SelectionIndicatorPosition.Fill
                }
            };
            Grid.SetRow(tabView, 1);

            // Contacts tab
            var contactsTab = new SfTabItem
            {
                Title = "Contacts",
                TitleFontAttributes = FontAttributes.Bold,
                TitleFontSize = GetStaticResource<double>("RegularFontSize"),
                TitleFontColor = GetStaticResource<Color>("FontColourOnPrimaryCTA"),
                SelectionColor = GetStaticResource<Color>("FontColourOnPrimaryCTA")
            };

            var contactsGrid = new Grid
            {
                BackgroundColor = Color.White
            };

            var connectLayout = new StackLayout
            {
                Margin = new Thickness(15d),
                Spacing = 20d,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0d, 60d, 0d, 0d),
                HorizontalOptions = LayoutOptions.Center
            };
            connectLayout.SetBinding(IsVisibleProperty, "ShowConnectButton");

            var contactImage = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 96d,
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true,
                Source = ImageSource.FromFile("contact.svg")
            };
            connectLayout.Children.Add(contactImage);

            var connectLabel = new Label
            {
                Margin = new Thickness(5d),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Connect with friends from your phone book",
                FontSize = 14d,
                TextColor = Color.Black
            };
            connectLayout.Children.Add(connectLabel);

            var connectButton = new Button
            {
                Style = GetStaticResource<Style>("PrimaryButton"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "Connect to Contacts"
            };
            connectButton.SetBinding(BindingContextProperty, new Binding("."));
            connectButton.SetBinding(Button.CommandProperty, "ConnectContactsCommand");
            connectLayout.Children.Add(connectButton);
            contactsGrid.Children.Add(connectLayout);

            var skipLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15d)
            };
            skipLayout.SetBinding(IsVisibleProperty, "ShowConnectButton");

            var skipButton = new Button
            {
                Style = GetStaticResource<Style>("SecondaryButton"),
                Text = "Do this later"
            };
            skipButton.SetBinding(IsVisibleProperty, "CanSkip");
            skipButton.SetBinding(Button.CommandProperty, "SkipClicked");
            skipLayout.Children.Add(skipButton);
            contactsGrid.Children.Add(skipLayout);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshFeedCommand");
            refreshView.SetBinding(IsVisibleProperty, new Binding("ShowConnectButton", converter: boolInversionConverter));

            var shimmer = new SfShimmer
            {
                Padding = new Thickness(0d)
            };
            Grid.SetRow(shimmer, 1);
            shimmer.SetBinding(SfShimmer.IsActiveProperty, "IsLoading");

            var shimmerLayout = new StackLayout
            {
                Spacing = 0d,
                Padding = new Thickness(20d, 20d, 20d, 0d)
            };
            Grid.SetRow(shimmerLayout, 1);
            shimmerLayout.Children.Add(new ShimmerProgressSummaryView { Padding = new Thickness(0d, 0d, 0d, 20d) });
            shimmerLayout.Children.Add(new ShimmerProgressSummaryView { Padding = new Thickness(0d, 0d, 0d, 20d) });
            shimmerLayout.Children.Add(new ShimmerProgressSummaryView { Padding = new Thickness(0d, 0d, 0d, 20d) });
            shimmerLayout.Children.Add(new ShimmerProgressSummaryView { Padding = new Thickness(0d, 0d, 0d, 20d) });
            shimmer.CustomView = shimmerLayout;

            contactsList = new CollectionView
            {
                StyleId = "contactsList",
                BackgroundColor = Color.Transparent,
                ItemTemplate = templateSelector
            };
            contactsList.SetBinding(BindingContextProperty, new Binding("."));
            contactsList.SetBinding(ItemsView.ItemsSourceProperty, "Contacts");
            shimmer.Content = contactsList;

            refreshView.Content = shimmer;
            contactsGrid.Children.Add(refreshView);

            contactsTab.Content = contactsGrid;
            tabView.Items.Add(contactsTab);

            // All users tab
            var allUsersTab = new SfTabItem
            {
                Title = "All users",
                TitleFontAttributes = FontAttributes.Bold,
                TitleFontSize = GetStaticResource<double>("RegularFontSize"),
                TitleFontColor = GetStaticResource<Color>("FontColourOnPrimaryCTA"),
                SelectionColor = GetStaticResource<Color>("FontColourOnPrimaryCTA")
            };

            var allUsersLayout = new StackLayout
            {
                Spacing = 0d,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(allUsersLayout, 1);

            var searchInputLayout = new SfTextInputLayout
            {
                Padding = new Thickness(20d, 15d, 20d, 0d),
                Hint = "Search for people you may know"
            };

            var searchEntry = new Entry
            {
                Style = GetStaticResource<Style>("StandardEntry"),
                Keyboard = Keyboard.Text
            };
            searchEntry.SetBinding(Entry.TextProperty, "SearchTerm");

            var stoppedTypingBehavior = new UserStoppedTypingBehavior
            {
                StoppedTypingTimeThreshold = 500,
                MinimumLengthThreshold = 3,
                ShouldDismissKeyboardAutomatically = false
            };
            stoppedTypingBehavior.SetBinding(UserStoppedTypingBehavior.CommandProperty, "SearchCommand");
            searchEntry.Behaviors.Add(stoppedTypingBehavior);

            searchInputLayout.InputView = searchEntry;
            allUsersLayout.Children.Add(searchInputLayout);

            var resultsList = new CollectionView
            {
                ItemTemplate = activeContactTemplate
            };
            resultsList.SetBinding(ItemsView.ItemsSourceProperty, "ContactResults");
            resultsList.SetBinding(IsVisibleProperty, "DisplayResults");

            var emptyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 20d
            };

            var emptyImage = new SvgCachedImage
            {
                HeightRequest = 100d,
                DownsampleToViewSize = true,
                Source = ImageSource.FromFile("search_empty_state.svg")
            };
            emptyLayout.Children.Add(emptyImage);

            var emptyLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#333333"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 22d,
                Text = "No users found"
            };
            emptyLayout.Children.Add(emptyLabel);

            resultsList.EmptyView = new ScrollView
            {
                Content = emptyLayout
            };
            allUsersLayout.Children.Add(resultsList);

            allUsersTab.Content = allUsersLayout;
            tabView.Items.Add(allUsersTab);

            rootGrid.Children.Add(tabView);
            Content = rootGrid;
        }
    }
}
