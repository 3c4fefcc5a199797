// Stand-in for Prism's ParametersBase (Prism.Common): an ordered key/value list (keys may repeat) read with type conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        /// <summary>Reads a query string such as "?a=1&amp;b=x"; the values stay strings.</summary>
        protected ParametersBase(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return;
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(at < 0 ? pair : pair.Substring(0, at));
                var value = at < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(at + 1).Replace('+', ' '));
                Add(key, value);
            }
        }

        /// <summary>The first value stored under the key, or null.</summary>
        public object this[string key]
        {
            get
            {
                foreach (var entry in entries)
                    if (entry.Key == key) return entry.Value;
                return null;
            }
        }

        public int Count => entries.Count;

        public IEnumerable<string> Keys => entries.Select(e => e.Key);

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);

        /// <summary>The first value under the key converted to T, or default(T) when missing or not convertible.</summary>
        public T GetValue<T>(string key)
        {
            // When the first value under the key cannot be converted to T, this stub returns
            // default(T), unlike Prism, which throws an InvalidCastException.
            foreach (var entry in entries)
                if (entry.Key == key)
                    return TryConvert(entry.Value, out T value) ? value : default;
            return default;
        }

        /// <summary>Every value stored under the key, converted to T.</summary>
        public IEnumerable<T> GetValues<T>(string key)
        {
            var values = new List<T>();
            foreach (var entry in entries)
                if (entry.Key == key && TryConvert(entry.Value, out T value))
                    values.Add(value);
            return values;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in entries)
                if (entry.Key == key)
                    return TryConvert(entry.Value, out value);
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static bool TryConvert<T>(object stored, out T value)
        {
            if (stored is T same)
            {
                value = same;
                return true;
            }

            value = default;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (stored == null)
                return !typeof(T).IsValueType || target != typeof(T);

            try
            {
                object converted;
                if (target.IsEnum)
                    converted = stored is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, stored);
                else if (target == typeof(Guid))
                    converted = Guid.Parse(stored.ToString());
                else if (target == typeof(string))
                    converted = Convert.ToString(stored, CultureInfo.InvariantCulture);
                else
                    converted = Convert.ChangeType(stored, target, CultureInfo.InvariantCulture);
                value = (T)converted;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
