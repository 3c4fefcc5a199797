// Stand-in for Prism's INavigationAware (Prism.Navigation): told when its page is left and when it is shown.
namespace Prism.Navigation
{
    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }
}
