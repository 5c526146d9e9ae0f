using System;

namespace Brabefen.Cloud.Core.Server.Storage
{
	/// <summary>
	/// Enum representing legal sort directions for orderby expressionable LINQ queries.
	/// </summary>
	public enum OrderByDirection
	{
		/// <summary>
		/// Examine items in ascending order to sort.
		/// </summary>
		Ascending,

		/// <summary>
		/// Examine items in descending order to sort.
		/// </summary>
		Descending
	}
}
