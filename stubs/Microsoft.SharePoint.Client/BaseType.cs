// Stands in for Microsoft.SharePoint.Client.BaseType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum BaseType
    {
        None = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5
    }
}
