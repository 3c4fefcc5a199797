// Stand-in for Prism's IDestructible (Prism.Navigation): told when its page is removed for good.
namespace Prism.Navigation
{
    public interface IDestructible
    {
        void Destroy();
    }
}
