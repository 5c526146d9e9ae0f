// Stand-in for Microsoft.SharePoint.Administration.SPQuota: the storage limit of a site collection,
// in bytes (0: no limit).
namespace Microsoft.SharePoint.Administration
{
    public class SPQuota
    {
        public long StorageMaximumLevel { get; set; }

        /// <summary>The storage at which the owners are warned, in bytes (0: no warning).</summary>
        public long StorageWarningLevel { get; set; }
    }
}
