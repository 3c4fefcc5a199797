/*
 * Builds the visual layout for a single comment and binds each part to properties named on
 * SingleCommentViewModel, so the bindings resolve only once a binding context exposing those
 * properties is assigned. The layout is a white grid holding the author's avatar, a header line
 * with the author's full name and relative time, the comment text, and a tappable options icon
 * that runs OptionsClickedCommand and is shown only while OwnedByCurrentUser is true. A one-unit
 * WhiteSmoke BoxView below the grid separates consecutive comments. Styles and the icon glyph are
 * read from Application.Current.Resources under the keys AvatarRegular, TimestampStyle and
 * IconKebabMenu when the view is built, so those entries must exist by then, with the two styles
 * stored as Style and the glyph as a string, or the lookup or cast throws.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class CommentPage : ContentPage, IHasCollectionView
    {
        /// <summary>
        /// Each call returns a new, unbound ContentView tree typed as object. The grid has two Auto
        /// rows (header, then comment text) and three columns: Auto for the avatar, Star for the
        /// text so it takes the remaining width and wraps, and Auto for the options icon. The
        /// avatar and the icon both span the two rows. The icon is shifted up by 15 with
        /// TranslationY, matching the grid's top padding, and its 10/10/30/10 padding enlarges its
        /// tap area and leaves a 30-unit right margin.
        /// </summary>
        private object LoadDataTemplate()
            => new ContentView
               {
                   Content = new StackLayout
                   {
                       Children =
                       {
                           new Grid
                           {
                               // The right padding is 0 because the options label's own right
                               // padding of 30 supplies the gap on that side. The color (1, 1, 1,
                               // 1) is opaque white in RGBA.
                               Padding         = new Thickness(20, 15, 0, 15),
                               ColumnSpacing   = 15,
                               RowSpacing      = 10,
                               BackgroundColor = new Color(1, 1, 1, 1),
                               RowDefinitions  =
                               {
                                   new RowDefinition {Height = GridLength.Auto},
                                   new RowDefinition {Height = GridLength.Auto},
                               },
                               ColumnDefinitions =
                               {
                                   new ColumnDefinition {Width = GridLength.Auto},
                                   new ColumnDefinition {Width = GridLength.Star},
                                   new ColumnDefinition {Width = GridLength.Auto},
                               },
                               Children =
                               {
                                   new FFImageLoading.Svg.Forms.SvgCachedImage
                                       {
                                           // A fixed 40 by 40 size with CircleTransformation draws
                                           // a round avatar, and Start alignment keeps it at the
                                           // top of both rows when the comment text runs long. The
                                           // paths Author.AvatarSource and
                                           // Author.BestFallbackAvatarSource resolve through the
                                           // Author property. The error placeholder binding
                                           // supplies the image shown when the main source fails
                                           // to load.
                                           WidthRequest            = 40,
                                           HeightRequest           = 40,
                                           VerticalOptions         = LayoutOptions.Start,
                                           Style                   = (Style) Application.Current.Resources["AvatarRegular"],
                                           Transformations         = { new FFImageLoading.Transformations.CircleTransformation() },
                                       }
                                       .Row(0).Column(0).RowSpan(2)
                                       .Bind(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(SingleCommentViewModel.Author) + ".AvatarSource")
                                       .Bind(FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, nameof(SingleCommentViewModel.Author) + ".BestFallbackAvatarSource"),
                                   new Label
                                       {
                                           Style   = (Style) Application.Current.Resources["TimestampStyle"],
                                           LineHeight = 1.2,
                                           FormattedText = new FormattedString
                                               {
                                                   Spans = 
                                                       {
                                                           new Span().Bind(Span.TextProperty, nameof(SingleCommentViewModel.Author) + ".FullName"),
                                                           new Span {Text = "   -   "},
                                                           new Span().Bind(Span.TextProperty, nameof(SingleCommentViewModel.TimeAgo)),
                                                       },
                                               }
                                       }.Row(0).Column(1),
                                   new Label
                                       {
                                           VerticalOptions     = LayoutOptions.Start,
                                           TextColor = new Color(0.2,0.2,0.2),
                                           LineHeight = 1.2,
                                       }.Row(1).Column(1)
                                       .Bind(Label.TextProperty, nameof(SingleCommentViewModel.Content)),
                                   new Label
                                       {
                                           TranslationY        = -15,
                                           Padding             = new Thickness(10, 10, 30, 10),
                                           HorizontalOptions   = LayoutOptions.End,
                                           VerticalOptions     = LayoutOptions.Start,
                                           Text                = (string) Application.Current.Resources["IconKebabMenu"],
                                           FontFamily          = "FA-R",
                                           TextColor = new Color(0.2,0.2,0.2),
                                           FontSize = 16,
                                           GestureRecognizers =
                                           {
                                               new TapGestureRecognizer()
                                                   .Bind(TapGestureRecognizer.CommandProperty, nameof(SingleCommentViewModel.OptionsClickedCommand))
                                           },
                                       }.Column(2).RowSpan(2)
                                       .Bind(Label.IsVisibleProperty, nameof(SingleCommentViewModel.OwnedByCurrentUser)),
                               },
                           },
                           new BoxView
                           {
                               HeightRequest = 1,
                               Color         = Color.WhiteSmoke,
                           },
                       },
                   },
               };
    }
}
