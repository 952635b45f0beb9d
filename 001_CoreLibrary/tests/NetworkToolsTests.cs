/*
 * xUnit tests for NetworkTools against EchoServer, a local HttpListener whose reply echoes the
 * request back, so each assertion reads what the client actually sent. The reply holds method and
 * path, user agent, cookie header, content type and body, separated by '|'. The tests check that
 * downloads go direct and that cookies the server sets are kept in a CookieContainer and sent
 * again. They also check that a direct call that fails is logged to log.txt and answered through
 * WebRequest.DefaultWebProxy.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

// The tests share the log file, the default proxy and VisualLogger's form, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreLibrary.Tests
{
    /// <summary>
    /// A local HTTP server that answers every request with the request's own method, path,
    /// user agent, cookie header and body, and sets the cookie "session".
    /// </summary>
    public sealed class EchoServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        public string LastRawUrl;

        public EchoServer()
        {
            // Next(20000) gives 0 to 19999, so the port is 20000 to 39999; a port already taken
            // makes Start throw.
            int port = 20000 + new Random().Next(20000);
            Url = "http://127.0.0.1:" + port + "/";
            // The '+' host accepts any Host header, which lets the server act as a proxy for a
            // request addressed to another host.
            _listener.Prefixes.Add("http://+:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Close in Dispose makes GetContext throw, and that ends the loop and the thread.
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                // A request sent through a proxy carries the absolute URL here; a direct one
                // carries only the path.
                LastRawUrl = ctx.Request.RawUrl;
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                // For example "GET /second||session=abc||": a missing header leaves its field
                // empty.
                string text = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + "|" + ctx.Request.UserAgent + "|"
                    + ctx.Request.Headers["Cookie"] + "|" + ctx.Request.ContentType + "|" + body;
                // Every reply sets session=abc, so a container filled by one request has a cookie
                // to send with the next.
                ctx.Response.Headers.Add("Set-Cookie", "session=abc; path=/");
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class NetworkToolsTests
    {
        [Fact]
        public void DownloadsGoDirectAndReturnTheBody()
        {
            using (var server = new EchoServer())
            {
                Assert.StartsWith("GET /text|", NetworkTools.DownloadString(server.Url + "text"));
                using (var stream = NetworkTools.DownloadStream(server.Url + "stream", "agent/1"))
                {
                    Assert.StartsWith("GET /stream|agent/1|", Encoding.UTF8.GetString(stream.ToArray()));
                }
                string file = Path.GetTempFileName();
                NetworkTools.DownloadFile(server.Url + "file", file);
                Assert.StartsWith("GET /file|", File.ReadAllText(file));
                // LastRawUrl is the last request, the file download; no scheme in it means the
                // request did not go through a proxy.
                Assert.DoesNotContain("http://", server.LastRawUrl);
            }
        }

        [Fact]
        public void WebClientExKeepsCookiesAcrossDownloads()
        {
            using (var server = new EchoServer())
            {
                var cookies = new CookieContainer();
                string file = Path.GetTempFileName();
                NetworkTools.DownloadFile(server.Url + "first", file, cookies);
                Assert.Equal("abc", cookies.GetCookies(new Uri(server.Url))["session"].Value);
                NetworkTools.DownloadFile(server.Url + "second", file, cookies);
                // The empty second field is the absent user agent; the third is the cookie kept
                // from the first download.
                Assert.StartsWith("GET /second||session=abc|", File.ReadAllText(file));
            }
        }

        [Fact]
        public void HttpPostReplacesANullContainerAndHandsItBack()
        {
            using (var server = new EchoServer())
            {
                CookieContainer cookies = null;
                string res = NetworkTools.HttpPost(server.Url + "form", "a=1&b=2", ref cookies, "agent/2");
                // The first call has no container, so no cookie is sent; HttpPost posts as
                // form-urlencoded.
                Assert.Equal("POST /form|agent/2||application/x-www-form-urlencoded|a=1&b=2", res);
                Assert.NotNull(cookies);
                Assert.StartsWith("GET /page||session=abc|", NetworkTools.HttpGet(server.Url + "page", ref cookies, null));
                Assert.EndsWith("|text/json|{\"x\":1}", NetworkTools.HttpPostJson(server.Url + "json", "{\"x\":1}"));
                Assert.Contains("|session=abc|", NetworkTools.HttpPostJson(server.Url + "json", "{}", ref cookies));
            }
        }

        [Fact]
        public void AFailedDirectCallIsLoggedAndRetriedOnceThroughTheDefaultProxy()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            // DefaultWebProxy is shared by the whole process, so it is restored in finally.
            IWebProxy saved = WebRequest.DefaultWebProxy;
            using (var proxy = new EchoServer())
            {
                try
                {
                    WebRequest.DefaultWebProxy = new WebProxy(proxy.Url);
                    // Only the log text written after this point is checked, so older lines cannot
                    // satisfy the assertion.
                    long before = File.Exists(log) ? new FileInfo(log).Length : 0;
                    CookieContainer cookies = null;
                    // The .invalid domain never resolves, so the direct call must fail.
                    Assert.StartsWith("GET /via-proxy|", NetworkTools.HttpGet("http://unreachable.invalid/via-proxy", ref cookies));
                    // The proxy received the absolute URL, which shows the answer came through it.
                    Assert.Equal("http://unreachable.invalid/via-proxy", proxy.LastRawUrl);
                    string added = File.ReadAllText(log).Substring((int)before);
                    Assert.Contains("WebException", added);
                }
                finally
                {
                    WebRequest.DefaultWebProxy = saved;
                }
                // With the proxy restored and no server behind the name, the failure reaches the
                // caller as WebException.
                Assert.Throws<WebException>(() => NetworkTools.DownloadString("http://unreachable.invalid/"));
            }
        }
    }
}
