using Xamarin.Forms;

namespace RalteLix.Views
{
    /// <summary>
    /// The base page of DamAddPage, FeedingsPage and the feed add-on pages.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
    }
}
