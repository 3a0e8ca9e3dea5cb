/*
 * Adds an Access-Control-Allow-Origin header of * to each response after the rest of the pipeline
 * has produced it, letting browser pages from any origin read it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MarketDataServer.Handlers
{
    public class CustomHeaderHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {

            return base.SendAsync(request, cancellationToken)
                .ContinueWith(task =>
                {
                    // A failed inner task makes Result throw, so no header is added in that case.
                    var response = task.Result;
                    response.Headers.Add("Access-Control-Allow-Origin", "*");
                    return response;
                });
        }
    }
}
