// Stand-in for Microsoft.SharePoint.SPRoleDefinition: a permission level of a site collection.
namespace Microsoft.SharePoint
{
    public class SPRoleDefinition
    {
        public SPRoleDefinition()
        {
            Description = "";
        }

        internal SPRoleDefinition(int id, string name, SPRoleType type, SPBasePermissions permissions, string description)
        {
            Id = id;
            Name = name;
            Type = type;
            BasePermissions = permissions;
            Description = description;
        }

        public int Id { get; internal set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SPRoleType Type { get; private set; }
        public SPBasePermissions BasePermissions { get; set; }
        public bool Hidden { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where Update saves the changed permission
        /// level.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>A new permission level with the name, description, type and rights of another.</summary>
        public SPRoleDefinition(SPRoleDefinition roleDefinition)
        {
            Name = roleDefinition.Name;
            Description = roleDefinition.Description;
            Type = roleDefinition.Type;
            BasePermissions = roleDefinition.BasePermissions;
            Hidden = roleDefinition.Hidden;
            Order = roleDefinition.Order;
        }
    }
}
