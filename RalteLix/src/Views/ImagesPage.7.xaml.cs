using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

using RalteLix.Tools;
using RalteLix.ViewModels;

namespace RalteLix.Views
{
    /// <summary>
    /// Dam images page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagesPage : ContentPage
    {
        /// <summary>
        /// Initialize the Dam images page
        /// </summary>
        public ImagesPage()
        {
            //Initialize the view
            InitializeComponent();
        }
    }
}
