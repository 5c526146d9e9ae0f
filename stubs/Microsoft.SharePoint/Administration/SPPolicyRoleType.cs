// Stand-in for Microsoft.SharePoint.Administration.SPPolicyRoleType: the built-in policy levels; None
// marks a custom policy role.
namespace Microsoft.SharePoint.Administration
{
    public enum SPPolicyRoleType
    {
        None,
        FullRead,
        FullControl,
        DenyWrite,
        DenyAll
    }
}
