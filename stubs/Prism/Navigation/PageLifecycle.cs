// Stand-in for Prism's page lifecycle helpers (Prism.Forms): calls INavigationAware, IInitialize, IDestructible and IActiveAware on a page and its view model, and finds the page on top of the screen.
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal static class PageLifecycle
    {
        /// <summary>The page a user sees: the top popup, else the current page of the top modal or of the main page.</summary>
        public static Page TopPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0) return popups[popups.Count - 1];
            return TopPageUnderPopups();
        }

        public static Page TopPageUnderPopups()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return null;
            var modals = main.Navigation.ModalStack;
            return Leaf(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        /// <summary>The page itself and, through NavigationPage and TabbedPage, the current page inside it.</summary>
        public static IEnumerable<Page> Chain(Page page)
        {
            while (page != null)
            {
                yield return page;
                page = page is NavigationPage navigation ? navigation.CurrentPage
                    : page is TabbedPage tabbed ? tabbed.CurrentPage
                    : null;
            }
        }

        public static Page Leaf(Page page) => Chain(page).LastOrDefault();

        private static IEnumerable<object> Targets(Page page)
        {
            yield return page;
            if (page.BindingContext != null && !ReferenceEquals(page.BindingContext, page))
                yield return page.BindingContext;
        }

        public static void Initialize(Page page, INavigationParameters parameters)
        {
            foreach (var target in Targets(page).OfType<IInitialize>())
                target.Initialize(parameters);
        }

        public static void NavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page == null) return;
            foreach (var target in Targets(page).OfType<INavigationAware>())
                target.OnNavigatedFrom(parameters);
        }

        public static void NavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page == null) return;
            foreach (var target in Targets(page).OfType<INavigationAware>())
                target.OnNavigatedTo(parameters);
        }

        /// <summary>Destroys the pages inside a NavigationPage or TabbedPage first, then the page.</summary>
        public static void Destroy(Page page)
        {
            if (page is NavigationPage navigation)
                foreach (var child in navigation.Navigation.NavigationStack.Reverse().ToList())
                    Destroy(child);
            else if (page is TabbedPage tabbed)
                foreach (var child in tabbed.Children.ToList())
                    Destroy(child);

            foreach (var target in Targets(page).OfType<IDestructible>())
                target.Destroy();
        }

        /// <summary>Keeps IActiveAware.IsActive true on the selected tab (its current page and view model) and false on the tab left.</summary>
        public static void WatchSelectedTab(TabbedPage tabbed)
        {
            Page active = null;
            void Update()
            {
                if (ReferenceEquals(active, tabbed.CurrentPage)) return;
                if (active != null) SetActive(active, false);
                active = tabbed.CurrentPage;
                if (active != null) SetActive(active, true);
            }

            tabbed.CurrentPageChanged += (sender, args) => Update();
            Update();
        }

        private static void SetActive(Page tab, bool isActive)
        {
            var page = tab is NavigationPage navigation ? navigation.CurrentPage ?? tab : tab;
            foreach (var target in Targets(page).OfType<IActiveAware>())
                target.IsActive = isActive;
        }
    }
}
