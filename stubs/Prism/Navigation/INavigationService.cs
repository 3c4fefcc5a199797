// Stand-in for Prism's INavigationService (Prism.Navigation): URI navigation between registered pages and going back.
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>
    /// "/A/B?x=1" replaces the app's main page; "A" pushes onto the current NavigationPage (modally when
    /// there is none); "NavigationPage/A" opens A in a new NavigationPage, modally; "../" and "../../"
    /// remove pages from the NavigationPage ("../A" replaces the current page with A).
    /// Failures come back in the result; nothing is thrown.
    /// </summary>
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }
}
