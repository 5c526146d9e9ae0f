// Stand-in for Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager: the web parts on a page file.
// Pages of the farm hold no web parts.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.WebPartPages
{
    public class SPLimitedWebPartManager : IDisposable
    {
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> parts = new List<System.Web.UI.WebControls.WebParts.WebPart>();

        internal SPLimitedWebPartManager(SPWeb web)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }

        public IEnumerable<System.Web.UI.WebControls.WebParts.WebPart> WebParts { get { return parts; } }

        public void Dispose()
        {
        }
    }
}
