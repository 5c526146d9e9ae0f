/*
 * Contracts for a client of the authentication service. It signs users in, trades a refresh token
 * for a new access token, exposes its session manager, and lists discovered services keyed by
 * string, each with a name, URL and version.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.Cloud.Client
{
    public interface IServiceLocation
    {
        string Name { get; set; }

        Uri Url { get; set; }

        string Version { get; set; }
    }

    public interface IAuthenticationServiceClient
    {
        Task<IAccessToken> AuthenticateAsync(string userName, string password, string thumbPrint = null);

        Task<IAccessToken> RefreshAsync(string refreshToken);

        IClientSessionManager SessionManager { get; }

        Guid SessionId { get; }

        Task<IDictionary<string, IServiceLocation>> DiscoverServicesAsync();
    }


}
