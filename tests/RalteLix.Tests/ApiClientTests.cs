/*
 * Runs ApiClient against an HttpListener on a free loopback port. A background loop answers every
 * request with whatever the status and body fields hold at that moment. Each test sets those
 * fields, then calls through a fresh client and checks how the caller receives the JSON envelope
 * of StatusCode, ErrorMessage and Result, or an HTTP 401. Dispose closes the listener, which ends
 * the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalteLix.Common.Communication;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>
    /// ApiClient against a loopback listener that answers each request with a fixed status and body.
    /// </summary>
    public class ApiClientTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        private int status = 200;
        private string body = "";

        public ApiClientTests()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so the
            // HttpListener can take that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = $"http://127.0.0.1:{port}/api/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // After Dispose closes the listener, GetContextAsync throws and the loop
                    // returns.
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    // Status and body are read per request, so a test that changes them between
                    // calls changes only the later answers.
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();

        private class Session : ISessionManager { public string AuthToken { get; set; } = "token"; }

        private class Unauthorized : IUnauthorizedHandler
        {
            public int Calls;
            public Task RaiseUserUnauthorized() { Interlocked.Increment(ref Calls); return Task.CompletedTask; }
        }

        /// <summary>
        /// Every client gets a Session whose token is "token"; the handler is passed through and
        /// may be null.
        /// </summary>
        private ApiClient Client(Unauthorized handler = null) =>
            new ApiClient(baseUrl, null, null, null, null, new Session(), handler);

        [Fact]
        public async Task ResultComesBackAsTheAskedType()
        {
            body = "{\"StatusCode\":200,\"ErrorMessage\":null,\"Result\":7}";
            Assert.Equal(7, await Client().UnseenNotifications(1));

            var id = Guid.NewGuid();
            body = "{\"StatusCode\":200,\"Result\":\"" + id + "\"}";
            Assert.Equal(id, await Client().AddFavourite(new RalteLix.Common.Models.Tx.Bookmark()));

            body = "{\"StatusCode\":200,\"Result\":{\"Id\":4,\"Name\":\"North\"}}";
            var region = await Client().Region(4);
            Assert.Equal("North", region.Name);

            body = "{\"StatusCode\":200,\"Result\":null}";
            // A null Result gives the type's default, here 0 for the unseen count.
            Assert.Equal(0, await Client().UnseenNotifications(1));
        }

        [Fact]
        public async Task EnvelopeErrorIsThrown()
        {
            body = "{\"StatusCode\":500,\"ErrorMessage\":\"ground not found\",\"Result\":null}";
            var get = await Assert.ThrowsAsync<Exception>(() => Client().Region(4));
            // For the GET call the envelope's message arrives as the inner exception, while for
            // the POST below it is part of the outer message.
            Assert.Equal("ground not found", get.InnerException.Message);

            var post = await Assert.ThrowsAsync<Exception>(() => Client().AddFavourite(new RalteLix.Common.Models.Tx.Bookmark()));
            Assert.Contains("ground not found", post.Message);
        }

        [Fact]
        public async Task Http401ReachesTheUnauthorizedHandler()
        {
            status = 401;
            var handler = new Unauthorized();
            Assert.Null(await Client(handler).Region(4));
            await Assert.ThrowsAsync<Exception>(() => Client(handler).AddFavourite(new RalteLix.Common.Models.Tx.Bookmark()));
            // Each 401 reaches the handler once: the GET returns null and the POST throws, so the
            // two calls give 2.
            Assert.Equal(2, handler.Calls);
        }
    }
}
