// Stand-in for Xamarin.Essentials' app storage location: the folder where this desktop stand-in keeps device state.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class DataFolder
    {
        // RALTELIX_DATA_DIR, when set, replaces <LocalApplicationData>/RalteLix (tests and hosts use a fresh folder).
        public static string Path
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("RALTELIX_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalteLix");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
