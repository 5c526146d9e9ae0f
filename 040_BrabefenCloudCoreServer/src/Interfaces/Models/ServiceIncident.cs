/*
 * Tenant-scoped service incident record stored in the "ServiceIncidents" table and keyed by Id.
 * Unlike FAQ, the constructor sets nothing, so Id stays Guid.Empty and the text fields stay null
 * until a caller assigns them.
 */
using System;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Storage;

namespace Brabefen.Cloud.Core.Server.Interfaces.Models
{
    [SqlTable("ServiceIncidents")]
    public class ServiceIncident : ITenantDataEntity
    {
        [SqlKey]
        public Guid Id { get; set; }

        public string ServiceName { get; set; }

        public string Status { get; set; }

        public string Description { get; set; }

        public string Tenant { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? LastModified { get; set; }

        public ServiceIncident()
        {
            
        }
    }
}
