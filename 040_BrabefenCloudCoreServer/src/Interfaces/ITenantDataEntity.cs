/*
 * Common shape of tenant-owned entities: a tenant string plus nullable Created and LastModified
 * times.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface ITenantDataEntity
    {
        string Tenant { get; set; }
        DateTime? Created { get; set; }
        DateTime? LastModified { get; set; }
    }
}
