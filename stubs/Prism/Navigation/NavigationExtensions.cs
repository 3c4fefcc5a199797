// Stand-in for Prism's navigation extension methods (Prism.Navigation; ClearPopupStackAsync from Prism.Plugin.Popups): the mode of received parameters, the current URI path, closing all popups.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public static class NavigationExtensions
    {
        /// <summary>New or Back; throws for parameters that no navigation handed over.</summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            if (parameters is NavigationParameters stamped && stamped.Mode.HasValue)
                return stamped.Mode.Value;
            throw new InvalidOperationException("These parameters carry no navigation mode.");
        }

        /// <summary>The shown pages as a URI, e.g. "/MainPage/NavigationPage/AddGroundsPage".</summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
            => AsPageNavigation(navigationService).UriPath();

        /// <summary>Closes every open popup; the page under them is navigated to with NavigationMode.Back.</summary>
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null)
            => AsPageNavigation(navigationService).ClearPopupStackAsync(parameters);

        internal static PageNavigationService AsPageNavigation(INavigationService navigationService)
            => navigationService as PageNavigationService
               ?? throw new NotSupportedException("Only the navigation service that the application provides can do this.");
    }
}
