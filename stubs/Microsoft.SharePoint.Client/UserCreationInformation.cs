// Stands in for Microsoft.SharePoint.Client.UserCreationInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class UserCreationInformation
    {
        public string LoginName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
    }
}
