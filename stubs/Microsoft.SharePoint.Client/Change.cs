// Stands in for Microsoft.SharePoint.Client.Change of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Change : ClientObject
    {
        public ChangeType ChangeType { get { return Get<ChangeType>(); } }
        public ChangeToken ChangeToken { get { return Get<ChangeToken>(); } }
        public Guid SiteId { get { return Get<Guid>(); } }
        public DateTime Time { get { return Get<DateTime>(); } }
    }
}
