// Stand-in for App Center Analytics (Microsoft.AppCenter.Analytics): TrackEvent records and prints the event.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Telemetry.Write($"[analytics] {name}{Telemetry.Format(properties)}");
        }
    }
}
