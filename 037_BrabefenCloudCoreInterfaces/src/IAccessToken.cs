/*
 * A settable token, refresh token, client id and expiry, plus an expiry check.
 */
using System;

namespace Brabefen.Cloud.Core.Interfaces
{
    public interface IAccessToken
    {
        DateTime Expiry { get; set; }

        String RefreshToken { get; set; }

        String Token { get; set; }

        String ClientId { get; set; }

        bool IsExpired();
    }
}
