using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;

using RalteLix.ViewModels;

using static Xamarin.Essentials.Permissions;
using Syncfusion.SfRating.XForms;

namespace RalteLix.Views
{
    /// <summary>
    /// Dam add page
    /// </summary>
    public partial class DamAddPage : BaseContentPage
    {
        /// <summary>
        /// Initialize the Dam add page
        /// </summary>
        public DamAddPage()
        {
            //Initialize the view
            InitializeComponent();
        }
    }
}
