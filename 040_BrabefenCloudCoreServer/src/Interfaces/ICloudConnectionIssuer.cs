/*
 * Describes a token issuer for cloud connections: its token and authorize URIs, the registered
 * client id, secret and redirect URI, the default token scope and the platform.
 */
using Brabefen.Cloud.Core.Interfaces.Constants;
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface ICloudConnectionIssuer
    {
        Guid Id { get; set; }
        
        string Name { get; set; }
        
        string TokenUri { get; set; }
        
        string AuthorizeUri { get; set; }

        string RegisteredClientId { get; set; }

        string RegisteredClientSecret { get; set; }

        string RegisteredRedirectUri { get; set; }
        
        string Note { get; set; }

        string DefaultTokenScope { get; set; }

        PlatformType Platform { get; set; }
    }
}
