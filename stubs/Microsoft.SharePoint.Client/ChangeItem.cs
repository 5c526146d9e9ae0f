// Stands in for Microsoft.SharePoint.Client.ChangeItem of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeItem : Change
    {
        [ServerName("Id")]
        public int ItemId { get { return Get<int>(); } }
        public Guid ListId { get { return Get<Guid>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}
