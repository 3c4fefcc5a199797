/*
 * Map colours for grounds: historic and current tints are both blue, and unvisited grounds are
 * red.
 */
using Xamarin.Forms;

namespace RalteLix.Utilities
{
    public static class ColourConstants
    {
        public static Color HISTORIC_GROUND_TINT = Color.Blue;
        public static Color UNVISITED_GROUND = Color.Red;
        public static Color CURRENT_GROUND_TINT = Color.Blue;
    }
}
