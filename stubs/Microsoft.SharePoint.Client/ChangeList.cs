// Stands in for Microsoft.SharePoint.Client.ChangeList of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeList : Change
    {
        [ServerName("Id")]
        public Guid ListId { get { return Get<Guid>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}
