// Stand-in for Microsoft.SharePoint.Utilities.SPPrincipalSource: where principals are looked up when resolving.
using System;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPPrincipalSource
    {
        None = 0,
        Windows = 1,
        MembershipProvider = 2,
        RoleProvider = 4,
        UserInfoList = 8,
        All = 15
    }
}
