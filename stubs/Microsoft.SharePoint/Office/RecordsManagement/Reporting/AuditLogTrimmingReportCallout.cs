// Stand-in for Microsoft.Office.RecordsManagement.Reporting.AuditLogTrimmingReportCallout: where the
// report of trimmed audit entries of a site collection is stored (kept in the root web's properties).
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.Reporting
{
    public static class AuditLogTrimmingReportCallout
    {
        private const string Key = "_auditlogreportstoragelocation";

        public static string GetAuditReportStorageLocationUrl(SPSite site)
        {
            object value = site.RootWeb.AllProperties[Key];
            return value == null ? string.Empty : value.ToString();
        }

        public static void SetAuditReportStorageLocation(SPSite site, string url)
        {
            site.RootWeb.AllProperties[Key] = url;
        }
    }
}
