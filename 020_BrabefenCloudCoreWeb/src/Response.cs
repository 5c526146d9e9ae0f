using System.Net;
using System.Net.Http.Headers;
using Brabefen.Cloud.Core.Server.Constants;
using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Web
{
    /// <summary>
    /// The outcome of a request sent by RequestHandler: status, status code, headers and body text.
    /// </summary>
    public class Response<T> : IResponse<T> where T : class
    {
        public T ResponseObject { get; set; }

        public string ContentString { get; set; }

        public ResponseStatus Status { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public HttpResponseHeaders Headers { get; set; }

        public int CurrentRetryNumber { get; set; }

        public void ThrowOnError()
        {
            if (Status != ResponseStatus.Success)
            {
                throw new ResponseException<T>(this);
            }
        }
    }
}
