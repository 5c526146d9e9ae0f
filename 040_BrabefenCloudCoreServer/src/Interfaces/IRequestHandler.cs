using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IRequestHandler interface.
    /// </summary>
    public interface IRequestHandler
    {
        /// <summary>
        /// Occurs when [on authorize].
        /// </summary>
        event OnAuthorizeHandler OnAuthorize;

        /// <summary>
        /// Execute a request asynchronously on another thread.
        /// </summary>
        /// <typeparam name="T">The reference type of the response payload</typeparam>
        /// <param name="request">a Request object with a response event handler</param>
        /// <returns>an awaitable mechanism that will return a ResponseMessage object</returns>
        /// <remarks>
        /// This method guarantees a non-null ResponseMessage result and
        /// will throw no exceptions. If the exception can be foreseen,
        /// a response with RequestStatus.RequestError is returned.
        /// Also note that while the underlying response message and status are set,
        /// the response body will never be deserialized by this method, despite
        /// the generic signature.
        /// 
        /// Note also that the Response collection property is not cleared
        /// on each call, so callers should either clear the collection
        /// after calling Execute, or create a new Request object each time.
        /// </remarks>
        Task<IResponse<T>> ExecuteAsync<T>(IRequest request) where T : class;

        /// <summary>
        /// Execute a request asynchronously on another thread.
        /// </summary>
        /// <typeparam name="T">The reference type of the response payload</typeparam>
        /// <param name="request">a Request object with a response event handler</param>
        /// <param name="retryPolicy">a policy dictating retry strategy</param>
        /// <returns>an awaitable mechanism that will return a ResponseMessage object</returns>
        /// <remarks>
        /// This method guarantees a non-null ResponseMessage result and
        /// will throw no exceptions. If the exception can be foreseen,
        /// a response with RequestStatus.RequestError is returned.
        /// Also note that while the underlying response message and status are set,
        /// the response body will never be deserialized by this method, despite
        /// the generic signature.
        /// 
        /// Note also that the Response collection property is not cleared
        /// on each call, so callers should either clear the collection
        /// after calling Execute, or create a new Request object each time.
        /// </remarks>
        Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy) where T : class;

        /// <summary>
        /// Same as the form above, with a token that cancels the request.
        /// </summary>
        Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy, CancellationToken cancellationToken) where T : class;
    }
}
