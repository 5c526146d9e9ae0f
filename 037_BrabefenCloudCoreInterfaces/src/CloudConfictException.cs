using System;

namespace Brabefen.Cloud.Core.Interfaces
{
	/// <summary>
	/// The base exception type that can be thrown from the cloud api modules to indicate that the requested operation could not be completed due to some known reason.  see below for additional conflict reasons
	/// </summary>
	public abstract class CloudConfictException : Exception
	{
		/// <summary>
		/// Protected and parameterless, so every conflict keeps the default Exception message;
		/// details live in subclass properties.
		/// </summary>
		protected CloudConfictException()
		{
		}
	}
}
