// Stands in for Microsoft.SharePoint.Client.SharePointOnlineCredentials of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class SharePointOnlineCredentials : System.Net.ICredentials
    {
        public SharePointOnlineCredentials(string username, System.Security.SecureString password)
        {
            if (username == null)
                throw new ArgumentNullException("username");
            if (password == null)
                throw new ArgumentNullException("password");
            UserName = username;
            Password = password;
        }
        public string UserName { get; private set; }
        internal System.Security.SecureString Password { get; private set; }
        public System.Net.NetworkCredential GetCredential(Uri uri, string authType) { return new System.Net.NetworkCredential(UserName, Password); }
    }
}
