using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Server.Storage
{
	/// <summary>
	/// A Table server filter expression that is a conditional
	/// </summary>
	public interface IFunctionExpression : IFilterExpression
	{
		/// <summary>
		/// The function applied to the expression
		/// </summary>
		FilterFunction Function { get; }
	}
}
