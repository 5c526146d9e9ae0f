// Stand-in for Microsoft.SharePoint.Administration.SPPolicyRoleType: the built-in web application
// policy levels.
namespace Microsoft.SharePoint.Administration
{
    public enum SPPolicyRoleType
    {
        None = 0,
        FullRead = 1,
        FullControl = 2
    }
}
