// Stand-in for Lottie's AnimationView (Lottie.Forms): this app only declares the namespace in XAML and sets nothing on it, so the view is empty.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
    }
}
