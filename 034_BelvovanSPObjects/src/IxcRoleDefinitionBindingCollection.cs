/*
 * Declares the role definitions bound to one assignment, which can be edited one at a time or
 * cleared at once with RemoveAll.
 */
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcRoleDefinitionBindingCollection : IEnumerable<IxcRoleDefinition>
    {
        IxcRoleDefinition this[int index] { get; }
        void Add(IxcRoleDefinition roleDefinition);
        void RemoveAll();
        void Remove(IxcRoleDefinition roleDefinition);
    }
}
