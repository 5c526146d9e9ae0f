/*
 * Names of trace sources, grouped as platform components, the middleware startup source, and
 * individual middleware stages; each value equals its member name.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// Because every value equals its member name, nameof on a member yields the same string, and a
	/// rename must change both to keep existing trace configuration matching.
	/// </summary>
	public class WellKnownTraceSourceNames
	{
        public const string ConfigurationComponent = "ConfigurationComponent";
        public const string QueueStorageComponent = "QueueStorageComponent";
        public const string FileStorageComponent = "FileStorageComponent";
        public const string EntityStorageComponent = "EntityStorageComponent";
        public const string StorageValetComponent = "StorageValetComponent";
        public const string IdentityComponent = "IdentityComponent";
        public const string WebAppComponent = "WebAppComponent";
        public const string WorkerRoleComponent = "WorkerRoleComponent";
        public const string WorkflowComponent = "WorkflowComponent";
        public const string PlatformComponent = "PlatformComponent";
        public const string ResiliencyComponent = "ResiliencyComponent";

        public const string MiddlewareStartup = "MiddlewareStartup";

        /// <summary>
        /// Names for single middleware stages, separate from MiddlewareStartup, so each stage's
        /// tracing can be told apart.
        /// </summary>
        public const string DependencyInjectionMiddleware = "DependencyInjectionMiddleware";
        public const string CorrelationBehaviorMiddleware = "CorrelationBehaviorMiddleware";
        public const string AuthMiddleware = "AuthMiddleware";
        public const string CacheMiddleware = "CacheMiddleware";
        public const string DiscoveryMiddleware = "DiscoveryMiddleware";
        public const string VersionMiddleware = "VersionMiddleware";
        public const string AppPermissionMiddleware = "AppPermissionMiddleware";
    }
}
