/*
 * Single-request counterpart: wraps one request in a public, reassignable field.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
	public class OnAuthorizeEventArgs
    {
        public IRequest Request;

        public OnAuthorizeEventArgs(IRequest request)
        {
            Request = request;
        }
    }
}
