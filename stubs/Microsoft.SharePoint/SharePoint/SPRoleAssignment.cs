// Stand-in for Microsoft.SharePoint.SPRoleAssignment: permission levels given to a user or group.
namespace Microsoft.SharePoint
{
    public class SPRoleAssignment
    {
        private readonly SPRoleDefinitionBindingCollection bindings = new SPRoleDefinitionBindingCollection();

        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
        }

        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get { return bindings; } }

        internal SPRoleAssignment Copy()
        {
            SPRoleAssignment copy = new SPRoleAssignment(Member);
            foreach (SPRoleDefinition d in bindings) copy.bindings.Add(d);
            return copy;
        }

        public void Update()
        {
        }

        /// <summary>The web, list or item the assignment is on (set when it is added there).</summary>
        public SPSecurableObject Parent { get; internal set; }
    }
}
