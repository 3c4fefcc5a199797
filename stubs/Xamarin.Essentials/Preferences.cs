// Stand-in for Xamarin.Essentials' Preferences: key/value stores kept in a JSON file in the data folder, so they survive restarts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only string, bool and DateTime values and Clear are offered here; the library's Preferences
    /// also stores int, long, double and float and has ContainsKey and Remove.
    /// </summary>
    public static class Preferences
    {
        const string DefaultStore = "";
        static readonly object gate = new object();

        static string FilePath => Path.Combine(DataFolder.Path, "preferences.json");

        public static string Get(string key, string defaultValue) => Read(key, DefaultStore) ?? defaultValue;

        public static bool Get(string key, bool defaultValue, string sharedName)
        {
            var s = Read(key, sharedName);
            return s == null ? defaultValue : bool.Parse(s);
        }

        public static DateTime Get(string key, DateTime defaultValue, string sharedName)
        {
            var s = Read(key, sharedName);
            return s == null ? defaultValue : DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public static void Set(string key, string value) => Write(key, value, DefaultStore);

        public static void Set(string key, bool value, string sharedName) => Write(key, value.ToString(CultureInfo.InvariantCulture), sharedName);

        /// <summary>
        /// Kept as an ISO 8601 round-trip string, with its Kind, where the library stores the long
        /// from DateTime.ToBinary.
        /// </summary>
        public static void Set(string key, DateTime value, string sharedName) => Write(key, value.ToString("o", CultureInfo.InvariantCulture), sharedName);

        public static void Clear() => Clear(DefaultStore);

        public static void Clear(string sharedName)
        {
            lock (gate)
            {
                var all = Load();
                if (all.Remove(sharedName ?? DefaultStore))
                    Save(all);
            }
        }

        static string Read(string key, string sharedName)
        {
            lock (gate)
            {
                var all = Load();
                return all.TryGetValue(sharedName ?? DefaultStore, out var store) && store.TryGetValue(key, out var value) ? value : null;
            }
        }

        // Setting null removes the key, as on the device.
        static void Write(string key, string value, string sharedName)
        {
            lock (gate)
            {
                var all = Load();
                var name = sharedName ?? DefaultStore;
                if (!all.TryGetValue(name, out var store))
                    all[name] = store = new Dictionary<string, string>();
                if (value == null)
                    store.Remove(key);
                else
                    store[key] = value;
                Save(all);
            }
        }

        static Dictionary<string, Dictionary<string, string>> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, Dictionary<string, string>>();
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                ?? new Dictionary<string, Dictionary<string, string>>();
        }

        static void Save(Dictionary<string, Dictionary<string, string>> all)
        {
            var path = FilePath;
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(all, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }
    }
}
