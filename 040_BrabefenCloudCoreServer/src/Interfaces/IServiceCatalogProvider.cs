/*
 * Looks up service catalog entries, one by name or the whole list; the overloads taking
 * includeInactive let callers say whether inactive entries are returned.
 */
using Brabefen.Cloud.Core.Server.Interfaces.Models;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IServiceCatalogProvider
    {
        ServiceCatalog GetService(string serviceName);
        ServiceCatalog GetService(string serviceName, bool includeInactive);
        List<ServiceCatalog> GetServiceCatalog();
        List<ServiceCatalog> GetServiceCatalog(bool includeInactive);
    }
}
