// Stand-in for App Center Crashes (Microsoft.AppCenter.Crashes): TrackError records and prints the handled exception.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Telemetry.Write($"[crashes] {exception?.GetType().Name}: {exception?.Message}{Telemetry.Format(properties)}");
        }
    }
}
