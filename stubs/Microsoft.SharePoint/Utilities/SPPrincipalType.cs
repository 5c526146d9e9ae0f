// Stand-in for Microsoft.SharePoint.Utilities.SPPrincipalType: kinds of principals to resolve.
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
        All = 15
    }
}
