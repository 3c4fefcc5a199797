/*
 * Builds in code the visual tree for a feed item saying that a user joined a club: a white stack
 * holding a header, a strip of counters and a row of actions. Every view binds to properties and
 * commands by path, so the binding context set on the returned view supplies the names, times,
 * counts and commands. Styles, colors, icon glyphs and a converter come from FindStaticResource.
 * It checks parentValues first and then the application resources, and it throws on a missing key,
 * so building the template fails if any key used here is absent.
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
		private sealed partial class JoinedTemplate
		{
			/// <summary>
			/// Each call builds a new ContentView with its own controls, and stacks the header, the
			/// counters and the actions in that order with no spacing between them.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layout = new StackLayout
				{
					BackgroundColor = Color.White,
					Spacing = 0,
					Margin = new Thickness(0, 10)
				};

				layout.Children.Add(CreateHeader());
				layout.Children.Add(CreateCounters());
				layout.Children.Add(CreateActions());

				return new ContentView { Content = layout };
			}

			private View CreateHeader()
			{
				// Row 0 is star-sized and holds the user block; row 1 is auto-sized and holds the
				// event text, with 20 units between the two rows.
				var header = new Grid
				{
					Padding = new Thickness(20, 15, 20, 15),
					RowSpacing = 20
				};
				Grid.SetRow(header, 0);
				header.RowDefinitions.Add(new RowDefinition());
				header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var userGrid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 15
				};
				userGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				userGrid.RowDefinitions.Add(new RowDefinition());
				userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				// The recognizer sits on the whole user grid, so tapping the avatar, the name or
				// the time runs SourceUserVm.UserClickedCommand.
				var userTap = new TapGestureRecognizer();
				userTap.SetBinding(TapGestureRecognizer.CommandProperty, "SourceUserVm.UserClickedCommand");
				userGrid.GestureRecognizers.Add(userTap);

				// The avatar spans both rows of column 0, so the name and time rows sit beside it,
				// and it is cropped to a circle. If loading fails, the error placeholder shows
				// BestFallbackAvatarSource.
				var avatar = new SvgCachedImage
				{
					WidthRequest = 40,
					HeightRequest = 40,
					LoadingDelay = 5000,
					Style = (Style)FindStaticResource("AvatarRegular")
				};
				Grid.SetColumn(avatar, 0);
				Grid.SetRow(avatar, 0);
				Grid.SetRowSpan(avatar, 2);
				avatar.SetBinding(CachedImage.SourceProperty, "SourceUserVm.AvatarSource");
				avatar.SetBinding(CachedImage.ErrorPlaceholderProperty, "SourceUserVm.BestFallbackAvatarSource");
				avatar.Transformations.Add(new CircleTransformation());
				userGrid.Children.Add(avatar);

				// The badge goes into the same cells as the avatar and is added after it, so it is
				// drawn on top of the avatar.
				var badge = new SvgCachedImage
				{
					Style = (Style)FindStaticResource("ClubBadgeAdornerSmall")
				};
				Grid.SetColumn(badge, 0);
				Grid.SetRow(badge, 0);
				Grid.SetRowSpan(badge, 2);
				badge.SetBinding(CachedImage.SourceProperty, "SourceUserVm.ClubBadgeUri");
				userGrid.Children.Add(badge);

				var nameLabel = new Label
				{
					TextColor = Color.FromHex("#333333"),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					FontAttributes = FontAttributes.Bold
				};
				Grid.SetColumn(nameLabel, 1);
				nameLabel.SetBinding(Label.TextProperty, "SourceUserName");
				userGrid.Children.Add(nameLabel);

				// The time label sits under the name in column 1 and stays on one line.
				var timeLabel = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					Style = (Style)FindStaticResource("TimestampStyle")
				};
				Grid.SetRow(timeLabel, 1);
				Grid.SetColumn(timeLabel, 1);
				timeLabel.SetBinding(Label.TextProperty, "TimeAgo");
				userGrid.Children.Add(timeLabel);

				header.Children.Add(userGrid);

				// The event line reads "Joined " followed by the bound ClubName in bold at size
				// 16.
				var clubSpan = new Span
				{
					FontSize = 16,
					FontAttributes = FontAttributes.Bold
				};
				clubSpan.SetBinding(Span.TextProperty, "ClubName");

				var eventText = new FormattedString();
				eventText.Spans.Add(new Span { Text = "Joined " });
				eventText.Spans.Add(clubSpan);

				var eventLabel = new Label
				{
					Style = (Style)FindStaticResource("EventText"),
					LineHeight = 1.2,
					FormattedText = eventText
				};
				// This sets row 1 of the header, under the user grid, which stays in the default
				// row 0.
				Grid.SetRow(eventLabel, 1);

				// Only the event text runs GroundClickedCommand when tapped; taps on the user
				// block run the user command instead.
				var groundTap = new TapGestureRecognizer();
				groundTap.SetBinding(TapGestureRecognizer.CommandProperty, "GroundClickedCommand");
				eventLabel.GestureRecognizers.Add(groundTap);

				header.Children.Add(eventLabel);

				return header;
			}

			private View CreateCounters()
			{
				// The outer grid is WhiteSmoke and has 2 units of bottom padding, so a thin strip
				// of that color shows under the white inner grid.
				var counters = new Grid
				{
					Padding = new Thickness(0, 0, 0, 2),
					BackgroundColor = Color.WhiteSmoke
				};
				Grid.SetRow(counters, 1);

				var inner = new Grid
				{
					HeightRequest = 20,
					Padding = new Thickness(10, 0, 10, 0),
					RowSpacing = 0,
					BackgroundColor = Color.White
				};

				var likesLabel = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					Style = (Style)FindStaticResource("TimestampStyle"),
					VerticalOptions = LayoutOptions.Center
				};
				likesLabel.SetBinding(Label.TextProperty, "LikeLabel");

				// The likes and comments buttons share a single grid cell; Start and End alignment
				// push them to the left and right edges.
				SfButton likesButton = CreateButton("ViewLikesClickedCommand", LayoutOptions.Start, likesLabel);
				likesButton.SetValue(SfButton.BackgroundColorProperty, Color.White);
				likesButton.HeightRequest = 30;
				likesButton.SetValue(SfButton.PaddingProperty, new Thickness(15, 0, 15, 0));
				likesButton.VerticalOptions = LayoutOptions.Center;
				inner.Children.Add(likesButton);

				var commentsLabel = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					VerticalTextAlignment = TextAlignment.Center,
					Style = (Style)FindStaticResource("TimestampStyle")
				};
				commentsLabel.SetBinding(Label.TextProperty, "CommentLabel");

				SfButton commentsButton = CreateButton("CommentClickedCommand", LayoutOptions.End, commentsLabel);
				commentsButton.SetValue(SfButton.BackgroundColorProperty, Color.White);
				commentsButton.HeightRequest = 30;
				commentsButton.SetValue(SfButton.PaddingProperty, new Thickness(15, 0, 15, 0));
				commentsButton.VerticalOptions = LayoutOptions.Center;
				inner.Children.Add(commentsButton);

				counters.Children.Add(inner);

				return counters;
			}

			private View CreateActions()
			{
				var actions = new Grid
				{
					RowSpacing = 0,
					Padding = new Thickness(10, 0, 10, 0)
				};
				Grid.SetRow(actions, 2);

				Color inactiveColor = Color.FromHex("#7B7B7B");

				// Two Like buttons share LikeClickedCommand. The one in the PrimaryCTA color with
				// the FA-S font is visible when CurrentUserLikes is true, and the grey FA-R one
				// binds its visibility to CurrentUserLikes through boolInverter.
				SfButton likedButton = CreateActionButton("LikeClickedCommand", LayoutOptions.Start, (Color)FindStaticResource("PrimaryCTA"), "FA-S", "IconLike", "  Like");
				likedButton.SetBinding(VisualElement.IsVisibleProperty, "CurrentUserLikes");
				actions.Children.Add(likedButton);

				SfButton likeButton = CreateActionButton("LikeClickedCommand", LayoutOptions.Start, inactiveColor, "FA-R", "IconLike", "  Like");
				likeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentUserLikes", converter: (IValueConverter)FindStaticResource("boolInverter")));
				actions.Children.Add(likeButton);

				// Comment and Share also share the single cell of the actions grid, placed with
				// Center and End alignment.
				SfButton commentButton = CreateActionButton("CommentClickedCommand", LayoutOptions.Center, inactiveColor, "FA-R", "IconComment", "  Comment");
				actions.Children.Add(commentButton);

				SfButton shareButton = CreateActionButton("ShareClickedCommand", LayoutOptions.End, inactiveColor, "FA-R", "IconShare", "  Share");
				actions.Children.Add(shareButton);

				return actions;
			}

			/// <summary>
			/// Puts a glyph span, whose text is the resource under iconKey in the given font
			/// family, before the text span. The label is wrapped in a grid with 15 units of
			/// padding, and the result goes to CreateButton.
			/// </summary>
			private SfButton CreateActionButton(string commandPath, LayoutOptions horizontalOptions, Color textColor, string fontFamily, string iconKey, string text)
			{
				var formatted = new FormattedString();
				formatted.Spans.Add(new Span
				{
					FontFamily = fontFamily,
					Text = (string)FindStaticResource(iconKey)
				});
				formatted.Spans.Add(new Span { Text = text });

				var label = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					TextColor = textColor,
					FontSize = 14,
					FormattedText = formatted
				};

				var content = new Grid { Padding = new Thickness(15) };
				content.Children.Add(label);

				return CreateButton(commandPath, horizontalOptions, content);
			}

			/// <summary>
			/// Applies the IconAndTextButton style and binds Command to commandPath, resolved
			/// against the button's inherited binding context.
			/// </summary>
			private SfButton CreateButton(string commandPath, LayoutOptions horizontalOptions, View content)
			{
				var button = new SfButton
				{
					Style = (Style)FindStaticResource("IconAndTextButton"),
					HorizontalOptions = horizontalOptions,
					Content = content
				};
				button.SetBinding(SfButton.CommandProperty, commandPath);
				return button;
			}

			/// <summary>
			/// Returns the first match: first from parentValues elements that are VisualElements,
			/// then from application resources. When parentValues is null, only the application
			/// resources are searched.
			/// </summary>
			private object FindStaticResource(string key)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						// Resources are searched through parentValues in order, so the first
						// element that holds the key wins and later ones are never read.
						if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
						{
							return value;
						}
					}
				}

				// This is skipped when there is no current Application or its Resources is null,
				// and the lookup then goes on to the exception.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
				{
					return appValue;
				}

				// A missing key ends template construction with this exception instead of
				// returning null to the cast at the call site.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
