/*
 * Splits storage valet duties into four contracts: registering, freezing and removing storage
 * accounts; the same for storage scopes, optionally bound to a named account; an internal variant
 * for external scopes whose registration returns a Guid; and the public token side that fetches,
 * ensures, checks and revokes scope tokens. Freeze calls always take a reason string.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IStorageValetAccountAdmin
    {
        void RegisterStorageAccount(string storageAccountName, string configKeyName);
        void FreezeStorageAccount(string storageAccountName, string reason);
        void RemoveStorageAccount(string storageAccountName);
    }

    public interface IStorageValetScopeAdmin
    {
        void RegisterStorageScope(string storageScope);
        void RegisterStorageScope(string storageScope, string storageAccount);
        void FreezeStorageScope(string storageScope, string reason);
        void RemoveStorageScope(string storageScope);
        bool StorageScopeExists(string storageScope);
    }

    /// <summary>
    /// Internal, so only code in the same assembly can register or remove external scopes.
    /// </summary>
    internal interface IStorageValetExternalScopeAdmin
    {
        Guid RegisterExternalStorageScope(string storageScope, string externalScopeToken, string reason);
        void FreezeExternalStorageScope(string storageScope, string reason);
        void RemoveExternalStorageScope(string storageScope);
    }

    public interface IStorageValet
    {
        /// <summary>
        /// Token calls default to no resource name and ResourceType.Entity, and fetches and
        /// existence checks default to ValetTokenStatus.Available.
        /// </summary>
        string FetchScopeToken(string storageScope, string resourceName = null, ResourceType resourceType = ResourceType.Entity, ValetTokenStatus withStatus = ValetTokenStatus.Available);
        string EnsureScopeToken(string storageScope, string resourceName = null, ResourceType resourceType = ResourceType.Entity);
        bool ScopeTokenExists(string storageScope, string resourceName = null, ResourceType resourceType = ResourceType.Entity, ValetTokenStatus withStatus = ValetTokenStatus.Available);
        /// <summary>
        /// Revocation takes a reason that defaults to "unknown".
        /// </summary>
        void RevokeScopeToken(string storageScope, string resourceName = null, ResourceType resourceType = ResourceType.Entity, string reason = "unknown");
    }
}
