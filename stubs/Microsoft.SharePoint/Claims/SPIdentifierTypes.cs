// Stand-in for Microsoft.SharePoint.Administration.Claims.SPIdentifierTypes: what kind of identifier a
// login is, for turning it into a claim (flags).
namespace Microsoft.SharePoint.Administration.Claims
{
    [System.Flags]
    public enum SPIdentifierTypes
    {
        None = 0,
        WindowsSamAccountName = 1,
        WindowsUserSid = 2,
        WindowsSecurityGroupSid = 4,
        FormsUser = 8,
        FormsRole = 16,
        EncodedClaim = 32
    }
}
