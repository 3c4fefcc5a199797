// Stand-in for the record a phone leaves when the app hands work to another app (browser, share sheet, mail, SMS, dialer): printed and kept for tests.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials.Testing
{
    public static class DeviceActions
    {
        static readonly List<string> entries = new List<string>();

        // One line per action, e.g. "[browser] open https://…", oldest first.
        public static IReadOnlyList<string> Entries
        {
            get
            {
                lock (entries)
                    return entries.ToArray();
            }
        }

        public static void Clear()
        {
            lock (entries)
                entries.Clear();
        }

        internal static void Record(string line)
        {
            lock (entries)
                entries.Add(line);
            Console.Out.WriteLine(line);
        }
    }
}
