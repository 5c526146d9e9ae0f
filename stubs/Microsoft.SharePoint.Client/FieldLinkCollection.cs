// Stands in for Microsoft.SharePoint.Client.FieldLinkCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldLinkCollection : ClientObjectCollection<FieldLink>
    {
        public FieldLink Add(FieldLinkCreationInformation parameters)
        {
            FieldLink link = Create<FieldLink>(Context, null);
            Queue(delegate
            {
                ServerValues.Invoke(Server, "Add", parameters.Field.Server);
                Guid id = (Guid)ServerValues.Read(parameters.Field.Server, "Id");
                link.Bind(((System.Collections.IEnumerable)Server).Cast<object>().First(l => Equals(ServerValues.Read(l, "Id"), id)));
            });
            return link;
        }
    }
}
