// Stand-in for Microsoft.SharePoint.Administration.SPQuotaTemplate: a named storage quota (maximum and
// warning level in bytes) the farm offers for site collections.
namespace Microsoft.SharePoint.Administration
{
    public class SPQuotaTemplate
    {
        public string Name { get; set; }
        public long StorageMaximumLevel { get; set; }
        public long StorageWarningLevel { get; set; }
        public int QuotaID { get; internal set; }
    }
}
