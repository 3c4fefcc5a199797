// Stand-in for Prism's IPlatformInitializer (Prism): lets the platform head register its own services before the app's.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
