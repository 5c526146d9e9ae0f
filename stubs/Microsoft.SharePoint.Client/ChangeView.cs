// Stands in for Microsoft.SharePoint.Client.ChangeView of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeView : Change
    {
        [ServerName("Id")]
        public Guid ViewId { get { return Get<Guid>(); } }
        public Guid ListId { get { return Get<Guid>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}
