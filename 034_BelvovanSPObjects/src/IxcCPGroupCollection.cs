/*
 * Enumerable set of groups that are looked up by id, name or position and grown or shrunk with Add
 * and RemoveById. Arrays of ids or names narrow the set to a sub-collection of the same type.
 */
using System.Collections.Generic;
namespace Belvovan.SPObjects
{
    public interface IxcCPGroupCollection : IEnumerable<IxcCPGroup>
    {
        IxcCPGroup GetByID(int id);
        IxcCPGroup this[string name] { get; }
        IxcCPGroup this[int index] { get; }
        void Add(IxcCPGroup group);
        /// <summary>
        /// Creating a group by name also requires an owner principal, a default user and a
        /// description.
        /// </summary>
        void Add(string name, IxcPrincipal owner, IxcCPUser defaultUser, string description);
        /// <summary>
        /// Returns another IxcCPGroupCollection, so a filtered result supports the same lookups and
        /// changes.
        /// </summary>
        IxcCPGroupCollection GetCollection(int[] groupIds);
        IxcCPGroupCollection GetCollection(string[] names);
        void RemoveById(int id);
    }
}
