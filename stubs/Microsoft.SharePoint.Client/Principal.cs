// Stands in for Microsoft.SharePoint.Client.Principal of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Principal : ClientObject
    {
        [ServerName("ID")]
        public int Id { get { return Get<int>(); } }
        [ServerName("Name")]
        public string Title { get { return Get<string>(); } set { Set(value); } }
        public string LoginName { get { return Get<string>(); } }
        public Utilities.PrincipalType PrincipalType { get { return Get<Utilities.PrincipalType>(); } }
        public bool IsHiddenInUI { get { return Get<bool>(); } }
        internal override void OnRefresh(object server)
        {
            Microsoft.SharePoint.SPUser user = server as Microsoft.SharePoint.SPUser;
            if (server != null)
                SetLoaded("PrincipalType", server is Microsoft.SharePoint.SPGroup ? Utilities.PrincipalType.SharePointGroup : user != null && user.IsDomainGroup ? Utilities.PrincipalType.SecurityGroup : Utilities.PrincipalType.User);
        }
    }
}
