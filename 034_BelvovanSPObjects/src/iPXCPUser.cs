/*
 * Users are principals that are also IDisposable, with login, email, id, admin and domain-group
 * flags, group memberships, UserId and Sid strings, Update and PreDeleteActions. The collection
 * finds users by id, login, email or index and removes them by id, login or index.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    /// <summary>
    /// Implements IDisposable, so each instance should be disposed when finished, for example with
    /// using.
    /// </summary>
    public interface IxcCPUser : IxcPrincipal, IDisposable
    {
        string Login { get; set; }
        string Email { get; set; }
        bool IsDomainGroup { get; set; }
        int ID { get; set; }
        bool IsSiteAdmin { get; set; }
        IxcCPGroupCollection Groups{get;}
        void Update();
        void PreDeleteActions();
        string UserId { get; }
        string Sid { get; }
    }

    public interface IxcCPUserCollection : IEnumerable<IxcCPUser>
    {
        void RemoveByID(int id);
        void Remove(string loginName);
        /// <summary>
        /// Takes a position, whereas RemoveByID takes a user id; both are ints, so passing one in
        /// place of the other still compiles.
        /// </summary>
        void Remove(int index);
        IxcCPUser GetByID(int id);
        IxcCPUser GetByLoginName(string loginName);
        IxcCPUser GetByEmail(string emailAddress);
        IxcCPUser this[int iIndex] { get; }
    }
}
