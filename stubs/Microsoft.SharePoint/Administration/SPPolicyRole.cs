// Stand-in for Microsoft.SharePoint.Administration.SPPolicyRole: a permission policy level of a web
// application, bound to users through their policies.
namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyRole
    {
        public SPPolicyRole(string name, SPPolicyRoleType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }
        public SPPolicyRoleType Type { get; private set; }
        public bool IsSiteAdmin { get; set; }
        public bool IsSiteAuditor { get; set; }
    }
}
