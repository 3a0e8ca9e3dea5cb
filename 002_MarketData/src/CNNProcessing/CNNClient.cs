/*
 * Sends requests to an HTTP prediction service through one shared HttpClient and blocks on each
 * call with .Result. Ping reports whether the service answers and turns every error into false.
 * Predict and ProcessImage both go through Post, which labels the body as image/jpeg and throws on
 * a non-success status, then read the reply as text or as bytes.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MarketData.CNNProcessing
{
    /// <summary>
    /// Client of the prediction service: GET ping, POST a JPG to predict/{model} (text reply) or to processimage (JPG reply).
    /// </summary>
    public class CNNClient
    {
        public enum Model { RNN, resnet50_20241024_270 }

        private readonly HttpClient httpClient = new HttpClient();
        private readonly string baseUrl;

        public CNNClient(string baseUrl)
        {
            // A base ending in '/' would otherwise give URLs such as base//ping.
            this.baseUrl = baseUrl.TrimEnd('/');
        }

        public bool Ping()
        {
            try
            {
                return httpClient.GetAsync(baseUrl + "/ping").Result.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Ping of {0} failed: {1}", baseUrl, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns the service's reply text, a score in "[[...]]" then "-->" then a class in "[[...]]".
        /// </summary>
        public string Predict(Model model, Stream stream)
        {
            HttpResponseMessage response = Post(baseUrl + "/predict/" + model.ToString(), stream);
            return response.Content.ReadAsStringAsync().Result;
        }

        public Stream ProcessImage(Stream stream)
        {
            HttpResponseMessage response = Post(baseUrl + "/processimage", stream);
            // The reply is copied into memory, so the returned stream starts at position 0 and
            // does not depend on the response.
            MemoryStream imageStream = new MemoryStream(response.Content.ReadAsByteArrayAsync().Result);
            return imageStream;
        }

        private HttpResponseMessage Post(string url, Stream stream)
        {
            StreamContent content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
            // Throws HttpRequestException on a non-2xx reply; unlike Ping, the callers do not
            // catch it.
            response.EnsureSuccessStatusCode();
            return response;
        }
    }
}
