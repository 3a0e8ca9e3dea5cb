using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MarketData.Integration
{
    public class HttpNetResponse
    : IDisposable
    {
        public enum TypeResponse { Stream, String };

        public string ResponseString { get; set; }

        /// <summary>
        /// Holds streamed responses. Dispose closes it and sets it to null.
        /// </summary>
        public MemoryStream ResponseStream { get; set; }

        public CookieCollection CookieCollection { get; set; }

        public HttpNetResponse()
        {
            Success = false;
        }

        /// <summary>
        /// Response from request.
        /// </summary>
        public HttpNetResponse(string responseString, string request, 
            HttpWebResponse webResponse, CookieCollection cookieCollection, bool success)
        {
            this.ResponseString = responseString;
            this.ResponseType = TypeResponse.String;
            this.Success = success;
            this.Request = request;
            this.CookieCollection = cookieCollection;

            if (webResponse != null)
                this.StatusCode = webResponse.StatusCode;
        }

        /// <summary>
        /// Response from request.
        /// </summary>
        public HttpNetResponse(string responseString, string request,
            HttpWebResponse webResponse, bool success)
        {
            this.ResponseString = responseString;
            this.ResponseType = TypeResponse.String;
            this.Success = success;
            this.Request = request;

            if (webResponse != null)
                this.StatusCode = webResponse.StatusCode;
        }

        /// <summary>
        /// Response from streamed request.
        /// </summary>
        public HttpNetResponse(MemoryStream responseStream, string request,
            HttpWebResponse webResponse, bool success)
        {
            this.ResponseStream = responseStream;
            // ResponseType stays String here as well, so only a null check on ResponseStream tells
            // a streamed response apart.
            this.ResponseType = TypeResponse.String;
            this.Success = success;
            this.Request = request;

            if (webResponse != null)
                this.StatusCode = webResponse.StatusCode;
        }

        /// <summary>
        /// If Error... 
        /// </summary>
        public HttpNetResponse(HttpWebResponse webResponse, string request, bool success, string errorMessage)
        {            
            this.ResponseType = TypeResponse.String;
            this.Success = success;
            this.Request = request;

            if (webResponse != null)
                this.StatusCode = webResponse.StatusCode;

            this.ErrorMessage = errorMessage;
        }

        

        /// <summary>
        /// Convert response string to stream.
        /// </summary>
        public Stream ResponseStringToStream()
        {
            // The writer is not disposed, because disposing it would also close the returned
            // stream. A null ResponseString writes nothing, giving an empty stream.
            MemoryStream stream = new MemoryStream();
            // StreamWriter writes UTF-8 without a byte order mark, matching the decoding in
            // ResponseStreamToString.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(ResponseString);
            writer.Flush();
            // Rewinds the stream so readers start from the first byte.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Convert response stream to string.
        /// </summary>
        public string ResponseStreamToString
        {
            get
            {
                // Failed responses return null without touching the stream. A successful response
                // built from a string has no stream, so it throws.
                if (!Success) return null;

                return Encoding.UTF8.GetString(ResponseStream.ToArray());
            }
        }

        /// <summary>
        /// Type of response Stream|String
        /// </summary>
        public TypeResponse ResponseType { get; set; }

        /// <summary>
        /// Bool of success. (since net request does not return any message just a stream)
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Error Message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Status Code of response.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        public string Request { get; set; }

        /// <summary>
        /// Status codes below 400 are not errors (redirecting included); codes 4xx and 5xx are errors.
        /// </summary>
        public bool IsNetErrorResponse => ((int)StatusCode < 400) ? false : true;

        public void Dispose()
        {
            if (ResponseStream != null)
            {
                ResponseStream.Close();
                ResponseStream.Dispose();
                ResponseStream = null;
            }
        }
    }
}
