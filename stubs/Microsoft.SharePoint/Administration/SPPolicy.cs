// Stand-in for Microsoft.SharePoint.Administration.SPPolicy: a user policy of a web application (or of
// one of its zones): a login and the policy roles it holds.
namespace Microsoft.SharePoint.Administration
{
    public class SPPolicy
    {
        private readonly SPPolicyRoleBindingCollection bindings = new SPPolicyRoleBindingCollection();

        internal SPPolicy(string userName, string displayName)
        {
            UserName = userName;
            DisplayName = displayName;
        }

        public string UserName { get; private set; }
        public string DisplayName { get; set; }
        public bool IsSystemUser { get; set; }
        public SPPolicyRoleBindingCollection PolicyRoleBindings { get { return bindings; } }
    }
}
