// Stands in for Microsoft.SharePoint.Client.CamlQuery of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public bool DatesInUtc { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" };
        }
    }
}
