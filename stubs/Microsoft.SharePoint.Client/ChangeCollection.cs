// Stands in for Microsoft.SharePoint.Client.ChangeCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeCollection : ClientObjectCollection<Change>
    {
        internal static ChangeCollection For(ClientObject owner, ChangeQuery query)
        {
            return Create<ChangeCollection>(owner.Context, () => FarmChanges.Query(owner.Server, query));
        }
    }
}
