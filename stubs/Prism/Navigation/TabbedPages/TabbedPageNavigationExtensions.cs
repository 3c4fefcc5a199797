// Stand-in for Prism's SelectTabAsync (Prism.Navigation.TabbedPages): selects the tab of the TabbedPage that holds the navigating page.
using System.Threading.Tasks;

namespace Prism.Navigation.TabbedPages
{
    public static class TabbedPageNavigationExtensions
    {
        /// <summary>
        /// Selects the tab showing the page registered as <paramref name="name"/> (directly or as a NavigationPage's root).
        /// The tab change reaches the pages through IActiveAware; the parameters are not passed on.
        /// </summary>
        public static Task<INavigationResult> SelectTabAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null)
            => NavigationExtensions.AsPageNavigation(navigationService).SelectTabAsync(name);
    }
}
