// Stand-in for Microsoft.SharePoint.Utilities.SPUrlUtility: whether a link protocol may be used in
// the farm's pages.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUrlUtility
    {
        private static readonly string[] AllowedProtocols = { "http:", "https:", "file:", "ftp:", "mailto:", "news:" };

        public static bool IsProtocolAllowed(string fullOrRelativeUrl)
        {
            if (string.IsNullOrEmpty(fullOrRelativeUrl)) return true;
            int colon = fullOrRelativeUrl.IndexOf(':');
            // No scheme: a relative URL.
            if (colon < 0) return true;
            string scheme = fullOrRelativeUrl.Substring(0, colon + 1).Trim().ToLowerInvariant();
            return AllowedProtocols.Contains(scheme);
        }
    }
}
