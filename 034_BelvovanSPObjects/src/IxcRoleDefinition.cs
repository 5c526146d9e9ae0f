/*
 * Declares a named permission level; through IEquatable, collections compare definitions with the
 * implementer's equality.
 */
using System;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcRoleDefinition : IEquatable<IxcRoleDefinition>
    {
        string Name { get; set; }
        SPRoleType Type { get; }
        int Id { get; }
        SPBasePermissions BasePermissions { get; set; }
    }
}
