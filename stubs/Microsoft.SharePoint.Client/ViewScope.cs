// Stands in for Microsoft.SharePoint.Client.ViewScope of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum ViewScope
    {
        DefaultValue = 0, Recursive = 1, RecursiveAll = 2, FilesOnly = 3
    }
}
