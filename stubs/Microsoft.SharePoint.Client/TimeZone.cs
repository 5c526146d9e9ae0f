// Stands in for Microsoft.SharePoint.Client.TimeZone of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class TimeZone : ClientObject
    {
        [ServerName("ID")]
        public int Id { get { return Get<int>(); } }
        public string Description { get { return Get<string>(); } }
    }
}
