using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
	/// <summary>
	/// Enumeration of the resource types that are supported in the Brabefen Cloud Platform
	/// An enumeration of all of the resource types supported on the <see cref="PlatformCloudService"/>s
	/// </summary>
    public enum ResourceType
    {
		/// <summary>
		/// PaaS Storage: Table service entries
		/// </summary>
		Entity,
		/// <summary>
		/// PaaS Storage: Blob storage consists of two kinds of blobs - Container and a Blob - Actual Files
		/// </summary>
		Blob,
		/// <summary>
		/// PaaS Storage: Queue storage messages - can be used to serialize messages as well
		/// </summary>
		Queue
	}
}
