// Stand-in for Prism's Unity container adapter (Prism.Unity.Forms): IContainerRegistry/IContainerProvider over a Unity container, plus the navigation key table.
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Ioc
{
    internal sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        internal sealed class NavigationEntry
        {
            public Type PageType;
            public Type ViewModelType;
        }

        private readonly Dictionary<string, NavigationEntry> navigation = new Dictionary<string, NavigationEntry>();

        public UnityContainerExtension(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>()
        {
            Container.RegisterSingleton<T>();
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            Container.RegisterInstance(instance);
            return this;
        }

        public bool IsRegistered<T>() => Container.IsRegistered<T>();

        /// <summary>
        /// The page is recorded only in this object's key table and nothing is registered in the
        /// Unity container, whereas Prism also registers the page type under the name there.
        /// </summary>
        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            navigation[name ?? typeof(TView).Name] = new NavigationEntry { PageType = typeof(TView) };
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class
        {
            navigation[name ?? typeof(TView).Name] = new NavigationEntry { PageType = typeof(TView), ViewModelType = typeof(TViewModel) };
            return this;
        }

        public object Resolve(Type type) => Container.Resolve(type);

        public T Resolve<T>() => Container.Resolve<T>();

        internal NavigationEntry FindNavigation(string name)
            => navigation.TryGetValue(name, out var entry) ? entry : null;

        /// <summary>The key a page type was registered under, or its class name.</summary>
        internal string NavigationName(Type pageType)
        {
            foreach (var pair in navigation)
                if (pair.Value.PageType == pageType) return pair.Key;
            return pageType.Name;
        }

        /// <summary>Resolves a view model whose INavigationService is the given page-bound one.</summary>
        internal object ResolveViewModel(Type viewModelType, INavigationService navigationService)
            => Container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), navigationService));
    }
}
