using Xamarin.Forms;

namespace RalteLix.Utilities
{
    /// <summary>
    /// A page that shows a CollectionView that its view model can scroll.
    /// </summary>
    public interface IHasCollectionView
    {
        CollectionView CollectionView { get; }
    }
}
