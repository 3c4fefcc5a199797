using Xamarin.Forms;

namespace RalteLix.Utilities
{
    /// <summary>
    /// A page with an area that can be captured as an image.
    /// </summary>
    public interface IHasSnapshotArea
    {
        VisualElement VisualElement { get; }
    }
}
