using RalteLix.Models;
using RalteLix.ViewModels;
using Acr.UserDialogs;

using Syncfusion.SfRating.XForms;

using Plugin.InAppBilling;
using Microsoft.AppCenter.Analytics;
using static Xamarin.Essentials.Permissions;
using Xamarin.Essentials;

namespace RalteLix.Views
{
    /// <summary>
    /// Feed addon detail page
    /// </summary>
    public partial class FeedAddonDetailPage : BaseContentPage
    {
        /// <summary>
        /// Initialize the Feed addon detail page
        /// </summary>
        public FeedAddonDetailPage()
        {
        // The controls declared in the markup only exist once InitializeComponent has run, so any
        // setup added to this constructor belongs after this call.
        InitializeComponent();
        }
    }
}
