/*
 * Keeps client sessions in memory, mapping a generated session id to the access token it wraps,
 * and refreshes tokens through the authentication client when they expire or near expiry. Add
 * wraps each token in a private ClientSession that carries the id. Because every stored value is a
 * ClientSession, lookups by token or refresh-token value can cast back to read the id. Update
 * replaces the entry under the same id and raises OnSessionUpdated, and EnsureAsync calls Update
 * after a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Constants;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;

namespace Brabefen.Cloud.Client
{
    public class DefaultClientSessionManager : IClientSessionManager
    {
        /// <summary>
        /// Values are always ClientSession instances, since Add is the only place entries are
        /// inserted.
        /// </summary>
        private Dictionary<Guid, IAccessToken> _repo = new Dictionary<Guid, IAccessToken>();
        private IAuthenticationServiceClient _authClient;
        public event ClientSessionUpdateHandler OnSessionUpdated;

        public IAuthenticationServiceClient AuthenticationService
        {
            get
            {
                return _authClient;
            }

            set
            {
                _authClient = value;
            }
        }

        public DefaultClientSessionManager(IAuthenticationServiceClient auth)
        {
            Guard.ArgumentNotNull(auth, nameof(AuthenticationService));
            _authClient = auth;
        }

        public IAccessToken Get(Guid sessionId)
        {
            if (!_repo.ContainsKey(sessionId))
                return null;

            return _repo[sessionId];
        }

        /// <summary>
        /// A token that is already a ClientSession keeps its own id, while any other token gets a
        /// fresh id. Dictionary.Add throws if that id is already stored.
        /// </summary>
        public Guid Add(IAccessToken token)
        {
            Guard.ArgumentNotNull(token, nameof(token));

            ClientSession session = new ClientSession(token);
            if (token is ClientSession)
                session = (ClientSession)token;

            _repo.Add(session.SessionId, session);

            return session.SessionId;
        }

        public void Remove(Guid sessionId)
        {
            Guard.ArgumentNotDefaultValue(sessionId, nameof(sessionId));

            // Removing an id that is not stored is silently ignored.
            if (_repo.ContainsKey(sessionId))
                _repo.Remove(sessionId);
        }

        public void Update(Guid sessionId, IAccessToken token)
        {
            var oldSess = Get(sessionId);

            Remove(sessionId);
            ClientSession session = new ClientSession(token);
            if (token is ClientSession)
                session = (ClientSession)token;
            // Forcing the id keeps callers that hold the old id pointed at the new token, even
            // when the given token is a ClientSession with a different id.
            session.SessionId = sessionId;
            Add(session);

            if (OnSessionUpdated != null)
            {
                OnSessionUpdated(this, new ClientSessionUpdateArgs()
                {
                    SessionId = sessionId,
                    PreviousSession = oldSess,
                    NewSession = session,
                });
            }
        }

        public void Remove(IAccessToken token)
        {
            Guard.ArgumentNotNull(token, nameof(token));

            var session = (ClientSession)Get(FindByAccessTokenValue(token.Token));
            _repo.Remove(session.SessionId);
        }

        public Guid FindByAccessTokenValue(string accessToken)
        {
            Guard.ArgumentNotNull(accessToken, nameof(accessToken));
            // Linear scan with exact string comparison. If two sessions hold the same token, the
            // first one enumerated wins; Guid.Empty below means no match.
            var found = _repo.Values.FirstOrDefault(cand => cand.Token == accessToken);
            if (null != found)
                return (found as ClientSession).SessionId;

            return Guid.Empty;
        }

        public Guid FindByRefreshTokenValue(string refreshToken)
        {
            Guard.ArgumentNotNull(refreshToken, nameof(refreshToken));
            var found = _repo.Values.FirstOrDefault(cand => cand.RefreshToken == refreshToken);
            if (null != found)
                return (found as ClientSession).SessionId;

            return Guid.Empty;
        }

        public Task<IAccessToken> EnsureAsync(Guid sessionId)
        {
            Guard.ArgumentNotDefaultValue(sessionId, nameof(sessionId));
            Guard.ArgumentNotNull(_authClient, nameof(AuthenticationService));
            ClientSession session = (ClientSession)Get(sessionId);
            Guard.ArgumentNotNull(session, "token");

            // A token that is not expired is returned as the stored wrapper, without calling the
            // authentication service.
            if (!session.IsExpired())
                return Task.FromResult((IAccessToken)session);

            // TimeSpan.Zero makes the other overload refresh only when Expiry is at or before the
            // current UTC time.
            return EnsureAsync(sessionId, TimeSpan.Zero);
        }

        public async Task<IAccessToken> EnsureAsync(Guid sessionId, TimeSpan timeRemaining)
        {
            Guard.ArgumentNotDefaultValue(sessionId, nameof(sessionId));
            Guard.ArgumentNotNull(_authClient, nameof(AuthenticationService));
            ClientSession session = (ClientSession)Get(sessionId);
            Guard.ArgumentNotNull(session, "token");

            // Example: Expiry 10:04 UTC, now 10:00 and timeRemaining of 5 minutes give 10:05,
            // which is later than 10:04, so the token is refreshed. With 3 minutes it would be
            // returned as is.
            if (session.Expiry <= DateTime.UtcNow.Add(timeRemaining))
            {
                var newSess = await _authClient.RefreshAsync(session.RefreshToken);

                // The store is checked again after the await. If the old token value is no longer
                // stored, the refreshed token is returned but not saved.
                if (FindByAccessTokenValue(session.Token) != Guid.Empty)
                    Update(sessionId, newSess);

                return newSess;
            }

            return session;
        }

        /// <summary>
        /// Every token property, setters included, is forwarded to the wrapped token. Only
        /// SessionId belongs to the wrapper itself.
        /// </summary>
        private class ClientSession : IAccessToken
        {
            public ClientSession(IAccessToken t)
            {
                _inner = t;
                this.SessionId = Guid.NewGuid();
            }

            IAccessToken _inner;

            public Guid SessionId { get;  set; }

            public string ClientId { get { return _inner.ClientId; } set { _inner.ClientId = value; } }

            public DateTime Expiry { get { return _inner.Expiry; } set { _inner.Expiry = value; } }

            public string RefreshToken { get { return _inner.RefreshToken; } set {_inner.RefreshToken = value; } }

            public string Token { get { return _inner.Token; } set { _inner.Token = value; } }

            public bool IsExpired()
            {
                return _inner.IsExpired();
            }
        }

    }
}
