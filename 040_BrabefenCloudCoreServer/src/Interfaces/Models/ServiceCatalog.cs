using Brabefen.Cloud.Core.Server.Storage;

namespace Brabefen.Cloud.Core.Server.Interfaces.Models
{
    /// <summary>
    /// One entry of the service catalog (a service or an app, see ServiceCatalogEntryTypes).
    /// </summary>
    [SqlTable("ServiceCatalog")]
    public class ServiceCatalog
    {
        [SqlKey]
        public string Name { get; set; }

        public string Url { get; set; }

        public string Version { get; set; }

        public string EntryType { get; set; }

        public bool IsActive { get; set; }
    }
}
