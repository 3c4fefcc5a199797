using RalteLix.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressPage : ContentPage
    {
        public ProgressPage()
        {
            // Builds the XAML layout, including the custom toolbar that stands in for the hidden
            // navigation bar.
            InitializeComponent();

            //This hides the navigation bar for the page, as we have built our own back button above.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
