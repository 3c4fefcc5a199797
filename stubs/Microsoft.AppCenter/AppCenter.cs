// Stand-in for App Center's SDK entry point (Microsoft.AppCenter): Start records which services were started; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<Type> started = new List<Type>();

        public static bool Configured { get; private set; }

        public static IReadOnlyList<Type> StartedServices
        {
            get
            {
                lock (started)
                    return started.ToArray();
            }
        }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
            {
                Configured = true;
                foreach (var service in services ?? Array.Empty<Type>())
                    if (!started.Contains(service))
                        started.Add(service);
            }
            Telemetry.Write($"[appcenter] start {string.Join(", ", services?.Select(s => s.Name) ?? Enumerable.Empty<string>())}");
        }
    }

    // The record kept by the stand-in, readable by tests; printed on standard error so it does not mix with a host's screen text.
    public static class Telemetry
    {
        static readonly List<string> lines = new List<string>();

        public static IReadOnlyList<string> Lines
        {
            get
            {
                lock (lines)
                    return lines.ToArray();
            }
        }

        public static void Clear()
        {
            lock (lines)
                lines.Clear();
        }

        internal static void Write(string line)
        {
            lock (lines)
                lines.Add(line);
            Console.Error.WriteLine(line);
        }

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
    }
}
