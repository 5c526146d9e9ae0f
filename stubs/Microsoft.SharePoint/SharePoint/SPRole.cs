// Stand-in for Microsoft.SharePoint.SPRole: the old (2003) view of a permission level held by a
// group or user, over its role definition.
namespace Microsoft.SharePoint
{
    public class SPRole
    {
        private readonly SPRoleDefinition definition;

        internal SPRole(SPRoleDefinition definition)
        {
            this.definition = definition;
        }

        public int ID { get { return definition.Id; } }
        public string Name { get { return definition.Name; } }
        public string Description { get { return definition.Description; } }
        public SPRoleType Type { get { return definition.Type; } }
    }
}
