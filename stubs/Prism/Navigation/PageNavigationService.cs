// Stand-in for Prism's PageNavigationService (Prism.Forms + Prism.Plugin.Popups): builds registered pages with their view models and moves them on Xamarin.Forms' own stacks (MainPage, NavigationPage, modal stack) and on the Rg popup stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// One per page, as in Prism: a view model's injected service navigates from that view model's page.
    /// The application's own service has no page and navigates from the page on top of the screen
    /// (so its GoBackAsync is what a phone's back button does).
    /// </summary>
    internal sealed class PageNavigationService : INavigationService
    {
        private const string BackSegment = "..";
        private readonly UnityContainerExtension container;

        public PageNavigationService(UnityContainerExtension container, Page page = null)
        {
            this.container = container;
            Page = page;
        }

        public Page Page { get; }

        private Page FromPage => Page ?? PageLifecycle.TopPage();

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        /// <summary>
        /// The animated argument is ignored in this stub, so every push and pop here runs without
        /// animation, unlike Prism, which passes the flag on to the Xamarin.Forms push and pop
        /// calls.
        /// </summary>
        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
            => Run(() => Navigate(name, parameters, useModalNavigation));

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => Run(() => GoBack(parameters));

        internal Task<INavigationResult> ClearPopupStackAsync(INavigationParameters parameters) => Run(() => ClearPopups(parameters));

        internal Task<INavigationResult> SelectTabAsync(string name) => Run(() =>
        {
            SelectTab(name);
            return Task.CompletedTask;
        });

        private static async Task<INavigationResult> Run(Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Success = false, Exception = ex };
            }
        }

        // ---- forward navigation ----

        private async Task Navigate(string uri, INavigationParameters parameters, bool? useModal)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentException("The navigation URI is empty.", nameof(uri));
            if (useModal == null && parameters != null && parameters.TryGetValue("useModalNavigation", out bool modal))
                useModal = modal;

            var segments = uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (segments.Count == 0) throw new ArgumentException($"The navigation URI '{uri}' names no page.", nameof(uri));

            // With nothing shown yet, the first page becomes the main page whatever the URI says.
            if (uri.StartsWith("/") || Application.Current?.MainPage == null)
                await NavigateAbsolute(segments, parameters);
            else if (segments[0] == BackSegment)
                await NavigateBackSegments(segments, parameters);
            else
                await PushSegments(FromPage, segments, parameters, useModal);
        }

        /// <summary>"/A/B": A becomes Application.MainPage; the pages, modals and popups shown before are destroyed.</summary>
        private async Task NavigateAbsolute(List<string> segments, INavigationParameters parameters)
        {
            var app = Application.Current ?? throw new InvalidOperationException("There is no Application.");
            var leaving = PageLifecycle.TopPage();
            var oldMain = app.MainPage;
            var oldModals = oldMain?.Navigation.ModalStack.ToList() ?? new List<Page>();
            var oldPopups = PopupNavigation.Instance.PopupStack.ToList();

            var created = new List<(Page Page, INavigationParameters Parameters)>();
            var used = await Build(segments, 0, parameters, created);
            var target = created[0].Page;

            foreach (var popup in oldPopups.AsEnumerable().Reverse())
                await PopupNavigation.Instance.RemovePageAsync(popup);
            (oldModals.LastOrDefault() ?? oldMain)?.SendDisappearing();
            // A new main page takes the screen whole, as a phone's platform clears its modal stack.
            foreach (var _ in oldModals)
                await oldMain.Navigation.PopModalAsync(false);
            app.MainPage = target;
            target.SendAppearing();

            PageLifecycle.NavigatedFrom(leaving, created[0].Parameters);
            NotifyCreated(created);
            foreach (var page in oldPopups.Concat(oldModals.AsEnumerable().Reverse()))
                PageLifecycle.Destroy(page);
            if (oldMain != null) PageLifecycle.Destroy(oldMain);

            if (used < segments.Count)
                await PushSegments(PageLifecycle.Leaf(target), segments.Skip(used).ToList(), parameters, null);
        }

        /// <summary>Shows the pages that the segments name, one after another, starting from the given page.</summary>
        private async Task PushSegments(Page from, List<string> segments, INavigationParameters parameters, bool? useModal)
        {
            var index = 0;
            while (index < segments.Count)
            {
                if (from is PopupPage)
                    from = PageLifecycle.TopPageUnderPopups();
                var leaving = PageLifecycle.TopPage();
                var created = new List<(Page Page, INavigationParameters Parameters)>();
                index = await Build(segments, index, parameters, created);
                var target = created[0].Page;

                if (target is PopupPage popup)
                {
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                else
                {
                    var navigation = from?.Parent as NavigationPage;
                    var modal = target is NavigationPage || useModal == true || (useModal == null && navigation == null);
                    if (modal)
                        await PushModal(target);
                    else if (navigation == null)
                        throw new InvalidOperationException("The page is not in a NavigationPage, so it cannot push without modal navigation.");
                    else
                        await navigation.PushAsync(target, false);
                }

                PageLifecycle.NavigatedFrom(leaving, created[0].Parameters);
                NotifyCreated(created);
                from = PageLifecycle.Leaf(target);
                useModal = null;
            }
        }

        /// <summary>
        /// Creates the page of segments[index]; a NavigationPage takes the next segment's page as its root.
        /// Returns the index of the first segment not used.
        /// </summary>
        private async Task<int> Build(List<string> segments, int index, INavigationParameters parameters, List<(Page, INavigationParameters)> created)
        {
            var (page, pageParameters) = await CreatePage(segments[index], parameters);
            created.Add((page, pageParameters));
            index++;
            if (page is NavigationPage navigation && index < segments.Count && segments[index] != BackSegment)
            {
                var (root, rootParameters) = await CreatePage(segments[index], parameters);
                await PushRoot(navigation, root);
                created.Add((root, rootParameters));
                index++;
            }
            return index;
        }

        private static void NotifyCreated(List<(Page Page, INavigationParameters Parameters)> created)
        {
            foreach (var (page, parameters) in created)
            {
                PageLifecycle.NavigatedTo(page, parameters);
                if (page is TabbedPage tabbed)
                    foreach (var inner in PageLifecycle.Chain(tabbed.CurrentPage))
                        PageLifecycle.NavigatedTo(inner, parameters);
            }
        }

        /// <summary>Creates a registered page, gives it its view model and, for a TabbedPage, its createTab children.</summary>
        private async Task<(Page, INavigationParameters)> CreatePage(string segment, INavigationParameters parameters)
        {
            var query = segment.IndexOf('?');
            var name = query < 0 ? segment : segment.Substring(0, query);
            var pageParameters = NavigationParameters.For(NavigationMode.New, parameters, query < 0 ? null : segment.Substring(query));
            var page = CreatePage(name);

            if (page is TabbedPage tabbed)
            {
                foreach (var tab in pageParameters.GetValues<string>("createTab"))
                {
                    var parts = tab.Split('|');
                    var child = CreatePage(parts[0]);
                    PageLifecycle.Initialize(child, pageParameters);
                    if (parts.Length > 1)
                    {
                        var root = CreatePage(parts[1]);
                        PageLifecycle.Initialize(root, pageParameters);
                        if (!(child is NavigationPage navigation))
                            throw new InvalidOperationException($"'{parts[0]}' in createTab={tab} is not a NavigationPage.");
                        await PushRoot(navigation, root);
                    }
                    tabbed.Children.Add(child);
                }
                PageLifecycle.WatchSelectedTab(tabbed);
            }

            PageLifecycle.Initialize(page, pageParameters);
            return (page, pageParameters);
        }

        private Page CreatePage(string name)
        {
            var entry = container.FindNavigation(name)
                ?? throw new InvalidOperationException($"No page is registered for navigation as '{name}'.");
            // A page type with a parameterless constructor is built with Activator and not taken
            // from the container, unlike Prism, which resolves every page from the container by
            // its registered name.
            var page = entry.PageType.GetConstructor(Type.EmptyTypes) != null
                ? (Page)Activator.CreateInstance(entry.PageType)
                : (Page)container.Resolve(entry.PageType);
            if (entry.ViewModelType != null)
                page.BindingContext = container.ResolveViewModel(entry.ViewModelType, new PageNavigationService(container, page));
            return page;
        }

        /// <summary>A NavigationPage's root shows its title and icon on a tab bar.</summary>
        private static async Task PushRoot(NavigationPage navigation, Page root)
        {
            await navigation.PushAsync(root, false);
            navigation.SetBinding(Page.TitleProperty, new Binding(nameof(Page.Title), source: root));
            navigation.SetBinding(Page.IconImageSourceProperty, new Binding(nameof(Page.IconImageSource), source: root));
        }

        private static async Task PushModal(Page page)
        {
            var main = Application.Current?.MainPage ?? throw new InvalidOperationException("There is no main page to show a modal page over.");
            var covered = main.Navigation.ModalStack.LastOrDefault() ?? main;
            await main.Navigation.PushModalAsync(page, false);
            if (page.Parent == null) page.Parent = Application.Current;
            covered.SendDisappearing();
            page.SendAppearing();
        }

        private static async Task<Page> PopModal()
        {
            var main = Application.Current.MainPage;
            var page = await main.Navigation.PopModalAsync(false);
            page.SendDisappearing();
            if (page.Parent == Application.Current) page.Parent = null;
            (main.Navigation.ModalStack.LastOrDefault() ?? main).SendAppearing();
            return page;
        }

        // ---- going back ----

        /// <summary>"../../": removes the page and the one below it from its NavigationPage; "../A" replaces the page with A.</summary>
        private async Task NavigateBackSegments(List<string> segments, INavigationParameters parameters)
        {
            var count = segments.TakeWhile(s => s == BackSegment).Count();
            var rest = segments.Skip(count).ToList();
            var page = FromPage;
            var navigation = page?.Parent as NavigationPage
                ?? throw new InvalidOperationException("'../' needs the page to be in a NavigationPage.");
            var stack = navigation.Navigation.NavigationStack.ToList();
            var index = stack.IndexOf(page);
            if (index - count < 0)
                throw new InvalidOperationException($"The NavigationPage holds too few pages for {count} '../'.");
            var removed = stack.GetRange(index - count + 1, count);

            if (rest.Count == 0)
            {
                var backParameters = NavigationParameters.For(NavigationMode.Back, parameters);
                var leaving = PageLifecycle.TopPage();
                await RemoveFromNavigationPage(navigation, removed);
                PageLifecycle.NavigatedFrom(leaving, backParameters);
                PageLifecycle.NavigatedTo(PageLifecycle.TopPage(), backParameters);
            }
            else
            {
                await PushSegments(page, rest, parameters, false);
                await RemoveFromNavigationPage(navigation, removed);
            }

            foreach (var gone in removed)
                PageLifecycle.Destroy(gone);
        }

        private static async Task RemoveFromNavigationPage(NavigationPage navigation, List<Page> pages)
        {
            foreach (var page in pages.Where(p => p != navigation.CurrentPage))
                navigation.Navigation.RemovePage(page);
            if (pages.Contains(navigation.CurrentPage))
                await navigation.PopAsync(false);
        }

        /// <summary>Closes the page: off the popup stack, off its NavigationPage, or off the modal stack.</summary>
        private async Task GoBack(INavigationParameters parameters)
        {
            var page = FromPage ?? throw new InvalidOperationException("No page is shown.");
            var backParameters = NavigationParameters.For(NavigationMode.Back, parameters);
            var leaving = PageLifecycle.TopPage();
            Page removed;

            if (page is PopupPage popup && PopupNavigation.Instance.PopupStack.Contains(popup))
            {
                await PopupNavigation.Instance.RemovePageAsync(popup);
                removed = popup;
            }
            else if (page.Parent is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1
                     && navigation.Navigation.NavigationStack[0] != page)
            {
                await RemoveFromNavigationPage(navigation, new List<Page> { page });
                removed = page;
            }
            else
            {
                var root = page;
                while (root.Parent is Page parent) root = parent;
                var modals = Application.Current?.MainPage?.Navigation.ModalStack;
                if (modals == null || !modals.Contains(root))
                    throw new InvalidOperationException("There is no page to go back to.");
                if (modals[modals.Count - 1] != root)
                    throw new InvalidOperationException("The page's modal is not the top one.");
                removed = await PopModal();
            }

            PageLifecycle.NavigatedFrom(leaving, backParameters);
            PageLifecycle.NavigatedTo(PageLifecycle.TopPage(), backParameters);
            PageLifecycle.Destroy(removed);
        }

        private async Task ClearPopups(INavigationParameters parameters)
        {
            var popups = PopupNavigation.Instance.PopupStack.ToList();
            if (popups.Count == 0) return;
            var backParameters = NavigationParameters.For(NavigationMode.Back, parameters);
            var leaving = PageLifecycle.TopPage();
            await PopupNavigation.Instance.PopAllAsync();
            PageLifecycle.NavigatedFrom(leaving, backParameters);
            PageLifecycle.NavigatedTo(PageLifecycle.TopPage(), backParameters);
            foreach (var popup in popups.AsEnumerable().Reverse())
                PageLifecycle.Destroy(popup);
        }

        // ---- tabs and path ----

        private void SelectTab(string name)
        {
            var page = FromPage;
            while (page != null && !(page is TabbedPage))
                page = page.Parent as Page;
            var tabbed = page as TabbedPage ?? throw new InvalidOperationException("The page is not in a TabbedPage.");
            var type = container.FindNavigation(name)?.PageType
                ?? throw new InvalidOperationException($"No page is registered for navigation as '{name}'.");
            var tab = tabbed.Children.FirstOrDefault(c => c.GetType() == type || (c is NavigationPage n && n.RootPage?.GetType() == type))
                ?? throw new InvalidOperationException($"No tab shows '{name}'.");
            tabbed.CurrentPage = tab;
        }

        internal string UriPath()
        {
            var names = new List<string>();
            void Walk(Page page)
            {
                if (page == null) return;
                names.Add(container.NavigationName(page.GetType()));
                if (page is NavigationPage navigation)
                    foreach (var inner in navigation.Navigation.NavigationStack) Walk(inner);
                else if (page is TabbedPage tabbed)
                    Walk(tabbed.CurrentPage);
            }

            var main = Application.Current?.MainPage;
            Walk(main);
            if (main != null)
                foreach (var modal in main.Navigation.ModalStack) Walk(modal);
            return "/" + string.Join("/", names);
        }
    }
}
