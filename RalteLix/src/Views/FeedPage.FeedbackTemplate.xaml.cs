/*
 * Builds the feed's feedback card as a fresh Xamarin.Forms view tree: an SVG icon, a title, a
 * faded message and two buttons, stacked inside a white grid wrapped in a ContentView. The
 * controls name commands only by binding path, so they act against whatever BindingContext the
 * returned view inherits. Tapping the icon and pressing "Rate us" both go to AdvertClickedCommand,
 * while "Send feedback" goes to SendFeedbackClickedCommand.
 */
using FFImageLoading.Svg.Forms;
using RalteLix.Utilities;
using Xamarin.Forms;

namespace RalteLix.Views
{
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        private sealed partial class FeedbackTemplate
        {
            /// <summary>
            /// Every call creates new controls, so no view instance is shared between two cards.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var feedbackIcon = new SvgCachedImage
                {
                    HeightRequest = 58.0,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("feedback_icon.svg")
                };
                // Bound by path, so the tap takes its command from the inherited BindingContext;
                // if that context has no such property, the tap does nothing.
                var iconTap = new TapGestureRecognizer();
                iconTap.SetBinding(TapGestureRecognizer.CommandProperty, "AdvertClickedCommand");
                feedbackIcon.GestureRecognizers.Add(iconTap);

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 16.0,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = new Color(0.2, 0.2, 0.2, 1.0),
                    Text = "Your feedback matters!"
                };

                var messageLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 14.0,
                    LineHeight = 1.5,
                    TextColor = new Color(0.2, 0.2, 0.2, 1.0),
                    Opacity = 0.5,
                    Text = "If you're enjoying raltelix, we'd appreciate you rating us in the App Store."
                };

                var sendFeedbackButton = new Button
                {
                    BorderColor = new Color(0.8588235378265381, 0.8588235378265381, 0.8588235378265381, 1.0),
                    TextColor = Color.Red,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Send feedback"
                };
                // The style is looked up by resource key and follows later changes to that
                // resource, and the local TextColor and BorderColor set above win over any setters
                // the style holds.
                sendFeedbackButton.SetDynamicResource(VisualElement.StyleProperty, "SecondaryButton");
                sendFeedbackButton.SetBinding(Button.CommandProperty, "SendFeedbackClickedCommand");

                var rateUsButton = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Rate us"
                };
                // Unlike "Send feedback", this button sets no colours of its own, so its look
                // comes from the PrimaryButton style alone.
                rateUsButton.SetDynamicResource(VisualElement.StyleProperty, "PrimaryButton");
                rateUsButton.SetBinding(Button.CommandProperty, "AdvertClickedCommand");

                var buttonsLayout = new StackLayout
                {
                    Spacing = 10.0,
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center
                };
                buttonsLayout.Children.Add(sendFeedbackButton);
                buttonsLayout.Children.Add(rateUsButton);

                // Padding is 20 on the left, top and right and 30 at the bottom, leaving extra
                // room below the buttons.
                var contentLayout = new StackLayout
                {
                    Spacing = 20.0,
                    Padding = new Thickness(20.0, 20.0, 20.0, 30.0)
                };
                contentLayout.Children.Add(feedbackIcon);
                contentLayout.Children.Add(titleLabel);
                contentLayout.Children.Add(messageLabel);
                contentLayout.Children.Add(buttonsLayout);

                // Thickness(0, 10) means no horizontal margin and 10 above and below, which spaces
                // this card from its neighbours.
                var cardGrid = new Grid
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0.0, 10.0)
                };
                cardGrid.Children.Add(contentLayout);

                var container = new ContentView
                {
                    Content = cardGrid
                };
                return container;
            }
        }
    }
}
