using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public static class PinConstants
    {
        /// <summary>
        /// A string converts implicitly to a file ImageSource. These therefore name bundled image
        /// files, not embedded resources.
        /// </summary>
        public static ImageSource HISTORIC_GROUND_PIN = "historic_pin.png";
        public static ImageSource CURRENT_GROUND_PIN = "current_pin.png";
    }
}
