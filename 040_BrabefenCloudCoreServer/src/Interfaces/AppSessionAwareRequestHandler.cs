/*
 * Wraps another request handler so that requests can carry the access token of a local app
 * session. Each ExecuteAsync overload checks the request, may ask the session manager for the
 * session's token and overwrite the request's Authorization with it, then hands the request to the
 * inner handler and returns its response unchanged. The inner handler's OnAuthorize event is
 * re-raised through this handler's own OnAuthorize event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;


namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// This handler is responsible for injecting session authorization (bearer token) headers into req
    /// </summary>
    public class AppSessionAwareRequestHandler : IRequestHandler
    {
        private IRequestHandler _innerHandler;
        private IAppLocalSessionManager _sessionMgr;
        private Guid _sessionId;

        public AppSessionAwareRequestHandler(IRequestHandler handler, Guid sessionId, IAppLocalSessionManager sessionMgr)
        {
            Guard.ArgumentNotNull(handler, "handler");
            this._innerHandler = handler;
            // The subscription is made here, so every OnAuthorize raised by the inner handler for
            // the life of this wrapper reaches InnerHandler_OnAuthorize.
            this._innerHandler.OnAuthorize += InnerHandler_OnAuthorize;

            Guard.ArgumentNotNull(sessionMgr, "sessionMgr");
            this._sessionMgr = sessionMgr;

            Guard.ArgumentNotDefaultValue(sessionId, "sessionId");
            this._sessionId = sessionId;
        }

        /// <summary>
        /// Re-raises with the inner handler's sender and the same args object, so subscribers see
        /// the inner handler as sender and any change they make to args reaches the inner handler.
        /// </summary>
        private void InnerHandler_OnAuthorize(object sender, OnAuthorizeEventArgs args)
        {
            if (this.OnAuthorize != null)
            {
                this.OnAuthorize(sender, args);
            }
        }

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request) where T : class
        {
            // The token is swapped in only when the request already has a non-empty Authorization;
            // a request with null or empty Authorization goes to the inner handler untouched.
            if (!String.IsNullOrEmpty(request.Authorization)
                && this._sessionMgr != null
                && this._sessionId != Guid.Empty)
            {
                // need a session
                var session = await this._sessionMgr.EnsureSessionAsync(this._sessionId).ConfigureAwait(false);

                request.Authorization = session.AccessToken;
            }

            return await this._innerHandler.ExecuteAsync<T>(request).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Forwards to the three-argument overload with CancellationToken.None, so a call through
        /// this overload cannot be cancelled.
        /// </summary>
        public Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy) where T : class
        {
            return ExecuteAsync<T>(request, retryPolicy, CancellationToken.None);
        }

        /// <summary>
        /// The token is passed only to the inner handler; EnsureSessionAsync is called without it.
        /// </summary>
        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy, CancellationToken cancellationToken) where T : class
        {
            if (!String.IsNullOrEmpty(request.Authorization)
                && this._sessionMgr != null
                && this._sessionId != Guid.Empty)
            {
                // need a session
                var session = await this._sessionMgr.EnsureSessionAsync(this._sessionId).ConfigureAwait(false);

                request.Authorization = session.AccessToken;
            }

            return await this._innerHandler.ExecuteAsync<T>(request, retryPolicy, cancellationToken).ConfigureAwait(false);
        }

        public event OnAuthorizeHandler OnAuthorize;
    }
}
