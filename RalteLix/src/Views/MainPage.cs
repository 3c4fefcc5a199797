using Xamarin.Forms;

namespace RalteLix.Views
{
    /// <summary>
    /// The tabbed home of a signed-in user; its tabs come from the createTab parameters of
    /// App.APP_INITIALIZATION_URL.
    /// </summary>
    public class MainPage : TabbedPage
    {
    }
}
