// Stands in for Microsoft.SharePoint.Client.ChangeAlert of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeAlert : Change
    {
        [ServerName("Id")]
        public Guid AlertId { get { return Get<Guid>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}
