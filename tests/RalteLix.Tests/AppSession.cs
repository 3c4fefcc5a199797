using System;
using System.IO;
using Newtonsoft.Json;
using RalteLix.Common.Authentication;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Server;
using Xamarin.Essentials;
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

        /// <summary>
        /// Registers a member on the server (by email, with the code the server sends) and stores
        /// them as the phone's signed-in user, as a finished sign-in leaves them. Returns the user.
        /// </summary>
        public User Register(string name, string email, bool storeAsSignedIn = true, string telephone = null)
        {
            var client = new ApiClient(Server.BaseUrl, null, null, null, null, new Session(), null);
            client.RegisterStepOne(name, email, telephone, "GB", true).GetAwaiter().GetResult();
            var response = client.RegisterStepTwo(name, email, telephone, "GB", Server.LastCodeFor(email), true, "1.0.0", ClientTypes.Android).GetAwaiter().GetResult();
            if (storeAsSignedIn)
            {
                Preferences.Set("AuthCode", response.AuthorisationToken);
                Preferences.Set("UserInfo", JsonConvert.SerializeObject(response.User));
            }

            return response.User;
        }

        private class Session : ISessionManager { public string AuthToken { get; set; } }

        public T Resolve<T>() => Host.OnLoop(() => ((App)Host.App).Container.Resolve<T>());

        public void Dispose()
        {
            Host?.Dispose();
            Server.Dispose();
        }
    }
}
