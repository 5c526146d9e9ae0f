// Stands in for Microsoft.SharePoint.Client.DraftVisibilityType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum DraftVisibilityType
    {
        Reader = 0, Author = 1, Approver = 2
    }
}
