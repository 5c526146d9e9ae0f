// Stand-in for Microsoft.SharePoint.Administration.SPGlobalAdmin: the older entry point to the
// administration of the local farm.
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

        public void Dispose()
        {
        }
    }
}
