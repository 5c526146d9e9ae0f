// Stands in for Microsoft.SharePoint.Client.ChangeUser of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeUser : Change
    {
        [ServerName("Id")]
        public int UserId { get { return Get<int>(); } }
        public bool Activate { get { return Get<bool>(); } }
    }
}
