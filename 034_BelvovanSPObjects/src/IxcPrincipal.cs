/*
 * Declares a principal that can create a role assignment binding itself to a role definition on a
 * securable host.
 */
using Microsoft.SharePoint.Utilities;

namespace Belvovan.SPObjects
{
    public interface IxcPrincipal
    {
        int ID { get; set; }
        string Name { get; set; }
        SPPrincipalType PrincipalType { get; }
        IxcCPWeb ParentWeb { get; set; }
        IxcRoleAssignment CreateRoleAssignment(IxcSecurableObject host, IxcRoleDefinition roleDef);
    }
}
