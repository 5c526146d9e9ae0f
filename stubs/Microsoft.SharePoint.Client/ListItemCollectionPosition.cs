// Stands in for Microsoft.SharePoint.Client.ListItemCollectionPosition of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }
}
