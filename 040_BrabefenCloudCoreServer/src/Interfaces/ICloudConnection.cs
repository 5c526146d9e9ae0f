/*
 * Stored credentials and metadata for a connection: access and refresh tokens with their expiry,
 * the issuer id, tenant, owner, platform and resource URI, plus status flags and free-form string
 * properties. IsExpired is the only read-only member, and Created and LastModified may be null.
 */
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Interfaces.Constants;
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Represents a connection to a cloud service instance.
    /// </summary>
    public interface ICloudConnection
    {
        string Name { get; set; }
        
        string Tenant { get; set; }

        bool IsExpired { get; }
        
        string AccessToken { get; set; }

        DateTime ExpiryDate { get; set; }

        Guid Id { get; set; }

        Guid Issuer { get; set; }

        string Note { get; set; }

        string RefreshToken { get; set; }

        string ResourceUri { get; set; }

        PlatformType Platform { get; set; }

        string Owner { get; set; }

        bool TenantScoped { get; set; }

        bool Inactive { get; set; }

        bool Incomplete { get; set; }

        IDictionary<string, string> Properties { get; set; }

        DateTime? Created { get; set; }

        DateTime? LastModified { get; set; }
    }
}
