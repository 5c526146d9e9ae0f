// Stands in for Microsoft.SharePoint.Client.Utilities.PrincipalSource of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Utilities
{
    public enum PrincipalSource
    {
        None = 0, UserInfoList = 1, Windows = 2, MembershipProvider = 4, RoleProvider = 8, All = 15
    }
}
