/*
 * Declares the role assignments of one securable object, which can be reached by index or by
 * principal and removed either by principal or by position.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace Belvovan.SPObjects
{
    public interface IxcRoleAssignmentCollection : IEnumerable<IxcRoleAssignment>
    {
        IxcSecurableObject Parent { get; }
        int Count { get; }
        void Add(IxcRoleAssignment item);
        void Remove(IxcPrincipal member);
        void Remove(int index);
        IxcRoleAssignment this[int index] { get; }
        IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind);       
    }
}
