using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;

using RalteLix.ViewModels;
using Xamarin.Essentials;
using Acr.UserDialogs;

using static Xamarin.Essentials.Permissions;

namespace RalteLix.Views
{
    /// <summary>
    /// Feed addon add page
    /// </summary>
    public partial class FeedAddonAddPage : BaseContentPage
    {
        /// <summary>
        /// Initialize the Feed addon add page
        /// </summary>
        public FeedAddonAddPage()
        {
        // Named elements from the markup are assigned during InitializeComponent, so anything in
        // this constructor that reads them has to follow this call.
        InitializeComponent();
        }
    }
}
