/*
 * Delegates for authorization callbacks on single requests, as used by
 * IRequestHandler.OnAuthorize, and on batch requests.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public delegate void OnAuthorizeHandler(object sender, OnAuthorizeEventArgs args);
    public delegate void OnAuthorizeBatchHandler(object sender, OnAuthorizeBatchEventArgs args);
}
