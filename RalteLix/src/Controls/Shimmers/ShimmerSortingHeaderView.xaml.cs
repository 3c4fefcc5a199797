using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Controls.Shimmers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShimmerSortingHeaderView : ContentView
    {
        public ShimmerSortingHeaderView()
        {
            // Builds the grey divider line, the "Sort by:" placeholder and the rounded box of the
            // sort pill from the paired XAML; without it the view renders empty.
            InitializeComponent();
        }
    }
}
