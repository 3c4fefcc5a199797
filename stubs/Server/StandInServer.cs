// Stand-in for the app's REST backend: starts in-process on 127.0.0.1 (a free port), routes /api/... to the handlers and serves uploaded media under /media/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RalteLix.Common.Communication;

namespace RalteLix.Server
{
    /// <summary>Starts a stand-in backend with its own in-memory state.</summary>
    public static class StandInServer
    {
        /// <summary>
        /// Starts a server on 127.0.0.1 at a free port. seedFile is the reference-data file; null
        /// means seed.json beside this assembly (or the copy embedded in it).
        /// </summary>
        public static StandInServerHandle Start(string seedFile = null)
        {
            var api = new Api(Seed.Load(seedFile));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 0));

            var app = builder.Build();
            app.Run(api.Handle);
            app.StartAsync().GetAwaiter().GetResult();

            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            var port = new Uri(address).Port;
            api.RootUrl = $"http://127.0.0.1:{port}/";
            return new StandInServerHandle(app, api);
        }
    }

    /// <summary>A running stand-in server: its URLs, the codes it sent, and Stop.</summary>
    public sealed class StandInServerHandle : IDisposable
    {
        private readonly WebApplication _app;
        private readonly Api _api;
        private bool _stopped;

        internal StandInServerHandle(WebApplication app, Api api)
        {
            _app = app;
            _api = api;
        }

        /// <summary>The API base the ApiClient takes, e.g. http://127.0.0.1:5123/api/</summary>
        public string BaseUrl => _api.RootUrl + "api/";

        /// <summary>http://127.0.0.1:port/</summary>
        public string RootUrl => _api.RootUrl;

        /// <summary>Base of served media, without a trailing slash: {MediaUrl}/{folder}/{id}.</summary>
        public string MediaUrl => _api.RootUrl + "media";

        /// <summary>The last verification code issued to an email address or telephone number, or null.</summary>
        public string LastCodeFor(string emailOrTel)
        {
            lock (_api) return _api.LastCodeFor(emailOrTel);
        }

        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void Dispose() => Stop();
    }

    /// <summary>Keeps the embedded host from taking over Ctrl+C or printing start-up lines.</summary>
    internal sealed class QuietLifetime : IHostLifetime
    {
        /// <summary>
        /// Both methods return a completed task at once, so this host neither hooks Ctrl+C and
        /// process-exit signals nor logs start and stop messages; ASP.NET Core's default
        /// ConsoleLifetime does both from WaitForStartAsync.
        /// </summary>
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>An answer with a non-200 envelope status.</summary>
    internal sealed class ApiError : Exception
    {
        public int Code { get; }
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>One request, as the handlers see it.</summary>
    internal sealed class Req
    {
        public IQueryCollection Query;
        public string Body;
        public byte[] File;
        public string FileName;
        public string PathArg;
        public int Me;

        public string S(string name)
        {
            var v = Query[name];
            return v.Count == 0 ? null : v[0];
        }

        public int I(string name, int def = 0) => int.TryParse(S(name), out var v) ? v : def;

        public bool B(string name, bool def = false) => bool.TryParse(S(name), out var v) ? v : def;

        public Guid G(string name) => Guid.TryParse(S(name), out var v) ? v : Guid.Empty;

        /// <summary>Reads a double sent with either a dot or a comma as decimal separator.</summary>
        public double D(string name)
        {
            var s = (S(name) ?? "0").Replace(',', '.');
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        public T Json<T>()
        {
            if (string.IsNullOrWhiteSpace(Body)) throw new ApiError(400, "A JSON body is required");
            return JsonConvert.DeserializeObject<T>(Body);
        }
    }

    internal sealed class Route
    {
        public Func<Req, object> Fn;
        public bool Public;
    }

    internal partial class Api
    {
        public string RootUrl;
        private readonly Dictionary<string, Route> _routes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);

        private static readonly JsonSerializerSettings OutSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        public Api(Seed seed)
        {
            LoadSeed(seed);
            MapAuth();
            MapReference();
            MapVisits();
            MapSocial();
            MapStats();
        }

        private void Map(string path, Func<Req, object> fn, bool isPublic = false)
        {
            _routes[path] = new Route { Fn = fn, Public = isPublic };
        }

        public async Task Handle(HttpContext ctx)
        {
            var segments = (ctx.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);

            if (segments.Length >= 2 && segments[0].Equals("media", StringComparison.OrdinalIgnoreCase))
            {
                await ServeMedia(ctx, segments[segments.Length - 1]);
                return;
            }

            if (segments.Length < 2 || !segments[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            {
                await Write(ctx, 404, new ApiResponse { StatusCode = 404, ErrorMessage = "Not found" });
                return;
            }

            var req = new Req { Query = ctx.Request.Query };
            var key = string.Join("/", segments.Skip(1));
            if (segments.Length == 3 && segments[1].Equals("profile", StringComparison.OrdinalIgnoreCase))
            {
                key = "profile";
                req.PathArg = segments[2];
            }

            if (!_routes.TryGetValue(key, out var route))
            {
                await Write(ctx, 404, new ApiResponse { StatusCode = 404, ErrorMessage = $"No endpoint {key}" });
                return;
            }

            if (ctx.Request.HasFormContentType)
            {
                var form = await ctx.Request.ReadFormAsync();
                var file = form.Files.FirstOrDefault();
                if (file != null)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    req.File = ms.ToArray();
                    req.FileName = file.FileName;
                }
            }
            else
            {
                using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
                req.Body = await reader.ReadToEndAsync();
            }

            string token = ctx.Request.Headers["AuthCode"].FirstOrDefault();
            var envelope = new ApiResponse { StatusCode = 200 };
            lock (this)
            {
                req.Me = UserIdForToken(token);
                if (!route.Public && req.Me == 0)
                {
                    envelope = new ApiResponse { StatusCode = 401, ErrorMessage = "Unauthorized" };
                }
                else
                {
                    try
                    {
                        envelope.Result = route.Fn(req);
                    }
                    catch (ApiError e)
                    {
                        envelope = new ApiResponse { StatusCode = e.Code, ErrorMessage = e.Message };
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"[server] {key} failed: {e}");
                        envelope = new ApiResponse { StatusCode = 500, ErrorMessage = e.Message };
                    }
                }
            }

            await Write(ctx, envelope.StatusCode == 401 || envelope.StatusCode == 500 ? envelope.StatusCode : 200, envelope);
        }

        private static async Task Write(HttpContext ctx, int httpStatus, ApiResponse envelope)
        {
            ctx.Response.StatusCode = httpStatus;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(JsonConvert.SerializeObject(envelope, OutSettings));
        }

        private async Task ServeMedia(HttpContext ctx, string id)
        {
            Media m;
            lock (this) _media.TryGetValue(id, out m);
            if (m == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentType = m.ContentType;
            await ctx.Response.Body.WriteAsync(m.Bytes);
        }
    }
}
