// Stands in for Microsoft.SharePoint.Client.Utilities.PrincipalType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Utilities
{
    public enum PrincipalType
    {
        None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15
    }
}
