// Stands in for Microsoft.SharePoint.Client.FieldLink of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldLink : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public bool Hidden { get { return Get<bool>(); } set { Set(value); } }
        public bool Required { get { return Get<bool>(); } set { Set(value); } }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(ServerValues.Read(Server, "ParentCollection") ?? Server, "Delete", ServerValues.Read(Server, "Id"))); }
    }
}
