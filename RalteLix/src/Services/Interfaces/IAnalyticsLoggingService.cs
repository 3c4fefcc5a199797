/*
 * Declares one call that records a named event with string parameters.
 */
using System.Collections.Generic;

namespace RalteLix.Services.Interfaces
{
    public interface IAnalyticsLoggingService
    {
        void LogEvent(string name, Dictionary<string, string> parameters);
    }
}
