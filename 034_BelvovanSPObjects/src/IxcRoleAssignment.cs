/*
 * Pairs a principal with its bound role definitions and exposes an Update call.
 */
namespace Belvovan.SPObjects
{
    public interface IxcRoleAssignment
    {
        IxcPrincipal Member { get; }
        IxcRoleDefinitionBindingCollection RoleDefinitionBindings { get; }
        void Update();
    }
}
