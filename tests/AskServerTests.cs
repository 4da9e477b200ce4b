/*
 * Checks AskServer's JSON requests against a one-shot local HTTP server. Serve answers a single
 * request with a fixed status and body, and hands back the body the client sent. Each test points
 * the static AskServer.BaseUrl at that server, and RunUntil from EngineTest runs frames until one
 * of the two callbacks has fired.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Velverix.Utilities;
using Xunit;

namespace Game.Tests
{
    public class AskServerTests : EngineTest
    {
        /// <summary>Answers one request on 127.0.0.1 with the given status and body; returns the request body.</summary>
        private static Task<string> Serve(int status, string body, out string baseUrl)
        {
            // Binding to port 0 makes the system pick a free port; the probe is stopped at once so
            // the HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener only accepts prefixes that end in a slash.
            baseUrl = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            return Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
                // The listener stops after its first request, so each Serve call answers exactly
                // one.
                listener.Stop();
                return request;
            });
        }

        [Fact]
        public async Task RequestJSONReturnsTheParsedDictionary()
        {
            string baseUrl;
            Task<string> server = Serve(200, "{\"team\":\"Reds\",\"wins\":3,\"rate\":0.5,\"tags\":[\"a\"]}", out baseUrl);
            AskServer.BaseUrl = baseUrl;
            Dictionary<string, object> reply = null;
            string error = null;

            AskServer.RequestJSON("api/stats", new Dictionary<string, object> { { "team", "Reds" } }, false, r => reply = r, e => error = e);

            Assert.True(RunUntil(() => reply != null || error != null));
            Assert.Null(error);
            Assert.Equal("Reds", reply["team"]);
            // Whole numbers come back as long, fractions as double and arrays as List<object>.
            Assert.Equal(3L, reply["wins"]);
            Assert.Equal(0.5, reply["rate"]);
            Assert.Equal(new List<object> { "a" }, reply["tags"]);
            // The server task is awaited last; its result is the raw request body, which must
            // carry the team field as team=Reds.
            Assert.Contains("team=Reds", await server);
        }

        [Fact]
        public void AnHttpErrorReachesOnError()
        {
            string baseUrl;
            // The server task is not awaited here; only the 500 status in the error text is
            // checked.
            Serve(500, "broken", out baseUrl);
            AskServer.BaseUrl = baseUrl;
            string error = null;

            AskServer.RequestJSONList("api/list", false, r => Assert.Fail("no reply expected"), e => error = e);

            Assert.True(RunUntil(() => error != null));
            Assert.Contains("500", error);
        }
    }
}
