// Stands in for Microsoft.SharePoint.Client.ChangeWeb of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeWeb : Change
    {
        [ServerName("Id")]
        public Guid WebId { get { return Get<Guid>(); } }
    }
}
