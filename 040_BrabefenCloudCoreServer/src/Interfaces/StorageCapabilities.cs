using System;
using System.Linq;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
	/// <summary>
	/// Storage Server Capabilities
	/// An enumeration that represents the Capabilities of the Tables Storage Service 
	/// </summary>
	[Flags]
	public enum StorageCapabilities
	{
		/// <summary>
		/// There are no capabilities of the Tables Service on your Server
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// This capability indicates that entities can be created from the Tables Service 
		/// </summary>
		Create = 2,
		/// <summary>
		/// This capability Indicates entities can be queried from the Tables Service 
		/// </summary>
		Query = 4,
		/// <summary>
		/// This capability indicates that entities can have delete commands issued to the Tables Service 
		/// </summary>
		Delete = 8,
		/// <summary>
		/// This capability indicates entities can have update commands issued to the Tables Service
		/// </summary>
		Update = 16,
		/// <summary>
		/// This capability indicates property updates can be made on the Tables Service 
		/// </summary>
		UpdateProperties = 32,
        /// <summary>
        /// This capability indicates the ability to get a count on the Tables Service
        /// </summary>
        Count = 64
	}
}
