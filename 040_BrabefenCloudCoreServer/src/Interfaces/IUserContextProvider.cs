/*
 * Exposes the current caller's context: tenant, user name and id, role ids with a membership test,
 * correlation id, language, client id and refresh token, with ContextIsKnown reporting whether
 * that context is available.
 */
using Brabefen.Cloud.Core.Server.Constants;
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IUserContextProvider
    {
        bool ContextIsKnown();
        string CurrentTenant { get; }
        string UserName { get; }
        Guid UserId { get; }
        List<Guid> UserRoles { get; }
        bool IsUserInRole(Guid roleId);
        [Obsolete("Sessions are deprecated in favor of using the ClientId and RefreshToken properties of this class directly.")]
        Guid SessionId { get; }
        string CorrelationId { get; }
        string Language { get; }
        string ClientId { get; }
        string RefreshToken { get; }
    }
}
