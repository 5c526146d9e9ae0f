// Stands in for Microsoft.SharePoint.Client.UserProfiles.PersonProperties of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PersonProperties : ClientObject
    {
        public string AccountName { get { return Get<string>(); } }
        public string DisplayName { get { return Get<string>(); } }
        public string Email { get { return Get<string>(); } }
        public string PersonalUrl { get { return Get<string>(); } }
    }
}
