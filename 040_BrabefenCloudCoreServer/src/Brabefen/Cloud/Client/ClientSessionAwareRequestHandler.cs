/*
 * Wraps another request handler so that each request carries an up-to-date access token from the
 * client session store before it is sent. The session comes from the request's SessionId, or else
 * from matching the Authorization value against stored token values. When Authorization is set,
 * the session manager refreshes an expired token and the request's Authorization is overwritten
 * with the result. Authorization events from the inner handler are re-raised by this wrapper, and
 * every call ends by delegating to the inner handler.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Interfaces.Constants;
using Brabefen.Cloud.Core.Server.Constants;
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;

namespace Brabefen.Cloud.Client
{
    public class ClientSessionAwareRequestHandler : IRequestHandler
    {
        private IRequestHandler _innerHandler;
        private IClientSessionManager _sessionMgr;

        public ClientSessionAwareRequestHandler(IRequestHandler handler, IClientSessionManager sessionMgr)
        {
            Guard.ArgumentNotNull(handler, nameof(handler));
            _innerHandler = handler;

            // Subscribing here means listeners on this wrapper's OnAuthorize also receive the
            // inner handler's authorization events.
            _innerHandler.OnAuthorize += InnerHandler_OnAuthorize;

            Guard.ArgumentNotNull(sessionMgr, nameof(sessionMgr));
            _sessionMgr = sessionMgr;
        }

        private void InnerHandler_OnAuthorize(object sender, OnAuthorizeEventArgs args)
        {
            if (OnAuthorize != null)
            {
                // The inner handler's sender is passed through unchanged, so listeners see the
                // inner handler as the source.
                OnAuthorize(sender, args);
            }
        }

        public event OnAuthorizeHandler OnAuthorize;

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request) where T : class
        {
            Guid sessionId = Guid.Empty;

            // A SessionId on the request wins over token lookup. With SessionId set and
            // Authorization empty, nothing is refreshed and the request goes through untouched.
            if (Guid.Empty != request.SessionId)
                sessionId = request.SessionId;
            else if (!string.IsNullOrEmpty(request.Authorization))
            {
                sessionId = _sessionMgr.FindByAccessTokenValue(request.Authorization);
            }

            if (!string.IsNullOrEmpty(request.Authorization))
            {
                // Example: Authorization "abc" with no stored session whose token is exactly "abc"
                // gives Guid.Empty, and the call fails before reaching the inner handler.
                if (sessionId == Guid.Empty)
                    throw new ArgumentOutOfRangeException("Authorization Header contains a bearer token that does not exist in the current Session.");

                // Always ensure that the token is up to date in the session. The client will still be responsible to ensure that the token is passed.
                IAccessToken tok = await _sessionMgr.EnsureAsync(sessionId);
                // The request object is changed in place, so a caller that reuses it sees the
                // refreshed token.
                request.Authorization = tok.Token;
            }

            return await _innerHandler.ExecuteAsync<T>(request);
        }

        public Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy) where T : class
        {
            return ExecuteAsync<T>(request, retryPolicy, CancellationToken.None);
        }

        /// <summary>
        /// Same steps as the single-argument overload. The cancellation token goes only to the
        /// inner handler, not to the session refresh.
        /// </summary>
        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy, CancellationToken cancellationToken) where T : class
        {
            Guid sessionId = Guid.Empty;

            if (Guid.Empty != request.SessionId)
                sessionId = request.SessionId;
            else if (!string.IsNullOrEmpty(request.Authorization))
            {
                sessionId = _sessionMgr.FindByAccessTokenValue(request.Authorization);
            }

            if (!string.IsNullOrEmpty(request.Authorization))
            {
                if (sessionId == Guid.Empty)
                    throw new ArgumentOutOfRangeException("Authorization Header contains a bearer token that does not exist in the current Session.");

                // Always ensure that the token is up to date in the session. The client will still be responsible to ensure that the token is passed.
                IAccessToken tok = await _sessionMgr.EnsureAsync(sessionId);
                request.Authorization = tok.Token;
            }

            return await _innerHandler.ExecuteAsync<T>(request, retryPolicy, cancellationToken);
        }
    }
}
