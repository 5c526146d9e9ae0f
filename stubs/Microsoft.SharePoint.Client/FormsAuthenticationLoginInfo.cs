// Stands in for Microsoft.SharePoint.Client.FormsAuthenticationLoginInfo of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FormsAuthenticationLoginInfo
    {
        public FormsAuthenticationLoginInfo(string userName, string password) { LoginName = userName; Password = password; }
        public string LoginName { get; set; }
        public string Password { get; set; }
    }
}
