// Stand-in for Microsoft.SharePoint.Utilities.SPPrincipalType: the kinds of principal, as flags; All is
// every kind.
using System;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPPrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = User | DistributionList | SecurityGroup | SharePointGroup
    }
}
