/*
 * Settings for retrieving changes: boolean filters for change kinds (Add, RoleAssignmentAdd) and
 * object kinds (List, Item, Web), plus start and end tokens that bound the range. GetChangeToken
 * builds a token from a SharePoint collection scope, a scope Guid and a time. A configured query
 * is passed to IxcCPSite.GetChanges, which returns an IxcCPChangeCollection.
 */
using System;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeQuery
    {

        IxcCPChangeToken GetChangeToken(SPChangeCollection.CollectionScope scope, Guid scopeId, DateTime time);
        bool Add { get; set; }
        bool RoleAssignmentAdd { get; set; }

        IxcCPChangeToken ChangeTokenStart { get; set; }
        IxcCPChangeToken ChangeTokenEnd { get; set; }
        bool List { get; set; }
        bool Item { get; set; }
        bool Web { get; set; }
    }
}
