/*
 * Defines the feed page's code-behind and builds, in code, the visual tree for one feed entry. The
 * constructor only loads the compiled XAML. The static template factory returns a DataTemplate
 * whose lambda creates a fresh header, ground photo, likes and comments summary, and action row
 * each time it runs. Every value and command is read through a string binding path resolved
 * against the entry's BindingContext, so renaming a view-model property without updating these
 * strings breaks the binding quietly instead of failing to compile.
 */
using RalteLix.Common.Models.Api;
using RalteLix.Common.Models.Api.Status;
using RalteLix.Common.Models.Api.User;
using RalteLix.Common.Models.HttpRequests.User;
using RalteLix.Common.Services;
using RalteLix.Converters;
using RalteLix.Resources;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Prism.AppModel;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Sharpnado.CollectionView.Renderers;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/FeedPage.xaml")]
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        public FeedPage()
        {
            // Builds the controls declared in the XAML file; anything that touches named elements
            // must run after this call.
            InitializeComponent();
        }

        // Template for a single feed entry, bound to a FeedItemViewModel.
        private static DataTemplate CreateFeedItemTemplate()
        {
            // The lambda runs once for each entry the view realizes, so each entry gets its own
            // controls and gesture recognizers; a single view cannot have two parents, so these
            // instances cannot be shared.
            return new DataTemplate(() =>
            {
                // Header: avatar, user name, time, ground and club
                var avatarTap = new TapGestureRecognizer();
                // The path goes through SourceUserVm, so the command comes from a nested user view
                // model; if SourceUserVm is null the binding resolves to no command and tapping
                // the avatar does nothing.
                avatarTap.SetBinding(TapGestureRecognizer.CommandProperty, "SourceUserVm.UserClickedCommand");

                var avatar = new Image { WidthRequest = 40, HeightRequest = 40 };
                avatar.SetBinding(Image.SourceProperty, "SourceUserVm.AvatarSource");

                var fallbackAvatar = new Image { WidthRequest = 40, HeightRequest = 40 };
                fallbackAvatar.SetBinding(Image.SourceProperty, "SourceUserVm.BestFallbackAvatarSource");

                var clubBadge = new Image { WidthRequest = 16, HeightRequest = 16, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End };
                clubBadge.SetBinding(Image.SourceProperty, "SourceUserVm.ClubBadgeUri");

                var avatarGrid = new Grid { WidthRequest = 40, HeightRequest = 40 };
                // Grid children overlap in the order added: the fallback is drawn first, the real
                // avatar covers it once it loads, and the badge is drawn last over both, pinned to
                // the bottom-right corner by its End options.
                avatarGrid.Children.Add(fallbackAvatar);
                avatarGrid.Children.Add(avatar);
                avatarGrid.Children.Add(clubBadge);
                avatarGrid.GestureRecognizers.Add(avatarTap);

                var userNameLabel = new Label { FontAttributes = FontAttributes.Bold };
                userNameLabel.SetBinding(Label.TextProperty, "SourceUserName");

                var timeAgoLabel = new Label { FontSize = 12 };
                timeAgoLabel.SetBinding(Label.TextProperty, "TimeAgo");

                var groundNameLabel = new Label();
                groundNameLabel.SetBinding(Label.TextProperty, "GroundName");
                // The tap recognizer sits on the enclosing stack, not on this label, so this
                // binding alone does not stop ground taps.
                groundNameLabel.SetBinding(VisualElement.IsEnabledProperty, "GroundIsActive");

                var clubNameLabel = new Label { FontSize = 12 };
                clubNameLabel.SetBinding(Label.TextProperty, "ClubName");

                var groundTap = new TapGestureRecognizer();
                groundTap.SetBinding(TapGestureRecognizer.CommandProperty, "GroundClickedCommand");

                var groundInfo = new StackLayout { Spacing = 0, Children = { groundNameLabel, clubNameLabel } };
                groundInfo.GestureRecognizers.Add(groundTap);

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        avatarGrid,
                        new StackLayout { Spacing = 0, Children = { userNameLabel, timeAgoLabel, groundInfo } }
                    }
                };

                // Ground photo
                var groundImageTap = new TapGestureRecognizer();
                // A second recognizer is needed for the same command because each recognizer
                // instance is attached to only one element.
                groundImageTap.SetBinding(TapGestureRecognizer.CommandProperty, "GroundClickedCommand");

                var groundImage = new Image { Aspect = Aspect.AspectFill, HeightRequest = 200 };
                // When HasImage is false the image is hidden and takes no layout space, so its 200
                // height collapses.
                groundImage.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
                groundImage.SetBinding(Image.SourceProperty, "GroundSource");
                groundImage.GestureRecognizers.Add(groundImageTap);

                // Likes and comments summary
                var viewLikesTap = new TapGestureRecognizer();
                viewLikesTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewLikesClickedCommand");

                var likeLabel = new Label { FontSize = 12 };
                likeLabel.SetBinding(Label.TextProperty, "LikeLabel");
                likeLabel.GestureRecognizers.Add(viewLikesTap);

                var viewCommentsTap = new TapGestureRecognizer();
                viewCommentsTap.SetBinding(TapGestureRecognizer.CommandProperty, "CommentClickedCommand");

                // EndAndExpand takes the leftover width of the row and pushes the comment count to
                // the right edge.
                var commentLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.EndAndExpand };
                commentLabel.SetBinding(Label.TextProperty, "CommentLabel");
                commentLabel.GestureRecognizers.Add(viewCommentsTap);

                var summary = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { likeLabel, commentLabel }
                };

                // Actions: like, comment, share
                var likedButton = new Button { Text = "Liked" };
                // Both like buttons fire the same command; only their visibility differs, so the
                // command decides whether a tap likes or unlikes.
                likedButton.SetBinding(Button.CommandProperty, "LikeClickedCommand");
                likedButton.SetBinding(VisualElement.IsVisibleProperty, "CurrentUserLikes");

                var likeButton = new Button { Text = "Like" };
                likeButton.SetBinding(Button.CommandProperty, "LikeClickedCommand");
                var likedTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("CurrentUserLikes"),
                    Value = true
                };
                // This trigger is the inverse of the Liked button's binding: with CurrentUserLikes
                // false, Liked is hidden and Like shows; with true, the trigger hides Like and
                // Liked shows, so exactly one is visible.
                likedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                likeButton.Triggers.Add(likedTrigger);

                var commentButton = new Button { Text = "Comment" };
                commentButton.SetBinding(Button.CommandProperty, "CommentClickedCommand");

                var shareButton = new Button { Text = "Share" };
                shareButton.SetBinding(Button.CommandProperty, "ShareClickedCommand");

                var actions = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { likedButton, likeButton, commentButton, shareButton }
                };

                // The entry's sections stack vertically in this order, inset by 10 on every side.
                return new StackLayout
                {
                    Padding = new Thickness(10),
                    Children = { header, groundImage, summary, actions }
                };
            });
        }
    }
}
