/*
 * Hands out ITraceEventProvider instances, one for each infrastructure component (entity, file and
 * queue storage, identity, storage valet, web app, worker role, workflow, configuration) and one
 * for each service middleware stage.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Exposes access to event providers for common services, e.g. email, etc...
    /// </summary>
    public interface ITraceManager
    {
        ITraceEventProvider EntityStorageComponent { get; }
        ITraceEventProvider FileStorageComponent { get; }
        ITraceEventProvider IdentityComponent { get; }
        ITraceEventProvider QueueStorageComponent { get; }
        ITraceEventProvider StorageValetComponent { get; }
        /// <summary>
        /// Providers can also be fetched by string key; HasTraceSourceProvider tests whether a key
        /// is known, and Add registers another provider.
        /// </summary>
        ITraceEventProvider this[string key] { get; }
        bool HasTraceSourceProvider(string key);
        void Add(ITraceEventProvider provider);
        void ListenForDiagnosticConfigChanges();
        ITraceEventProvider WebAppComponent { get; }
        ITraceEventProvider WorkerRoleComponent { get; }
        ITraceEventProvider WorkflowComponent { get; }
        ITraceEventProvider ConfigurationComponent { get; }

        #region brabefen service middleware trace providers
        /// <summary>
        /// One provider for each middleware stage: startup, dependency injection, correlation,
        /// auth, cache, discovery, version and app permission.
        /// </summary>
        ITraceEventProvider MiddlewareStartup { get; }
        ITraceEventProvider DependencyInjectionMiddleware { get; }
        ITraceEventProvider CorrelationBehaviorMiddleware { get; }
        ITraceEventProvider AuthMiddleware { get; }
        ITraceEventProvider CacheMiddleware { get; }
        ITraceEventProvider DiscoveryMiddleware { get; }
        ITraceEventProvider VersionMiddleware { get; }
        ITraceEventProvider AppPermissionMiddleware { get; }
        #endregion brabefen service middleware trace providers
    }
}
