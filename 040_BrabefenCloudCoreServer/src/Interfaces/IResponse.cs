using Brabefen.Cloud.Core.Server.Constants;
using System.Net;
using System.Net.Http.Headers;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Interfaces.IResponse<T> interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IResponse<T> where T : class
    {
        /// <summary>
        /// Gets or sets the response object.
        /// </summary>
        /// <value>The response object.</value>
        T ResponseObject { get; set; }

        /// <summary>
        /// Gets or sets the content string.
        /// </summary>
        /// <value>The content string.</value>
        string ContentString { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        ResponseStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>The headers.</value>
        HttpResponseHeaders Headers { get; set; }

        /// <summary>
        /// Gets or sets the number of times the request was retried.
        /// </summary>
        /// <value>The current retry number if a request was retryd.</value>
        int CurrentRetryNumber { get; set; }

        /// <summary>
        /// Throws the on error.
        /// </summary>
        void ThrowOnError();
    }
}
