/*
 * Reports exceptions, with their key/value context, to App Center Crashes as handled errors. Any
 * exception thrown while reporting is swallowed, and the task returned is already complete.
 */
using RalteLix.Common.Communication;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services
{
    public class AppCenterLogger : ILogger
    {
        public Task LogException(Exception e, Dictionary<string, string> data)
        {
            try
            {
                Crashes.TrackError(e, data);
            }
            catch
            {
            }

            return Task.FromResult(true);
        }
    }
}
