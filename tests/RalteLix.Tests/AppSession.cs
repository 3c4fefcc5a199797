using System;
using System.IO;
using RalteLix.Server;
using RalteLix.StandIn.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalteLix.Tests
{
    /// <summary>
    /// The app as the phone starts it: a fresh stand-in server on loopback, an empty preferences
    /// folder, and the real App created and started through the host's platform stand-in.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public StandInServerHandle Server { get; }
        public HostSession Host { get; private set; }
        public string DataDir { get; }

        public AppSession(StandInServerHandle server = null, string dataDir = null)
        {
            Server = server ?? StandInServer.Start();
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("raltelix-test").FullName;
            Environment.SetEnvironmentVariable("RALTELIX_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("RALTELIX_API_BASE", Server.BaseUrl);
        }

        /// <summary>Starts the app and returns its first screen.</summary>
        public string Start()
        {
            Host = new HostSession(() => new App(null));
            return Host.Start();
        }

        /// <summary>Ends this run of the app, keeping the server and the stored preferences.</summary>
        public string Restart()
        {
            Host.Dispose();
            return Start();
        }

        public T Resolve<T>() => Host.OnLoop(() => ((App)Host.App).Container.Resolve<T>());

        public void Dispose()
        {
            Host?.Dispose();
            Server.Dispose();
        }
    }
}
