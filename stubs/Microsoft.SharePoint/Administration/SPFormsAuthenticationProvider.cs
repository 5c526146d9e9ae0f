// Stand-in for Microsoft.SharePoint.Administration.SPFormsAuthenticationProvider: forms sign-in through
// an ASP.NET membership and role provider.
namespace Microsoft.SharePoint.Administration
{
    public class SPFormsAuthenticationProvider : SPAuthenticationProvider
    {
        public SPFormsAuthenticationProvider(string membershipProvider, string roleProvider)
        {
            MembershipProvider = membershipProvider;
            RoleProvider = roleProvider;
        }

        public string MembershipProvider { get; private set; }
        public string RoleProvider { get; private set; }
        public override string DisplayName { get { return "Forms Authentication"; } }
    }
}
