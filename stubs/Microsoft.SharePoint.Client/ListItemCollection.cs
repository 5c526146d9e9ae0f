// Stands in for Microsoft.SharePoint.Client.ListItemCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        public ListItemCollectionPosition ListItemCollectionPosition { get; internal set; }
        internal static ListItemCollection Query(List list, CamlQuery query)
        {
            return Create<ListItemCollection>(list.Context, () => FarmItems.Query(list.Server, query));
        }
    }
}
