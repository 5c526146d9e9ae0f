// Stands in for Microsoft.SharePoint.Client.GroupCreationInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
