// Stands in for Microsoft.SharePoint.Client.ChangeGroup of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeGroup : Change
    {
        [ServerName("Id")]
        public int GroupId { get { return Get<int>(); } }
    }
}
