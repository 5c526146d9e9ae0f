using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Constants;
using System;
using System.Threading.Tasks;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Manages application sessions that hold access and refresh tokens for a named app.
    /// </summary>
    public interface IAppLocalSessionManager
    {
        /// <summary>
        /// The access token expiry is nullable and taken in UTC.
        /// </summary>
        ApplicationSession CreateNewSession(Guid sessionId, string accessToken, string refreshToken, string appName, DateTime? accessTokenExpiryUTC);
        /// <summary>
        /// Storing a session is a separate call from creating one.
        /// </summary>
        void StoreSession(ApplicationSession session);
        void RemoveSession(Guid sessionId);
        /// <summary>
        /// Ending an interactive session is declared separately from removing it.
        /// </summary>
        void EndInteractiveSession(Guid sessionId);

        /// <summary>
        /// Looks up a stored application session by its id.
        /// </summary>
        ApplicationSession FindSessionById(Guid sessionId);

        /// <summary>
        /// Refreshes the session asynchronously. Session is refreshed regardless of state.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        Task<ApplicationSession> RefreshSessionAsync(Guid sessionId);

        /// <summary>
        /// Ensures the session is up-to-date asynchronously.  Session will not be refreshed if not nearing time of expiration.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        Task<ApplicationSession> EnsureSessionAsync(Guid sessionId);

        /// <summary>
        /// Ensures the session is up-to-date asynchronously.  Session will not be refreshed if not nearing time of expiration.  The specified remaining time param determines "nearing" parameter.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="remainingTime">The remaining time.</param>
        Task<ApplicationSession> EnsureSessionAsync(Guid sessionId, TimeSpan remainingTime);
    }
}
