// Stand-in for Prism's NavigationMode (Prism.Navigation): whether a page is reached by a new navigation or by going back to it.
namespace Prism.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
    }
}
