// Stands in for Microsoft.SharePoint.Client.UserIdInfo of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class UserIdInfo
    {
        public string NameId { get; set; }
        public string NameIdIssuer { get; set; }
    }
}
