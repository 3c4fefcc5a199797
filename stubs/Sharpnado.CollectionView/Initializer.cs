// Stand-in for Sharpnado's CollectionView initializer (Sharpnado.CollectionView): records the logging flags; there is no renderer to set up.
namespace Sharpnado.CollectionView
{
    public static class Initializer
    {
        public static bool IsInitialized { get; private set; }

        public static bool EnableLogging { get; private set; }

        public static bool EnableDebugLogging { get; private set; }

        public static void Initialize(bool enableLogging, bool enableDebugLogging)
        {
            EnableLogging = enableLogging;
            EnableDebugLogging = enableDebugLogging;
            IsInitialized = true;
        }
    }
}
