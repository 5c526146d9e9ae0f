/*
 * Declares an enumerable, countable set of role definitions whose only change operation is Add.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcRoleDefinitionCollection : IEnumerable<IxcRoleDefinition>
    {
        void Add(IxcRoleDefinition roleDef);
        int Count { get; }
    }
}
