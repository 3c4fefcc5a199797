/*
 * Code-behind for a compiled-XAML ContentView; all of its layout comes from the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls.Shimmers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShimmerReviewItemView : ContentView
    {
        public ShimmerReviewItemView()
        {
            // Builds the markup's elements; nothing declared in the XAML exists before this call.
            InitializeComponent();
        }
    }
}
