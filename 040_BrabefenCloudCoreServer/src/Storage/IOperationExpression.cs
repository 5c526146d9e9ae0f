namespace Brabefen.Cloud.Core.Server.Storage
{
	/// <summary>
	/// A Table server filter epression that requires an operator
	/// </summary>
	public interface IOperationExpression
	{
		/// <summary>
		/// The operator applied to the query
		/// </summary>
		FilterOperand Operand { get; }
	}
}
