// Stand-in for Prism's IContainerRegistry (Prism.Ioc): the registrations an app makes in RegisterTypes, including its navigation keys.
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterInstance<T>(T instance);

        bool IsRegistered<T>();

        /// <summary>Navigation key (default: the class name) for a page that keeps its own BindingContext.</summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;

        /// <summary>Navigation key (default: the page's class name) for a page whose BindingContext is TViewModel, resolved from the container.</summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class;
    }
}
