/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowsPage : ContentPage
    {
        public FollowsPage()
        {
            // Builds the XAML-declared controls, which must exist before anything uses them.
            InitializeComponent();
        }
    }
}
