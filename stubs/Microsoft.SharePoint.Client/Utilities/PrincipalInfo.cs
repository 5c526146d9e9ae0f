// Stands in for Microsoft.SharePoint.Client.Utilities.PrincipalInfo of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Utilities
{
    public class PrincipalInfo
    {
        public int PrincipalId { get; internal set; }
        public string LoginName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Email { get; internal set; }
        public string Department { get; internal set; }
        public string JobTitle { get; internal set; }
        public PrincipalType PrincipalType { get; internal set; }
    }
}
