/*
 * Xamarin.Forms page whose constructor builds its XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingPage : ContentPage
    {
        public RankingPage()
        {
            // Creates the XAML-declared controls; they are unset until this runs.
            InitializeComponent ();
        }
    }
}
