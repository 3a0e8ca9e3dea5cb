/*
 * Exercises HttpNetRequest against a short-lived HttpListener on a local port. ServeOnce answers
 * one request with a chosen status and a gzip-compressed body, then stops the listener. Each test
 * awaits the returned task after its request, so the server side has finished before the asserts.
 * A port found free and left unbound gives a refused connection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MarketData.Integration;
using Xunit;

namespace MarketData.Tests
{
    public class HelperTests
    {
        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener stops at once, so only the
            // number is kept.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Answers one request on a local port with the given status and gzip-encoded body.
        private static string ServeOnce(HttpStatusCode status, string body, out Task served)
        {
            string prefix = "http://localhost:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            // The listener is already accepting before the URL is returned, so the request that
            // follows finds it.
            listener.Start();
            served = listener.GetContextAsync().ContinueWith(task =>
            {
                HttpListenerResponse response = task.Result.Response;
                response.StatusCode = (int)status;
                response.AddHeader("Content-Encoding", "gzip");
                MemoryStream buffer = new MemoryStream();
                // The GZipStream is disposed before ToArray so its final block is flushed into
                // buffer.
                using (GZipStream gzip = new GZipStream(buffer, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // Sending the whole array closes the response; stopping the listener afterwards
                // limits it to this one request.
                response.Close(buffer.ToArray(), false);
                listener.Stop();
            });
            // The registered prefix covers any path beneath it, so api/quote reaches the same
            // listener.
            return prefix + "api/quote";
        }

        [Fact]
        public async Task GetRequestReturnsTheDecodedBody()
        {
            string url = ServeOnce(HttpStatusCode.OK, "{\"data\":1}", out Task served);
            HttpNetResponse response = HttpNetRequest.GetRequest(url);
            // Awaiting here also surfaces any exception thrown inside the server continuation.
            await served;
            Assert.True(response.Success);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{\"data\":1}", response.ResponseString);
        }

        [Fact]
        public async Task FailedRequestsComeBackUnsuccessful()
        {
            // Nothing listens on this port, so the connection fails, with an error message and no
            // body.
            HttpNetResponse refused = HttpNetRequest.GetRequestNoEncoding("http://localhost:" + FreePort() + "/");
            Assert.False(refused.Success);
            Assert.NotNull(refused.ErrorMessage);
            Assert.Null(refused.ResponseString);

            string url = ServeOnce(HttpStatusCode.NotFound, "missing", out Task served);
            HttpNetResponse notFound = HttpNetRequest.GetRequestNoEncodingV4(url);
            await served;
            Assert.False(notFound.Success);
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.True(notFound.IsNetErrorResponse);
        }
    }
}
