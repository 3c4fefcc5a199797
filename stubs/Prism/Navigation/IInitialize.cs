// Stand-in for Prism's IInitialize (Prism.Navigation): given the parameters once, when its page is created and before it shows.
namespace Prism.Navigation
{
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }
}
