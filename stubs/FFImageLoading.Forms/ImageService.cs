// Stand-in for FFImageLoading's ImageService and Configuration (FFImageLoading, FFImageLoading.Config): keeps the configuration it is initialized with.
using FFImageLoading.Config;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        /// <summary>The configuration given to the last Initialize call (null before).</summary>
        public Configuration Config { get; private set; }

        public void Initialize(Configuration configuration)
        {
            Config = configuration;
        }
    }
}

namespace FFImageLoading.Config
{
    public enum VerbosityLevel
    {
        None,
        Info,
        Debug
    }

    public class Configuration
    {
        public VerbosityLevel VerbosityLevel { get; set; }

        /// <summary>Memory cache size in bytes.</summary>
        public int MemoryCacheLimit { get; set; }
    }
}
