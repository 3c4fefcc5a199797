/*
 * Builds, in code, the view for one "visited a ground" feed entry. The entry is a white card with
 * a tappable user header (avatar, club badge, name, time), a tappable "Visited …" sentence, an
 * optional ground image, a likes/comments count strip and a row of like, comment and share
 * buttons. Every changing value and every command comes from a binding path, so the returned view
 * takes its data from whatever BindingContext it is later given. Styles, converters, colours and
 * icon glyphs are looked up through FindResource, which throws on a missing key, so one absent
 * resource stops the whole build.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using RalteLix.Utilities;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace RalteLix.Views
{
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        private sealed partial class VisitedTemplate
        {
            /// <summary>
            /// Builds a complete new tree on every call and shares no controls between items.
            /// Returns it typed as object, wrapped in a ContentView.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new ContentView();

                // Stacks the four sections vertically with no gap between them. The 10-unit top
                // and bottom margins are what separate one card from the next in the feed.
                var layout = new StackLayout();
                layout.BackgroundColor = Color.White;
                layout.Spacing = 0d;
                layout.Margin = new Thickness(0, 10, 0, 10);

                var header = new Grid();
                header.Padding = new Thickness(20, 15, 20, 15);
                Grid.SetRow(header, 0);
                header.RowSpacing = 20d;
                // Two auto-height rows: row 0 holds the user block and row 1 the "Visited"
                // sentence, with 20 units of space between them.
                header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The user block has an auto-width column 0 for the avatar and a star column 1
                // that takes the rest for name and time. Row 0 sizes to the name and row 1 takes
                // the remaining height for the timestamp.
                var layout2 = new Grid();
                layout2.RowSpacing = 0d;
                layout2.ColumnSpacing = 15d;
                layout2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout2.RowDefinitions.Add(new RowDefinition());
                layout2.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout2.ColumnDefinitions.Add(new ColumnDefinition());

                // Placed on the whole user block, so a tap on the avatar, badge, name or time runs
                // SourceUserVm.UserClickedCommand, resolved against the item's BindingContext.
                var gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "SourceUserVm.UserClickedCommand");
                layout2.GestureRecognizers.Add(gestureRecognizer);

                var avatar = new SvgCachedImage();
                Grid.SetColumn(avatar, 0);
                Grid.SetRow(avatar, 0);
                // Spanning both rows keeps the name and timestamp stacked beside a single 40×40
                // avatar.
                Grid.SetRowSpan(avatar, 2);
                avatar.WidthRequest = 40d;
                avatar.HeightRequest = 40d;
                avatar.Style = (Style)FindResource("AvatarRegular");
                avatar.SetBinding(CachedImage.SourceProperty, "SourceUserVm.AvatarSource");
                // If the AvatarSource image fails to load, the image shows the
                // BestFallbackAvatarSource image instead.
                avatar.SetBinding(CachedImage.ErrorPlaceholderProperty, "SourceUserVm.BestFallbackAvatarSource");
                avatar.Transformations.Add(new CircleTransformation());
                layout2.Children.Add(avatar);

                // Sits in the same cell as the avatar and is added after it, so it draws on top.
                // Its size and offset come from the ClubBadgeAdornerSmall style.
                var badge = new SvgCachedImage();
                Grid.SetColumn(badge, 0);
                Grid.SetRow(badge, 0);
                Grid.SetRowSpan(badge, 2);
                badge.SetBinding(CachedImage.SourceProperty, "SourceUserVm.ClubBadgeUri");
                badge.Style = (Style)FindResource("ClubBadgeAdornerSmall");
                layout2.Children.Add(badge);

                // No row is set, so the name takes row 0 beside the avatar.
                var label = new Label();
                Grid.SetColumn(label, 1);
                label.TextColor = Color.FromRgb(51, 51, 51);
                label.SetBinding(Label.TextProperty, "SourceUserName");
                label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                label.FontAttributes = FontAttributes.Bold;
                layout2.Children.Add(label);

                var label1 = new Label();
                Grid.SetRow(label1, 1);
                Grid.SetColumn(label1, 1);
                // NoWrap keeps the time text on one line.
                label1.LineBreakMode = LineBreakMode.NoWrap;
                label1.SetBinding(Label.TextProperty, "TimeAgo");
                label1.Style = (Style)FindResource("TimestampStyle");
                layout2.Children.Add(label1);
                header.Children.Add(layout2);

                // Makes one sentence from four spans: the literal "Visited ", the bold ground
                // name, a span whose text is GroundIsActive passed through the "bts" converter,
                // and the bold club name. The spans are added in that order, which is their order
                // on screen.
                var label2 = new Label();
                label2.Style = (Style)FindResource("EventText");
                Grid.SetRow(label2, 1);
                label2.LineHeight = 1.2d;
                var formattedString = new FormattedString();
                var span = new Span { Text = "Visited " };
                formattedString.Spans.Add(span);
                var span1 = new Span();
                span1.SetBinding(Span.TextProperty, "GroundName");
                span1.FontSize = 16d;
                span1.FontAttributes = FontAttributes.Bold;
                formattedString.Spans.Add(span1);
                var span2 = new Span();
                // This span takes its text from the converter's output rather than from a model
                // property directly.
                span2.SetBinding(Span.TextProperty, new Binding("GroundIsActive", converter: (IValueConverter)FindResource("bts")));
                formattedString.Spans.Add(span2);
                var span3 = new Span();
                span3.SetBinding(Span.TextProperty, "ClubName");
                span3.FontSize = 16d;
                span3.FontAttributes = FontAttributes.Bold;
                formattedString.Spans.Add(span3);
                label2.FormattedText = formattedString;
                // The sentence and the ground image bind the same GroundClickedCommand, so a tap
                // on either one does the same thing.
                var gestureRecognizer1 = new TapGestureRecognizer();
                gestureRecognizer1.SetBinding(TapGestureRecognizer.CommandProperty, "GroundClickedCommand");
                label2.GestureRecognizers.Add(gestureRecognizer1);
                header.Children.Add(label2);
                layout.Children.Add(header);

                // Bound to HasImage, so when that is false the grid is hidden and the stack closes
                // up the 200-unit image space.
                var grid2 = new Grid();
                grid2.VerticalOptions = LayoutOptions.FillAndExpand;
                grid2.SetBinding(VisualElement.IsVisibleProperty, "HasImage");

                var feedImage = new SvgCachedImage();
                feedImage.HeightRequest = 200d;
                feedImage.HorizontalOptions = LayoutOptions.Fill;
                // AspectFill scales the picture to cover the full width at 200 units high and
                // crops the overflow.
                feedImage.Aspect = Aspect.AspectFill;
                // The error and loading placeholders use the same svg, so a failed load keeps
                // showing the loading picture. A new converter instance is created for each of the
                // two conversions.
                feedImage.ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ground_loading.svg");
                feedImage.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ground_loading.svg");
                feedImage.SetBinding(CachedImage.SourceProperty, "GroundSource");
                var gestureRecognizer2 = new TapGestureRecognizer();
                gestureRecognizer2.SetBinding(TapGestureRecognizer.CommandProperty, "GroundClickedCommand");
                feedImage.GestureRecognizers.Add(gestureRecognizer2);
                grid2.Children.Add(feedImage);
                layout.Children.Add(grid2);

                // The WhiteSmoke background shows only through the 2-unit bottom padding under the
                // white grid3. That leaves a thin divider between the count strip and the action
                // row.
                var cactionCard = new Grid();
                Grid.SetRow(cactionCard, 2);
                cactionCard.Padding = new Thickness(0, 0, 0, 2);
                cactionCard.BackgroundColor = Color.WhiteSmoke;

                // No row or column definitions are added, so both count buttons share one cell.
                // Their Start and End options push them to opposite edges of the 30-unit strip.
                var grid3 = new Grid();
                grid3.HeightRequest = 30d;
                grid3.Padding = new Thickness(10, 0, 10, 0);
                grid3.RowSpacing = 0d;
                grid3.BackgroundColor = Color.White;

                // The likes count button runs ViewLikesClickedCommand. Its content is a Label
                // bound to LikeLabel, set through SfButton.ContentProperty rather than a Text
                // value.
                var singleViewLikesButton = new SfButton();
                singleViewLikesButton.SetValue(SfButton.BackgroundColorProperty, Color.White);
                singleViewLikesButton.Style = (Style)FindResource("IconAndTextButton");
                singleViewLikesButton.HeightRequest = 30d;
                singleViewLikesButton.SetValue(SfButton.PaddingProperty, new Thickness(15, 0, 15, 0));
                singleViewLikesButton.SetBinding(SfButton.CommandProperty, "ViewLikesClickedCommand");
                singleViewLikesButton.VerticalOptions = LayoutOptions.Center;
                singleViewLikesButton.HorizontalOptions = LayoutOptions.Start;
                var timeStampStyleLike = new Label();
                timeStampStyleLike.Style = (Style)FindResource("TimestampStyle");
                timeStampStyleLike.SetBinding(Label.TextProperty, "LikeLabel");
                timeStampStyleLike.LineBreakMode = LineBreakMode.NoWrap;
                timeStampStyleLike.VerticalOptions = LayoutOptions.Center;
                singleViewLikesButton.SetValue(SfButton.ContentProperty, timeStampStyleLike);
                grid3.Children.Add(singleViewLikesButton);

                // The comments count button runs CommentClickedCommand, the same command as the
                // Comment action button below.
                var singleViewCommentsButton = new SfButton();
                singleViewCommentsButton.SetValue(SfButton.BackgroundColorProperty, Color.White);
                singleViewCommentsButton.Style = (Style)FindResource("IconAndTextButton");
                singleViewCommentsButton.HeightRequest = 30d;
                singleViewCommentsButton.SetValue(SfButton.PaddingProperty, new Thickness(15, 0, 15, 0));
                singleViewCommentsButton.SetBinding(SfButton.CommandProperty, "CommentClickedCommand");
                singleViewCommentsButton.VerticalOptions = LayoutOptions.Center;
                singleViewCommentsButton.HorizontalOptions = LayoutOptions.End;
                var comment_label = new Label();
                comment_label.VerticalTextAlignment = TextAlignment.Center;
                comment_label.SetBinding(Label.TextProperty, "CommentLabel");
                comment_label.LineBreakMode = LineBreakMode.NoWrap;
                comment_label.Style = (Style)FindResource("TimestampStyle");
                singleViewCommentsButton.SetValue(SfButton.ContentProperty, comment_label);
                grid3.Children.Add(singleViewCommentsButton);
                cactionCard.Children.Add(grid3);
                layout.Children.Add(cactionCard);

                // Another single-cell grid: the buttons are placed by HorizontalOptions (Start,
                // Center, End). Both like buttons sit at Start, so their visibility bindings
                // decide which one fills that spot.
                var lcommentView = new Grid();
                Grid.SetRow(lcommentView, 3);
                lcommentView.RowSpacing = 0d;
                lcommentView.Padding = new Thickness(10, 0, 10, 0);

                // Shown when CurrentUserLikes is true. It draws the IconLike glyph in the "FA-S"
                // font family, coloured with the PrimaryCTA resource.
                var singleViewToggleLikeButton = new SfButton();
                singleViewToggleLikeButton.Style = (Style)FindResource("IconAndTextButton");
                singleViewToggleLikeButton.SetBinding(SfButton.CommandProperty, "LikeClickedCommand");
                singleViewToggleLikeButton.HorizontalOptions = LayoutOptions.Start;
                singleViewToggleLikeButton.SetBinding(VisualElement.IsVisibleProperty, "CurrentUserLikes");
                var grid4 = new Grid();
                // The 15-unit padding around the label enlarges the area that accepts the tap.
                grid4.Padding = new Thickness(15d);
                var label_like1 = new Label();
                label_like1.LineBreakMode = LineBreakMode.NoWrap;
                label_like1.TextColor = (Color)FindResource("PrimaryCTA");
                label_like1.FontSize = 14d;
                var likedText = new FormattedString();
                var likedIcon = new Span();
                likedIcon.FontFamily = "FA-S";
                likedIcon.Text = (string)FindResource("IconLike");
                likedText.Spans.Add(likedIcon);
                // The two leading spaces separate the word from the icon glyph in the span before
                // it.
                var span4 = new Span { Text = "  Like" };
                likedText.Spans.Add(span4);
                label_like1.FormattedText = likedText;
                grid4.Children.Add(label_like1);
                singleViewToggleLikeButton.SetValue(SfButton.ContentProperty, grid4);
                lcommentView.Children.Add(singleViewToggleLikeButton);

                // Has the same command and position as the button above, but its visibility is
                // CurrentUserLikes run through the boolInverter converter. It draws the same
                // IconLike glyph in the "FA-R" family, in grey instead of PrimaryCTA.
                var likeButton = new SfButton();
                likeButton.Style = (Style)FindResource("IconAndTextButton");
                likeButton.SetBinding(SfButton.CommandProperty, "LikeClickedCommand");
                likeButton.HorizontalOptions = LayoutOptions.Start;
                likeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentUserLikes", converter: (IValueConverter)FindResource("boolInverter")));
                var grid5 = new Grid();
                grid5.Padding = new Thickness(15d);
                var label_like2 = new Label();
                label_like2.LineBreakMode = LineBreakMode.NoWrap;
                label_like2.TextColor = Color.FromRgb(123, 123, 123);
                label_like2.FontSize = 14d;
                var likeText = new FormattedString();
                var likeIcon = new Span();
                likeIcon.FontFamily = "FA-R";
                likeIcon.Text = (string)FindResource("IconLike");
                likeText.Spans.Add(likeIcon);
                var span5 = new Span { Text = "  Like" };
                likeText.Spans.Add(span5);
                label_like2.FormattedText = likeText;
                grid5.Children.Add(label_like2);
                likeButton.SetValue(SfButton.ContentProperty, grid5);
                lcommentView.Children.Add(likeButton);

                // Centred between the like and share buttons. It runs CommentClickedCommand like
                // the count button above it.
                var commentButton = new SfButton();
                commentButton.Style = (Style)FindResource("IconAndTextButton");
                commentButton.SetBinding(SfButton.CommandProperty, "CommentClickedCommand");
                commentButton.HorizontalOptions = LayoutOptions.Center;
                var grid6 = new Grid();
                grid6.Padding = new Thickness(15d);
                var commentText = new Label();
                commentText.LineBreakMode = LineBreakMode.NoWrap;
                commentText.TextColor = Color.FromRgb(123, 123, 123);
                commentText.FontSize = 14d;
                var commentString = new FormattedString();
                var commentIcon = new Span();
                commentIcon.FontFamily = "FA-R";
                commentIcon.Text = (string)FindResource("IconComment");
                commentString.Spans.Add(commentIcon);
                var span6 = new Span { Text = "  Comment" };
                commentString.Spans.Add(span6);
                commentText.FormattedText = commentString;
                grid6.Children.Add(commentText);
                commentButton.SetValue(SfButton.ContentProperty, grid6);
                lcommentView.Children.Add(commentButton);

                // Right-aligned and running ShareClickedCommand. It is built the same way as the
                // other action buttons, from an FA-R icon span and a spaced word inside a padded
                // grid.
                var shareButton = new SfButton();
                shareButton.Style = (Style)FindResource("IconAndTextButton");
                shareButton.SetBinding(SfButton.CommandProperty, "ShareClickedCommand");
                shareButton.HorizontalOptions = LayoutOptions.End;
                var grid7 = new Grid();
                grid7.Padding = new Thickness(15d);
                var shareText = new Label();
                shareText.LineBreakMode = LineBreakMode.NoWrap;
                shareText.TextColor = Color.FromRgb(123, 123, 123);
                shareText.FontSize = 14d;
                var shareString = new FormattedString();
                var shareIcon = new Span();
                shareIcon.FontFamily = "FA-R";
                shareIcon.Text = (string)FindResource("IconShare");
                shareString.Spans.Add(shareIcon);
                var span7 = new Span { Text = "  Share" };
                shareString.Spans.Add(span7);
                shareText.FormattedText = shareString;
                grid7.Children.Add(shareText);
                shareButton.SetValue(SfButton.ContentProperty, grid7);
                lcommentView.Children.Add(shareButton);
                layout.Children.Add(lcommentView);

                // The stack is wrapped in a ContentView, which is the object the caller receives.
                root.Content = layout;
                return root;
            }

            /// <summary>
            /// Returns the value for key from the first entry in parentValues that is a
            /// VisualElement and holds the key in its Resources. Entries that are not
            /// VisualElements are skipped, so the order of parentValues decides which definition
            /// wins when a key is defined more than once. The value comes back as object, and the
            /// callers' casts throw if its type does not match, for example a Style key that holds
            /// a Color.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // Application resources are checked only after every entry in parentValues. The
                // null check on Application.Current means that, with no running application, the
                // search falls through to the exception instead of failing with a null reference.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                // Thrown while the template is being built, so a missing key aborts
                // LoadDataTemplate before any view is returned.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
