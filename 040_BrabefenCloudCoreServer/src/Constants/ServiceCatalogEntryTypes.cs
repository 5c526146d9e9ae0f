namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>Contains well known types for service catalog entries of the Platform.</summary>
	public class ServiceCatalogEntryTypes
	{
		/// <summary>
		/// Service is used when an entry represents a service or API that will be executed upon request.
		/// It is internal to the platform and can be performed independently.
		/// </summary>
		public const string Service = "service";

        /// <summary>
        /// App is used when an entry represents your business logic that will utilize resources and services.
        /// Apps can exist as standalone frontend applications, or can be used as the business logic executed by
        /// a worker who performs a requested job in meantime.
        /// </summary>
        public const string App = "app";
    }
}
