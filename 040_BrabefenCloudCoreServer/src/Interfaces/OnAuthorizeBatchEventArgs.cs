/*
 * Wraps a batch request in a public, reassignable field set by the constructor.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
	public class OnAuthorizeBatchEventArgs
    {
        public IBatchRequest BatchRequest;

        public OnAuthorizeBatchEventArgs(IBatchRequest batchRequest)
        {
            BatchRequest = batchRequest;
        }
    }
}
