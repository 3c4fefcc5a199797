// Stand-in for FFImageLoading's ITransformation (FFImageLoading.Work): the contract of an image transformation kept in CachedImage.Transformations.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        /// <summary>Describes the transformation and its settings, e.g. "Circle(2, #393939)".</summary>
        string Key { get; }
    }
}
