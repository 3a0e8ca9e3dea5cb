// Stand-in for System.Web.Http.SelfHost (package Microsoft.AspNet.WebApi.SelfHost, not served here):
// HttpSelfHostConfiguration and HttpSelfHostServer with the members Program calls, over HttpListener.
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    /// <summary>An HttpConfiguration that carries the address the server listens on.</summary>
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(Uri baseAddress)
        {
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; private set; }
    }

    /// <summary>Web API's HttpServer fed by an HttpListener: each request goes through SendAsync and the response is written back.</summary>
    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpListener listener = new HttpListener();

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration) : base(configuration)
        {
            listener.Prefixes.Add(configuration.BaseAddress.ToString());
        }

        /// <summary>
        /// Returns an already finished task as soon as HttpListener starts. The real
        /// HttpSelfHostServer opens a WCF channel listener asynchronously.
        /// </summary>
        public Task OpenAsync()
        {
            listener.Start();
            Task.Run(() => Listen());
            return Task.FromResult(true);
        }

        public Task CloseAsync()
        {
            listener.Stop();
            return Task.FromResult(true);
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var answer = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest listenerRequest = context.Request;
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url);
                if (listenerRequest.HasEntityBody)
                {
                    request.Content = new StreamContent(listenerRequest.InputStream);
                    if (listenerRequest.ContentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", listenerRequest.ContentType);
                }
                // Content headers such as Content-Length are refused on request headers and
                // dropped; the real host keeps them on the request content.
                foreach (string name in listenerRequest.Headers.AllKeys)
                    request.Headers.TryAddWithoutValidation(name, listenerRequest.Headers.GetValues(name));

                HttpResponseMessage response = await SendAsync(request, CancellationToken.None);
                context.Response.StatusCode = (int)response.StatusCode;
                foreach (var header in response.Headers)
                    context.Response.Headers.Add(header.Key, string.Join(",", header.Value));
                if (response.Content != null)
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (response.Content.Headers.ContentType != null) context.Response.ContentType = response.Content.Headers.ContentType.ToString();
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
