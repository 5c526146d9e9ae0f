// Part of the SharePoint stand-in (no counterpart in the object model): the settings of a site
// collection that the farm file does not hold, kept by site id for every SPSite opened on it.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Internal
{
    internal sealed class SiteSettings
    {
        private static readonly Dictionary<Guid, SiteSettings> all = new Dictionary<Guid, SiteSettings>();

        internal static SiteSettings For(Guid siteId)
        {
            lock (all)
            {
                SiteSettings s;
                if (!all.TryGetValue(siteId, out s))
                    all[siteId] = s = new SiteSettings();
                return s;
            }
        }

        internal bool AllowDesigner = true;
        internal bool AllowMasterPageEditing = true;
        internal bool AllowRevertFromTemplate;
        internal bool ShowURLStructure = true;
        internal bool AllowRssFeeds = true;
        internal bool TrimAuditLog;
        internal int AuditLogTrimmingRetention;
        internal string PortalName = "";
        internal string PortalUrl = "";
    }
}
