// Stand-in for Microsoft.SharePoint.Administration.SPDeletedSite: a site collection in the recycle
// bin of a web application (kept by the site copier's argument list; the stand-in farm holds none).
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPDeletedSite
    {
        internal SPDeletedSite(Guid siteId, string path, DateTime deletionTime)
        {
            SiteId = siteId;
            Path = path;
            DeletionTime = deletionTime;
        }

        public Guid SiteId { get; private set; }
        public string Path { get; private set; }
        public DateTime DeletionTime { get; private set; }
    }
}
