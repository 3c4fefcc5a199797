// Stand-in for Prism's IContainerProvider (Prism.Ioc): resolves registered services.
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }
}
