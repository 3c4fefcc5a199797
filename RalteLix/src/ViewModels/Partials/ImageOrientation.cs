/*
 * Lists the two orientations an image can have.
 */
namespace RalteLix.ViewModels.Partials
{
    public enum ImageOrientation
    {
        Portrait,
        Landscape,
    }
}
