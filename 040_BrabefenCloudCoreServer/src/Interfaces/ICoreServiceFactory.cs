/*
 * Single entry point through which server code obtains its infrastructure: configuration, email,
 * tracing, entity storage and repositories, file and queue storage, the storage valet, connection,
 * tenant and user context providers, JSON serialization, the service catalog, sessions, platforms
 * and retry policies. Storage and repository getters are generic and limited to ITenantDataEntity
 * types, and each takes a storage scope naming where the data lives.
 */
using System;
using Brabefen.Cloud.Core.Interfaces.Constants;
using Brabefen.Cloud.Core.Server.Storage;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Used to abstract the configured Interface/Implementation pairs form the main infrastructure library.
    /// </summary>
    public interface ICoreServiceFactory
    {
        IConfigurationManager GetConfigurationManager();
        IEmailManager GetEmailManager();
        ITraceManager GetTraceManager();
        ITraceEventProvider GetTraceEventProvider(string wellKnownEventSourceName);
        IEntityStorageProvider<T> GetStorage<T>(string storageScope, string configSettingKey) where T : ITenantDataEntity;
        IEntityStorageProvider<T> GetStorage<T>(string storageScope) where T : ITenantDataEntity;
        /// <summary>
        /// The scope may be omitted here and then defaults to null; the overload below also takes a
        /// configuration setting key.
        /// </summary>
        IEntityRepository<T> GetRepository<T>(string storageScope = null) where T : ITenantDataEntity;
        IEntityRepository<T> GetRepository<T>(string storageScope, string configSettingKey) where T : ITenantDataEntity;
        IFileStorageProvider GetFileStorageProvider(string storageScope);
        IQueueProvider GetQueueProvider(string storageScope);

        IStorageValet GetStorageValet();
        ICloudConnectionManager GetConnectionManager();
        ITenantProvider GetTenantProvider();
        IUserContextProvider GetUserContextProvider();
        IJsonSerializer GetJsonSerializer();
        IServiceCatalogProvider GetServiceCatalogProvider();
        string GetCloudSqlConfigKey();
        IAppLocalSessionManager GetSimpleSessionManager();
        /// <summary>
        /// Unlike the storage getters, Resolve places no constraint on T.
        /// </summary>
        T Resolve<T>();

        IPlatform GetPlatform(PlatformType platform);

        #region retry policy methods
        IRetryPolicy GetRetryPolicy(string circuitName);
        /// <summary>
        /// This overload spells out the retry count, initial interval, increment and three throttle
        /// backoff bounds; the one above takes only the circuit name.
        /// </summary>
        IRetryPolicy GetRetryPolicy(string circuitName, int retryCount, TimeSpan initialInterval, TimeSpan increment, TimeSpan minThrottleBackoff, TimeSpan maxThrottleBackoff, TimeSpan deltaThrottleBackoff);
        #endregion
    }
}
