// Stand-in for Microsoft.SharePoint.Utilities.SPPrincipalInfo: what resolving a login found.
namespace Microsoft.SharePoint.Utilities
{
    /// <summary>
    /// Only holds what it is given; Email and Department start empty.
    /// </summary>
    public class SPPrincipalInfo
    {
        internal SPPrincipalInfo(string loginName, string displayName, SPPrincipalType principalType)
        {
            LoginName = loginName;
            DisplayName = displayName;
            PrincipalType = principalType;
        }

        public string LoginName { get; private set; }
        public string DisplayName { get; private set; }
        public SPPrincipalType PrincipalType { get; private set; }

        public string Email { get; internal set; } = "";
        public string Department { get; internal set; } = "";
    }
}
