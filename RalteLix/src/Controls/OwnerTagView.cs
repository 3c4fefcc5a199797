/*
 * Draws a small, half-transparent dark strip with a 20-by-20 cached avatar image and a white name
 * label side by side, and runs a command when the strip is tapped. Each child binds back to this
 * view's own bindable properties with source: this. A page therefore only sets Name, AvatarSource,
 * AvatarErrorSource and ClickedCommand on the tag, and the children follow any later change to
 * those values.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RalteLix.Controls
{
    /// <summary>
    /// The tag on a gallery photo naming who took it: the owner's avatar and name. A tap runs
    /// ClickedCommand.
    /// </summary>
    public class OwnerTagView : ContentView
    {
        /// <summary>
        /// Defaults to the empty string, so the label shows nothing rather than null until a name
        /// is set.
        /// </summary>
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(OwnerTagView), string.Empty);

        public static readonly BindableProperty AvatarSourceProperty =
            BindableProperty.Create(nameof(AvatarSource), typeof(ImageSource), typeof(OwnerTagView), null);

        /// <summary>
        /// Bound to the CachedImage's ErrorPlaceholder, so it is what the avatar shows when
        /// AvatarSource cannot be loaded.
        /// </summary>
        public static readonly BindableProperty AvatarErrorSourceProperty =
            BindableProperty.Create(nameof(AvatarErrorSource), typeof(ImageSource), typeof(OwnerTagView), null);

        /// <summary>
        /// Null by default, and then the tap recognizer has no command, so a tap does nothing.
        /// </summary>
        public static readonly BindableProperty ClickedCommandProperty =
            BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(OwnerTagView), null);

        public OwnerTagView()
        {
            var avatar = new FFImageLoading.Forms.CachedImage { WidthRequest = 20, HeightRequest = 20 };
            // The bindings point at this view rather than at BindingContext, so the tag's
            // inherited BindingContext stays free for the page's own bindings onto these
            // properties.
            avatar.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding(nameof(AvatarSource), source: this));
            avatar.SetBinding(FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, new Binding(nameof(AvatarErrorSource), source: this));

            var name = new Label { TextColor = Color.White, FontSize = 12, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, new Binding(nameof(Name), source: this));

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ClickedCommand), source: this));
            // The recognizer sits on the whole view, so a tap on the padding, the avatar or the
            // name all run the command.
            GestureRecognizers.Add(tap);

            Padding = new Thickness(5);
            // Black at half alpha, so the white text stays readable over a photo.
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { avatar, name } };
        }

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public ImageSource AvatarSource
        {
            get => (ImageSource)GetValue(AvatarSourceProperty);
            set => SetValue(AvatarSourceProperty, value);
        }

        public ImageSource AvatarErrorSource
        {
            get => (ImageSource)GetValue(AvatarErrorSourceProperty);
            set => SetValue(AvatarErrorSourceProperty, value);
        }

        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedCommandProperty);
            set => SetValue(ClickedCommandProperty, value);
        }
    }
}
