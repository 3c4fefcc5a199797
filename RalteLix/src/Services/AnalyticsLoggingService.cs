/*
 * Passes each named event and its string key-value parameters straight to AppCenter
 * Analytics.TrackEvent, with no filtering or batching of its own.
 */
using RalteLix.Services.Interfaces;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace RalteLix.Services
{
    /// <summary>
    /// Sends app events to AppCenter Analytics.
    /// </summary>
    public class AnalyticsLoggingService : IAnalyticsLoggingService
    {
        public void LogEvent(string name, Dictionary<string, string> parameters)
        {
            Analytics.TrackEvent(name, parameters);
        }
    }
}
