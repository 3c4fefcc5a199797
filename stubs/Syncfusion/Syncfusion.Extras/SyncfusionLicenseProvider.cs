// Stand-in for Syncfusion's license registration (Syncfusion.Licensing): RegisterLicense keeps the key it is given and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static string _key;

        /// <summary>Keeps the key; the stand-in controls have nothing to unlock.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            _key = licenseKey;
        }
    }
}
