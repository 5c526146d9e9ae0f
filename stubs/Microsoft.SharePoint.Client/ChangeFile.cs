// Stands in for Microsoft.SharePoint.Client.ChangeFile of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeFile : Change
    {
        public Guid UniqueId { get { return Get<Guid>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}
