/*
 * Code-behind for a Xamarin.Forms content page whose constructor only builds the layout declared
 * in its compiled XAML.
 */
using FFImageLoading.Forms;
using RalteLix.Common.Models;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Sharpnado.TaskLoaderView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingPage : ContentPage
    {
        public RankingPage()
        {
            // This call creates the XAML-declared elements, so it must run before any code touches
            // them.
            InitializeComponent();


        }
    }
}
