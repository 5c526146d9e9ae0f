// Stand-in for Microsoft.SharePoint.Utilities.SPUtility: paths of the SharePoint setup folder (the
// "hive"); the farm file's HivePath is that folder.
using System.IO;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        public static string GetGenericSetupPath(string strSubdir)
        {
            return Path.Combine(SPFarm.Local.HivePath, (strSubdir ?? "").Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        public static string GetVersionedGenericSetupPath(string strSubdir, int requestedUIVersion)
        {
            return GetGenericSetupPath(strSubdir);
        }
    }
}
