// Stand-in for FFImageLoading's SvgCachedImage (FFImageLoading.Svg.Forms): a CachedImage whose sources may be .svg files; it keeps them as given.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
        /// <summary>Platform set-up call of the library; nothing to set up without a renderer.</summary>
        public static new void Init()
        {
        }
    }
}
