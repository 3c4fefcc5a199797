using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.CommunityToolkit.Behaviors;

using RalteLix.Tools;
using RalteLix.ViewModels;
using RalteLix.Resources;
using Syncfusion.SfPopupLayout.XForms;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.Data.Extensions;

namespace RalteLix.Views
{
    /// <summary>
    /// Feedings page
    /// </summary>
    public partial class FeedingsPage : BaseContentPage
    {
        /// <summary>
        /// Initialize the Feedings page
        /// </summary>
        public FeedingsPage()
        {
        // InitializeComponent loads the layout built from this page's markup. Code touching its
        // named controls, behaviors or popups must come after it, since those fields stay null
        // until then.
        InitializeComponent();
        }
    }
}
