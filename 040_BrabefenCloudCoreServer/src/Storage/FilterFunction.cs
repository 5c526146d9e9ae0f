namespace Brabefen.Cloud.Core.Server.Storage
{
	/// <summary>
	/// Supported Table Storage Function types
	/// </summary>
	public enum FilterFunction
	{
		/// <summary>
		/// Returns the binary, lower case representation of the input
		/// </summary>
		ToLower,
		/// <summary>
		/// Returns the binary, upper case representation of the input
		/// </summary>
		ToUpper,
		/// <summary>
		/// Performs a search to check if the string contains a given substring starting at a given offset
		/// </summary>
		IndexOf
	}
}
