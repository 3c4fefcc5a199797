/*
 * Builds the comments screen in code: a toolbar, a shimmer showing three placeholder rows while
 * IsLoading is true, a popup layout wrapping the comment list, an entry area for a new comment,
 * and a translucent overlay while IsSaving is true. Bindings are string paths resolved against the
 * page's BindingContext. InitializeComponent fills the page's resource dictionary first, because
 * LookupResource and CreateShimmerRow read styles and converters from it. The popup and list are
 * kept in fields, and the list is exposed through CollectionView.
 */
namespace RalteLix.Views
{
    using RalteLix.Converters;
    using RalteLix.Utilities;
    using RalteLix.ViewModels;
    using RalteLix.ViewModels.Partials;
    using Syncfusion.XForms.Buttons;
    using Syncfusion.XForms.PopupLayout;
    using Syncfusion.XForms.Shimmer;
    using Syncfusion.XForms.TextInputLayout;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPage : ContentPage, IHasCollectionView
    {
        /// <summary>
        /// Set near the end of InitializeComponent; the constructor assigns its popup content
        /// template afterwards, so it must not be null by then.
        /// </summary>
        private SfPopupLayout popupLayout;
        private CollectionView collection;

        /// <summary>
        /// Satisfies IHasCollectionView and stays null until InitializeComponent has run.
        /// </summary>
        public CollectionView CollectionView => collection;

        /// <summary>
        /// Resources are added before any element that looks them up by key.
        /// </summary>
        private void InitializeComponent()
        {
            this.Resources = new ResourceDictionary();
            this.Resources.Add("bc", new BoolInversionConverter());

            var timestampStyle = new Style(typeof(Label));
            timestampStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 10d });
            timestampStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#727272") });
            this.Resources.Add("TimestampStyle", timestampStyle);

            var boxviewName = new Style(typeof(BoxView));
            boxviewName.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 18d });
            boxviewName.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.WhiteSmoke });
            boxviewName.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 100d });
            boxviewName.Setters.Add(new Setter { Property = BoxView.CornerRadiusProperty, Value = new CornerRadius(4) });
            this.Resources.Add("BoxviewName", boxviewName);

            var boxviewComment = new Style(typeof(BoxView));
            boxviewComment.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            boxviewComment.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.WhiteSmoke });
            boxviewComment.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            boxviewComment.Setters.Add(new Setter { Property = BoxView.CornerRadiusProperty, Value = new CornerRadius(4) });
            this.Resources.Add("BoxviewComment", boxviewComment);

            var boxviewAvatar = new Style(typeof(BoxView));
            boxviewAvatar.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            boxviewAvatar.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 40d });
            boxviewAvatar.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            boxviewAvatar.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.WhiteSmoke });
            boxviewAvatar.Setters.Add(new Setter { Property = BoxView.CornerRadiusProperty, Value = new CornerRadius(20) });
            this.Resources.Add("BoxviewAvatar", boxviewAvatar);

            var tickColourConverter = new BoolToColourConverter();
            tickColourConverter.TrueColour = (Color)this.LookupResource("PrimaryCTA");
            tickColourConverter.FalseColour = Color.FromHex("#C1C1C1");
            this.Resources.Add("tickColourConverter", tickColourConverter);

            this.Title = "Comments";
            NavigationPage.SetHasBackButton(this, false);
            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var root = new Grid { RowSpacing = 0, BackgroundColor = Color.White };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Toolbar
            var toolbar = new Grid { Style = (Style)this.LookupResource("Toolbar") };
            Grid.SetRow(toolbar, 0);
            var backButton = new SfButton { Style = (Style)this.LookupResource("BackButton") };
            backButton.SetBinding(SfButton.CommandProperty, new Binding("BackClickedCommand"));
            toolbar.Children.Add(backButton);
            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                Text = "Comments",
            };
            toolbar.Children.Add(titleLabel);
            root.Children.Add(toolbar);

            // Comments list with loading placeholders
            var shimmer = new SfShimmer();
            Grid.SetRow(shimmer, 1);
            shimmer.SetBinding(SfShimmer.IsActiveProperty, new Binding("IsLoading"));
            var placeholders = new StackLayout { Margin = new Thickness(0, 15, 0, 0) };
            placeholders.Children.Add(this.CreateShimmerRow());
            placeholders.Children.Add(this.CreateShimmerRow());
            placeholders.Children.Add(this.CreateShimmerRow());
            shimmer.CustomView = placeholders;

            var popup = new SfPopupLayout { StyleId = "popupLayout" };
            popup.SetBinding(SfPopupLayout.IsOpenProperty, new Binding("OptionsVisible", BindingMode.TwoWay));
            popup.PopupView = new PopupView
            {
                WidthRequest = 200,
                HeightRequest = 50,
                ShowHeader = false,
                ShowFooter = false,
                IsEnabled = true,
            };

            var commentList = new CollectionView
            {
                StyleId = "collection",
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView,
            };
            commentList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Comments"));
            commentList.Header = new Grid { HeightRequest = 15 };
            commentList.ItemTemplate = new DataTemplate(this.LoadDataTemplate);

            var emptyContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 20,
            };
            var emptyIcon = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 90,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                FontFamily = "FA-S",
                TextColor = Color.WhiteSmoke,
                Text = (string)this.LookupResource("IconCommentsEmpty"),
            };
            Grid.SetRow(emptyIcon, 1);
            Grid.SetColumn(emptyIcon, 1);
            emptyContent.Children.Add(emptyIcon);
            emptyContent.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#333333"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 22,
                Text = "No banter here...",
            });
            var emptyHint = new StackLayout { WidthRequest = 260, Spacing = 0 };
            emptyHint.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#333333"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Why not be the first to comment?",
            });
            emptyContent.Children.Add(emptyHint);
            commentList.EmptyView = new ScrollView { Content = new ScrollView { Content = emptyContent } };
            commentList.Footer = new ContentView { Content = new Grid { HeightRequest = 100 } };

            popup.Content = commentList;
            shimmer.Content = popup;
            root.Children.Add(shimmer);

            this.popupLayout = popup;
            this.collection = commentList;

            // New comment entry
            var entryArea = new StackLayout();
            Grid.SetRow(entryArea, 2);
            entryArea.Children.Add(new BoxView { HeightRequest = 1, Color = Color.WhiteSmoke });

            var entryMargin = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            var entryGrid = new Grid();
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var inputLayout = new SfTextInputLayout
            {
                CharMaxLength = 1000,
                BackgroundColor = Color.White,
                FocusedColor = Color.White,
                UnfocusedColor = Color.White,
                ContainerBackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
            };
            Grid.SetColumn(inputLayout, 0);
            var commentEditor = new Editor
            {
                Style = (Style)this.LookupResource("StandardEntry"),
                MaxLength = 1000,
                Placeholder = "Add a comment...",
                AutoSize = EditorAutoSizeOption.TextChanges,
                Keyboard = Keyboard.Text,
            };
            commentEditor.SetBinding(Editor.TextProperty, new Binding("NewComment", BindingMode.TwoWay));
            inputLayout.InputView = commentEditor;
            entryGrid.Children.Add(inputLayout);

            var submitButton = new SfButton
            {
                HeightRequest = 40,
                BackgroundColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End,
                Text = (string)this.LookupResource("IconTick"),
                FontFamily = "FA-R",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
            };
            Grid.SetColumn(submitButton, 1);
            submitButton.SetBinding(
                SfButton.TextColorProperty,
                new Binding("CanSubmitComment", converter: (IValueConverter)this.LookupResource("tickColourConverter")));
            submitButton.SetBinding(SfButton.CommandProperty, new Binding("SubmitCommentClickedCommand"));
            entryGrid.Children.Add(submitButton);

            entryMargin.Children.Add(entryGrid);
            entryArea.Children.Add(entryMargin);
            root.Children.Add(entryArea);

            // Saving overlay
            var savingOverlay = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.WhiteSmoke,
                Opacity = 0.5,
            };
            Grid.SetRowSpan(savingOverlay, 2);
            savingOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSaving"));
            var savingIndicator = new ActivityIndicator
            {
                Color = (Color)this.LookupResource("PrimaryColour"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            savingIndicator.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            savingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSaving"));
            savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsSaving"));
            savingOverlay.Children.Add(savingIndicator);
            root.Children.Add(savingOverlay);

            this.Content = root;
        }

        /// <summary>
        /// Builds one placeholder row of grey boxes for the shimmer. The placeholder styles must
        /// already be in the page resources, so this must run after they are added.
        /// </summary>
        private Grid CreateShimmerRow()
        {
            // Left and top padding and both spacings match the comment row template, so
            // placeholders line up with loaded comments.
            var row = new Grid
            {
                Padding = new Thickness(20, 15, 20, 15),
                ColumnSpacing = 15,
                RowSpacing = 10,
            };
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // A star column lets the comment box, styled to Fill, take the remaining width.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The BoxviewAvatar style gives a 40x40 box with corner radius 20, a circle the size
            // of the real avatar.
            var avatar = new BoxView { Style = (Style)this.LookupResource("BoxviewAvatar") };
            Grid.SetColumn(avatar, 0);
            Grid.SetRow(avatar, 0);
            // The avatar spans both rows so the name and comment boxes stack beside it.
            Grid.SetRowSpan(avatar, 2);
            row.Children.Add(avatar);

            var name = new BoxView { Style = (Style)this.LookupResource("BoxviewName") };
            Grid.SetColumn(name, 1);
            Grid.SetRow(name, 0);
            row.Children.Add(name);

            var comment = new BoxView { Style = (Style)this.LookupResource("BoxviewComment") };
            Grid.SetColumn(comment, 1);
            Grid.SetRow(comment, 1);
            row.Children.Add(comment);

            return row;
        }

        /// <summary>
        /// Looks a key up in the page's own resources first, then falls back to the application's.
        /// A key found in neither throws from the application dictionary's indexer.
        /// </summary>
        private object LookupResource(string key)
        {
            // A key defined in the page's resources shadows the same key at application level.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Requires Application.Current to be set when the page is built.
            return Application.Current.Resources[key];
        }
    }
}
