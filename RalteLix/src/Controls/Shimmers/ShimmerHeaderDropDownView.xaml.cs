/*
 * Code-behind for a ContentView whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls.Shimmers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShimmerHeaderDropDownView : ContentView
    {
        public ShimmerHeaderDropDownView()
        {
            // Builds the content declared in XAML, which would stay empty without this call.
            InitializeComponent();
        }
    }
}
