using Xamarin.Forms;

namespace RalteLix.Utilities
{
    /// <summary>
    /// A page with a container that its view model puts a map in.
    /// </summary>
    public interface IHasMap
    {
        Grid MapContainer { get; }
    }
}
