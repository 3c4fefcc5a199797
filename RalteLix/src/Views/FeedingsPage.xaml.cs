/*
 * Builds the feedings screen as a BaseContentPage whose constructor only loads its XAML-declared
 * layout.
 */
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.CommunityToolkit.Behaviors;

using RalteLix.ViewModels;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Rg.Plugins.Popup.Extensions;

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
        // Creates the page's controls from its XAML; without this call the page shows no declared
        // content.
        InitializeComponent();
        }
    }
}
