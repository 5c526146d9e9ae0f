// Stand-in for Microsoft.SharePoint.Administration.SPGlobalAdmin: the older entry point to the
// administration of the local farm; AdminFormDigest is the request digest for posts to Central Administration.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPGlobalAdmin : IDisposable
    {
        public SPGlobalAdmin()
        {
            Farm = SPFarm.Local;
        }

        public SPFarm Farm { get; private set; }

        public string AdminFormDigest
        {
            get
            {
                SPWebApplication admin = SPAdministrationWebApplication.Local;
                Guid web = admin != null && admin.Sites.Count > 0 ? admin.Sites[0].RootWeb.ID : Guid.Empty;
                return "0x" + web.ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " -0000";
            }
        }

        public void Dispose()
        {
        }
    }
}
