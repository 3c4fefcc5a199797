namespace RalteLix.Common.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Logs an exception asynchronously, along with extra string key and value pairs that go with
    /// it.
    /// </summary>
    public interface ILogger
    {
        Task LogException(Exception e, Dictionary<string, string> additionalData);
    }
}
