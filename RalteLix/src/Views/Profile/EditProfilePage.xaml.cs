/*
 * Builds the Edit Profile screen in code, replacing whatever InitializeComponent loaded with a
 * layout whose controls bind by property name to members of EditProfileViewModel, resolved against
 * the page's inherited binding context. BuildLayout assembles a scrollable form of header buttons,
 * two photos, tappable value rows, a pair of club rows and a pair of subscription sections, then
 * places a dimming saving overlay over the form in the same grid cell. CreateRow and
 * CreateHiddenWhen hold the repeated row and hide-on-flag patterns. A private converter inverts
 * booleans so the overlay only captures touches while saving. No binding context is assigned here,
 * so the bindings stay unresolved until one is set on the page.
 */
using System;
using RalteLix.ViewModels.Profile;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using RalteLix.Common;
using Xamarin.Essentials;
using Plugin.ContactService.Shared;
using Plugin.Media.Abstractions;
using RalteLix.Models;
using Prism.Navigation;

namespace RalteLix.Views.Profile
{
    /// <summary>
    /// Page defining the Edit Profile view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {
        /// <summary>
        /// Constructor for the page defining the Edit Profile view
        /// </summary>
        public EditProfilePage()
        {
            // Standard Xamarin constructor
            InitializeComponent();
            // Content is assigned after InitializeComponent so the coded layout replaces anything
            // the XAML set; in the reverse order the XAML content would overwrite it.
            Content = BuildLayout();
        }

        /// <summary>
        /// Builds the page layout bound to the EditProfileViewModel
        /// </summary>
        private View BuildLayout()
        {
            // The Star middle column takes the leftover width, pushing the Auto-sized back and
            // logout buttons to opposite edges.
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var backButton = new Button { Text = "Back" };
            backButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.BackClickedCommand), BindingMode.TwoWay);
            var logoutButton = new Button { Text = "Logout" };
            logoutButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.LogoutClicked));
            // Children.Add takes the column before the row, so the buttons go to columns 0 and 2
            // and column 1 stays empty as a spacer.
            header.Children.Add(backButton, 0, 0);
            header.Children.Add(logoutButton, 2, 0);

            // Binding IsLoading to both IsRunning and IsVisible makes the indicator spin and take
            // up layout space only while loading.
            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(EditProfileViewModel.IsLoading), BindingMode.TwoWay);
            loadingIndicator.SetBinding(IsVisibleProperty, nameof(EditProfileViewModel.IsLoading), BindingMode.TwoWay);

            // Both the small and the large photo bind their tap to ChangeImageCommand, so tapping
            // either one starts the same image change.
            var photo = new Image { HeightRequest = 100, WidthRequest = 100 };
            photo.SetBinding(Image.SourceProperty, nameof(EditProfileViewModel.MyPhoto), BindingMode.TwoWay);
            var photoTap = new TapGestureRecognizer();
            photoTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EditProfileViewModel.ChangeImageCommand));
            photo.GestureRecognizers.Add(photoTap);

            // AspectFill scales the image to cover its whole area, cropping overflow instead of
            // leaving bars.
            var largePhoto = new Image { Aspect = Aspect.AspectFill };
            largePhoto.SetBinding(Image.SourceProperty, nameof(EditProfileViewModel.MyLargePhoto));
            var largePhotoTap = new TapGestureRecognizer();
            largePhotoTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EditProfileViewModel.ChangeImageCommand));
            largePhoto.GestureRecognizers.Add(largePhotoTap);

            var clubBadge = new Image { HeightRequest = 30, WidthRequest = 30 };
            clubBadge.SetBinding(Image.SourceProperty, nameof(EditProfileViewModel.ClubBadgeUri), BindingMode.TwoWay);
            var clubName = new Label();
            clubName.SetBinding(Label.TextProperty, nameof(EditProfileViewModel.ClubName), BindingMode.TwoWay);
            var clubRow = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { clubBadge, clubName } };
            // The club row shows when HasClub is true, and the trigger below hides the "Select
            // club" prompt in that case. When HasClub is false the club row is hidden and the
            // prompt shows, and both rows run SelectClubClicked.
            clubRow.SetBinding(IsVisibleProperty, nameof(EditProfileViewModel.HasClub), BindingMode.TwoWay);
            var clubTap = new TapGestureRecognizer();
            clubTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EditProfileViewModel.SelectClubClicked));
            clubRow.GestureRecognizers.Add(clubTap);

            var noClubRow = new Label { Text = "Select club" };
            noClubRow.Triggers.Add(CreateHiddenWhen(typeof(Label), nameof(EditProfileViewModel.HasClub)));
            var noClubTap = new TapGestureRecognizer();
            noClubTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EditProfileViewModel.SelectClubClicked));
            noClubRow.GestureRecognizers.Add(noClubTap);

            // Built with CreateRow, so tapping the end-date row runs the same manage command as
            // the button under it.
            var subscriptionEnd = CreateRow("Subscription ends", nameof(EditProfileViewModel.SubscriptionEndDate), nameof(EditProfileViewModel.ManageSubscriptionClickedCommand));
            var manageButton = new Button { Text = "Manage subscription" };
            manageButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.ManageSubscriptionClickedCommand));
            manageButton.SetBinding(IsVisibleProperty, nameof(EditProfileViewModel.IsManageVisible));
            var wipeButton = new Button { Text = "Wipe subscription" };
            wipeButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.WipeSubscriptionClickedCommand));
            // The wipe button is shown only when IsDev is true, and only inside the pro section.
            wipeButton.SetBinding(IsVisibleProperty, nameof(EditProfileViewModel.IsDev));
            var proSection = new StackLayout { Children = { subscriptionEnd, manageButton, wipeButton } };
            // Visible when UserIsPro is true, while the trigger on freeSection hides that section
            // in the same case. For a true or false flag, exactly one subscription section is
            // shown.
            proSection.SetBinding(IsVisibleProperty, nameof(EditProfileViewModel.UserIsPro), BindingMode.TwoWay);

            var subscriptionStatus = new Label();
            subscriptionStatus.SetBinding(Label.TextProperty, nameof(EditProfileViewModel.SubscriptionStatus), BindingMode.TwoWay);
            var subscriptionIssueButton = new Button { Text = "Subscription issue?" };
            subscriptionIssueButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.SubscriptionIssueClickedCommand));
            var subscribeButton = new Button { Text = "Subscribe" };
            subscribeButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.SubscriptionClickedCommand));
            var restoreButton = new Button { Text = "Restore purchases" };
            restoreButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.CheckForSubscriptionClickedCommand));
            var freeSection = new StackLayout { Children = { subscriptionStatus, subscriptionIssueButton, subscribeButton, restoreButton } };
            freeSection.Triggers.Add(CreateHiddenWhen(typeof(StackLayout), nameof(EditProfileViewModel.UserIsPro)));

            var deleteButton = new Button { Text = "Delete account" };
            deleteButton.SetBinding(Button.CommandProperty, nameof(EditProfileViewModel.DeleteAccountClickedCommand));

            // Children are stacked top to bottom in this order, so the loading indicator sits just
            // under the header and above the photos.
            var form = new StackLayout
            {
                Padding = new Thickness(16),
                Children =
                {
                    header,
                    loadingIndicator,
                    largePhoto,
                    photo,
                    CreateRow("Name", nameof(EditProfileViewModel.FullName), nameof(EditProfileViewModel.ChangeNameClickedCommand)),
                    CreateRow("Telephone", nameof(EditProfileViewModel.Telephone), nameof(EditProfileViewModel.ChangeTelephoneClickedCommand)),
                    CreateRow("Email", nameof(EditProfileViewModel.EmailAddress), nameof(EditProfileViewModel.ChangeEmailClickedCommand)),
                    clubRow,
                    noClubRow,
                    CreateRow("Home location", nameof(EditProfileViewModel.HomeLocationType), nameof(EditProfileViewModel.ChangeLocationClickedCommand)),
                    CreateRow("Distance", nameof(EditProfileViewModel.DistanceMetricType), nameof(EditProfileViewModel.ChangeDistanceMetricClickedCommand)),
                    proSection,
                    freeSection,
                    deleteButton
                }
            };

            var savingIndicator = new ActivityIndicator();
            savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(EditProfileViewModel.IsSaving), BindingMode.TwoWay);
            // Alpha 0.4 gives a 40 percent black layer that dims the form behind the spinner.
            var savingOverlay = new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.4), Children = { savingIndicator } };
            savingOverlay.SetBinding(BindingContextProperty, ".");
            savingOverlay.SetBinding(IsVisibleProperty, nameof(EditProfileViewModel.IsSaving), BindingMode.TwoWay);
            // With the converter, IsSaving true gives InputTransparent false, so the overlay
            // swallows taps and blocks the form. IsSaving false gives true, letting taps reach the
            // form.
            savingOverlay.SetBinding(InputTransparentProperty, nameof(EditProfileViewModel.IsSaving), BindingMode.OneWay, new InvertBoolConverter());

            // With no row or column definitions both children share the single cell, and the
            // overlay, added last, is drawn above the scroll view.
            return new Grid
            {
                Children =
                {
                    new ScrollView { Content = form },
                    savingOverlay
                }
            };
        }

        /// <summary>
        /// Builds a tappable row showing a title and a bound value
        /// </summary>
        private static View CreateRow(string title, string valuePath, string commandPath)
        {
            // The value binds to a path string rather than a fixed source, so each row reads
            // whichever context it inherits from the page.
            var value = new Label { FontAttributes = FontAttributes.Bold };
            value.SetBinding(Label.TextProperty, valuePath, BindingMode.TwoWay);
            var row = new StackLayout { Children = { new Label { Text = title }, value } };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // The recognizer sits on the whole stack, so a tap on either the title or the value
            // runs the command.
            row.GestureRecognizers.Add(tap);
            return row;
        }

        /// <summary>
        /// Hides the target view while the bound flag is true
        /// </summary>
        private static DataTrigger CreateHiddenWhen(Type targetType, string path)
        {
            // The trigger matches only when the bound value equals true. When it stops matching,
            // the setter's change is undone and IsVisible returns to its earlier value.
            var trigger = new DataTrigger(targetType) { Binding = new Binding(path), Value = true };
            trigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            return trigger;
        }

        /// <summary>
        /// Only used to set the saving overlay's InputTransparent from IsSaving.
        /// </summary>
        private class InvertBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Anything other than a boolean true, including null or a non-bool, counts as
                // false and yields true. For example, true gives false, false gives true and null
                // gives true.
                return !(value is bool flag && flag);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Inverting is its own inverse, so converting back applies the same rule as
                // Convert.
                return !(value is bool flag && flag);
            }
        }
    }
}
