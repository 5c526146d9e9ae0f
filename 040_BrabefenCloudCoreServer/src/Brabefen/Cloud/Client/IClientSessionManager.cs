/*
 * Contract for a client-side session store. Tokens are added under a session id, found by id or
 * token value, updated or removed, and refreshed on demand through EnsureAsync, with changes
 * reported through OnSessionUpdated.
 */
using System;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.Cloud.Client
{
    public interface IClientSessionManager
    {
        event ClientSessionUpdateHandler OnSessionUpdated;

        IAuthenticationServiceClient AuthenticationService { get; set; }

        IAccessToken Get(Guid sessionId);

        Guid Add(IAccessToken token);

        void Update(Guid sessionId, IAccessToken token);

        void Remove(Guid sessionId);

        void Remove(IAccessToken token);

        Guid FindByAccessTokenValue(string accessToken);

        Guid FindByRefreshTokenValue(string refreshToken);

        Task<IAccessToken> EnsureAsync(Guid sessionId);

        Task<IAccessToken> EnsureAsync(Guid sessionId, TimeSpan timeRemaining);
    }
}
