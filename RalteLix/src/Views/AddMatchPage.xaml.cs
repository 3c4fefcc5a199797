/*
 * Builds the add-match form in code: a header, ground and club pickers, score entries, a date,
 * notes with a character counter, match-type radio buttons, a two-column photo grid and a save
 * button. Each control binds by path to a property or command of AddMatchViewModel, resolved
 * against the page's BindingContext. Each picker pairs an "add" button with a "selected" row whose
 * visibility is bound to the same flag, inverted on the button. OnBindingContextChanged later
 * replaces the photo grid's item template, so the grid must already exist by then.
 */
using RalteLix.ViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMatchPage : ContentPage
    {
        private StackLayout buttons;
        /// <summary>
        /// Created in InitializeComponent, which the constructor runs before any binding context
        /// change assigns this grid's ItemTemplate.
        /// </summary>
        protected CollectionView Photos;

        /// <summary>
        /// One shared converter instance serves every inverted visibility binding, so "add" buttons
        /// and spacers show exactly when their paired element is hidden.
        /// </summary>
        private readonly InvertedBoolConverter invertedBoolConverter = new InvertedBoolConverter();

        /// <summary>
        /// Runs from the constructor and assigns Content. Paths built with nameof stay in step with
        /// AddMatchViewModel renames, but dotted strings such as "SelectedGround.Name" do not.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Add match";

            var backButton = new ImageButton();
            backButton.SetBinding(ImageButton.CommandProperty, nameof(AddMatchViewModel.BackClickedCommand));
            backButton.SetBinding(IsVisibleProperty, nameof(AddMatchViewModel.CanGoBack));

            var backSpacer = new BoxView { Color = Color.Transparent };
            backSpacer.SetBinding(IsVisibleProperty, nameof(AddMatchViewModel.CanGoBack), converter: invertedBoolConverter);

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { backButton, backSpacer }
            };

            var addGroundButton = new Button { Text = "Pick the ground" };
            addGroundButton.SetBinding(Button.CommandProperty, nameof(AddMatchViewModel.PickGroundCommand));
            addGroundButton.SetBinding(IsVisibleProperty, nameof(AddMatchViewModel.HasSelectedGround), converter: invertedBoolConverter);

            var groundTap = new TapGestureRecognizer();
            groundTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AddMatchViewModel.PickGroundCommand));

            var groundName = new Label { VerticalOptions = LayoutOptions.Center };
            groundName.SetBinding(Label.TextProperty, "SelectedGround.Name");

            var changeGroundButton = new ImageButton();
            changeGroundButton.SetBinding(IsVisibleProperty, nameof(AddMatchViewModel.CanGoBack));
            changeGroundButton.SetBinding(ImageButton.CommandProperty, nameof(AddMatchViewModel.PickGroundCommand));

            var selectedGround = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { groundName, changeGroundButton }
            };
            selectedGround.SetBinding(IsVisibleProperty, nameof(AddMatchViewModel.HasSelectedGround));
            selectedGround.GestureRecognizers.Add(groundTap);

            var homeClub = CreateClubSelector(nameof(AddMatchViewModel.HasSelectedHomeClub), nameof(AddMatchViewModel.SelectedHomeClub), "HomeClub", "Pick the home team");
            var visitingClub = CreateClubSelector(nameof(AddMatchViewModel.HasSelectedVisitingClub), nameof(AddMatchViewModel.SelectedVisitingClub), "VisitingClub", "Pick the away team");

            var homeGoals = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "Home goals" };
            homeGoals.SetBinding(Entry.TextProperty, nameof(AddMatchViewModel.StringHomeGoals), BindingMode.TwoWay);

            var visitorGoals = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "Away goals" };
            visitorGoals.SetBinding(Entry.TextProperty, nameof(AddMatchViewModel.StringVisitorGoals), BindingMode.TwoWay);

            var score = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { homeGoals, visitorGoals }
            };

            var datePicker = new DatePicker();
            datePicker.SetBinding(DatePicker.DateProperty, nameof(AddMatchViewModel.Date), BindingMode.TwoWay);

            var notes = new Editor { AutoSize = EditorAutoSizeOption.TextChanges, Placeholder = "Notes" };
            notes.SetBinding(InputView.MaxLengthProperty, nameof(AddMatchViewModel.MaximumCharacters));
            notes.SetBinding(Editor.TextProperty, nameof(AddMatchViewModel.Notes), BindingMode.TwoWay);

            var characterCountSpan = new Span();
            characterCountSpan.SetBinding(Span.TextProperty, nameof(AddMatchViewModel.CharacterCount));
            var maximumCharactersSpan = new Span();
            maximumCharactersSpan.SetBinding(Span.TextProperty, nameof(AddMatchViewModel.MaximumCharacters));

            var characterCounter = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                FormattedText = new FormattedString
                {
                    Spans = { characterCountSpan, new Span { Text = "/" }, maximumCharactersSpan }
                }
            };
            var maxLengthTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(AddMatchViewModel.MaxLengthReached)),
                Value = true
            };
            maxLengthTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Red });
            characterCounter.Triggers.Add(maxLengthTrigger);

            var leagueButton = new RadioButton { Content = "League" };
            leagueButton.SetBinding(RadioButton.IsCheckedProperty, nameof(AddMatchViewModel.IsLeague), BindingMode.TwoWay);

            var cupButton = new RadioButton { Content = "Cup" };
            cupButton.SetBinding(RadioButton.IsCheckedProperty, nameof(AddMatchViewModel.IsCup), BindingMode.TwoWay);

            var friendlyButton = new RadioButton { Content = "Friendly" };
            friendlyButton.SetBinding(RadioButton.IsCheckedProperty, nameof(AddMatchViewModel.IsFriendly), BindingMode.TwoWay);

            buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { leagueButton, cupButton, friendlyButton }
            };

            Photos = new CollectionView { ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical) };
            Photos.SetBinding(ItemsView.ItemsSourceProperty, nameof(AddMatchViewModel.Photos));

            var saveButton = new Button { Text = "Save match" };
            saveButton.SetBinding(Button.CommandProperty, nameof(AddMatchViewModel.SaveClickedCommand));
            saveButton.SetBinding(IsVisibleProperty, nameof(AddMatchViewModel.CanSave));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        header,
                        addGroundButton,
                        selectedGround,
                        homeClub,
                        visitingClub,
                        score,
                        datePicker,
                        notes,
                        characterCounter,
                        buttons,
                        Photos,
                        saveButton
                    }
                }
            };
        }

        /// <summary>
        /// Builds the add-or-show pair for one club; both paths come from AddMatchViewModel, so the
        /// home and visiting selectors differ only by the properties they read and the key the pick
        /// comes back under.
        /// </summary>
        private View CreateClubSelector(string hasSelectedClubPath, string selectedClubPath, string returnValueKey, string pickText)
        {
            var addClubButton = new Button { Text = pickText, CommandParameter = returnValueKey };
            // The parameter names the side, the key under which the pick comes back.
            addClubButton.SetBinding(Button.CommandProperty, nameof(AddMatchViewModel.PickClubCommand));
            // For example, HasSelectedHomeClub true makes this button invisible and the selected
            // row below visible.
            addClubButton.SetBinding(IsVisibleProperty, hasSelectedClubPath, converter: invertedBoolConverter);

            // Tapping anywhere on the selected row reopens the picker for the same side.
            var clubTap = new TapGestureRecognizer { CommandParameter = returnValueKey };
            clubTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AddMatchViewModel.PickClubCommand));

            var badge = new Image { HeightRequest = 40, WidthRequest = 40 };
            // Dotted paths resolve against the selected club; while it is null the binding yields
            // nothing and the row stays hidden.
            badge.SetBinding(Image.SourceProperty, selectedClubPath + ".BadgeUri");

            var clubName = new Label { VerticalOptions = LayoutOptions.Center };
            clubName.SetBinding(Label.TextProperty, selectedClubPath + ".Name");

            var changeClubButton = new ImageButton { CommandParameter = returnValueKey };
            changeClubButton.SetBinding(ImageButton.CommandProperty, nameof(AddMatchViewModel.PickClubCommand));

            var selectedClub = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { badge, clubName, changeClubButton }
            };
            // Bound to the same flag as the add button, without the inversion.
            selectedClub.SetBinding(IsVisibleProperty, hasSelectedClubPath);
            selectedClub.GestureRecognizers.Add(clubTap);

            // The two children stack in one column, and with opposite visibilities only one takes
            // up space.
            return new StackLayout
            {
                Children = { addClubButton, selectedClub }
            };
        }
    }
}
