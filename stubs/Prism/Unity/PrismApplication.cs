// Stand-in for Prism's PrismApplication (Prism.Unity.Forms): builds the Unity container, runs the registrations, then the app's OnInitialized.
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Unity;
using Xamarin.Forms;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerExtension container;

        protected PrismApplication() : this(null)
        {
        }

        /// <summary>Registers the built-in services, then the platform's and the app's types, then calls OnInitialized.</summary>
        protected PrismApplication(IPlatformInitializer initializer)
        {
            container = new UnityContainerExtension(new UnityContainer());
            container.RegisterInstance<IContainerProvider>(container);
            container.RegisterInstance<IContainerRegistry>(container);
            container.Container.RegisterFactory<INavigationService>(_ => new PageNavigationService(container));
            container.RegisterInstance<IPageDialogService>(new PageDialogService());
            container.RegisterInstance<IPopupNavigation>(PopupNavigation.Instance);
            container.RegisterForNavigation<NavigationPage>(nameof(NavigationPage));

            initializer?.RegisterTypes(container);
            RegisterTypes(container);

            NavigationService = new PageNavigationService(container);
            OnInitialized();
        }

        public IContainerProvider Container => container;

        /// <summary>
        /// Navigates from the page on top of the screen (popup, modal, or the main page's current page).
        /// Its GoBackAsync() is what a phone's back button does.
        /// </summary>
        public INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
