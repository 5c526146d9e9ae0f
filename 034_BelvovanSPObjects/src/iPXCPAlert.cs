/*
 * Alerts: each alert carries an id, user id, title, list id and item. The collection enumerates
 * alerts, looks one up by Guid, counts them and deletes them by id.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPAlert
    {
        Guid ID { get; }
        int UserId { get; }
        IxcCPListItem Item { get; }
        string Title { get; }
        Guid ListID { get; }
    }
    public interface IxcCPAlertCollection : IEnumerable<IxcCPAlert>
    {
        IxcCPAlert this[Guid Index] { get; }
        int Count { get; }
        void Delete(Guid idAlert);
    }
}
