// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage that is shown on the popup stack (PopupNavigation.Instance) above the app's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current screen; open it with PopupNavigation.Instance.PushAsync.</summary>
    public class PopupPage : ContentPage
    {
    }
}
