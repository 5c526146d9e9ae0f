using System.Threading.Tasks;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines the client contract for consuming platform services
    /// </summary>
    public interface IBatchRequestHandler
    {
        /// <summary>
        /// Lets callers supply authorization before a batch is sent.
        /// </summary>
        event OnAuthorizeBatchHandler OnAuthorize;

        Task ExecuteAsync(IBatchRequest batchRequest);

        /// <summary>
        /// This overload applies the given retry policy to the batch.
        /// </summary>
        Task ExecuteAsync(IBatchRequest batchRequest, IRetryPolicy retry);
    }
}
