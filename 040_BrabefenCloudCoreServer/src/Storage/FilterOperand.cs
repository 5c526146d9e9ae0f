namespace Brabefen.Cloud.Core.Server.Storage
{
	/// <summary>
	/// Supported Storage Server Operations
	/// </summary>
	public enum FilterOperand
	{
		/// <summary>
		/// Returns true if the expression is equal
		/// </summary>
		Equal,
		/// <summary>
		/// Returns true if the expression is not equal
		/// </summary>
		NotEqual,
		/// <summary>
		/// Returns true if the expression is greater than the condition
		/// </summary>
		GreaterThan,
		/// <summary>
		/// Returns true if the expression is greater than or equal to the condition
		/// </summary>
		GreaterThanOrEqual,
		/// <summary>
		/// Returns true if the expression is less than the condition
		/// </summary>
		LessThan,
		/// <summary>
		/// Returns true if the expression is less than or equal to the condition
		/// </summary>
		LessThanOrEqual,
		/// <summary>
		/// Returns true of the expression is not null
		/// </summary>
		NotNull,
		/// <summary>
		/// Returns true of the expression is null
		/// </summary>
		Null,
		/// <summary>
		/// Orders the query by a field
		/// </summary>
		OrderBy,
		/// <summary>
		/// Returns true if the string contains a substring
		/// </summary>
		Contains
	}
}
