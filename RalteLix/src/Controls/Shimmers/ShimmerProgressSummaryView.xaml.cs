/*
 * Code-behind for a ContentView whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls.Shimmers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShimmerProgressSummaryView : ContentView
    {
        public ShimmerProgressSummaryView()
        {
            // Loads the XAML-declared elements; the view has no content until this runs.
            InitializeComponent();
        }
    }
}
