/*
 * Creates the match details page, whose layout is defined in its XAML markup.
 */
using RalteLix.ViewModels;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;
using FFImageLoading.Svg.Forms;

namespace RalteLix.Views
{
    public partial class MatchDetailsPage : ContentPage
    {
        public MatchDetailsPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
