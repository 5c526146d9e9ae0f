using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Resolves the tenant for the current context.
    /// </summary>
    public interface ITenantProvider
    {
        /// <summary>
        /// Call TenantIsKnown first; whether CurrentTenant resolves is up to the implementation.
        /// </summary>
        String CurrentTenant { get; }
        // provides the ability to check if the current tenant value can be resolved, allows implementing classes
        // to determine how their CurrentTenant resolves. May actually resolve the value, or simply check the source of CurrentTenantModel value
        // indicates whether CurrentTenant will resolve determined by implementing classes
        bool TenantIsKnown();

    }
}
