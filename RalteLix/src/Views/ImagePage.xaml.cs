/*
 * Code-behind whose constructor only builds the XAML-defined layout, which XamlCompilation
 * compiles at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    /// <summary>
    /// One photo, whole screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : ContentPage
    {
        public ImagePage()
        {
            InitializeComponent();
        }
    }
}
