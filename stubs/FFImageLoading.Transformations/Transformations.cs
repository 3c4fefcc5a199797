// Stand-in for FFImageLoading's transformations (FFImageLoading.Transformations): CircleTransformation and TintTransformation keep their settings; there are no pixels to change here.
using System.Globalization;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>Crops the image to a circle, with an optional border.</summary>
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "Circle({0}, {1})", BorderSize, BorderHexColor);

        public override string ToString() => Key;
    }

    /// <summary>Tints the image with a colour; with EnableSolidColor every opaque pixel takes that colour.</summary>
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "Tint({0}, solid={1})", HexColor, EnableSolidColor);

        public override string ToString() => Key;
    }
}
