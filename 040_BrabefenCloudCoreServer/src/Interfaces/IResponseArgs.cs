using System.Net.Http;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Interfaces.IResponseArgs<T> interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IResponseArgs<T> where T : class
    {
        /// <summary>
        /// Gets or sets the batch that triggered the response.
        /// </summary>
        /// <value>The batch that triggered the response.</value>
        IBatchRequest Batch { get; set; }

        /// <summary>
        /// Gets or sets the resposne messages
        /// </summary>
        /// <value>The resposne messages</value>
        HttpResponseMessage HttpResponseMessage { get; set; }

        /// <summary>
        /// Gets or sets the request that triggered the response.
        /// </summary>
        /// <value>The request that triggered the response.</value>
        IResponse<T> Response { get; set; }
    }
}
