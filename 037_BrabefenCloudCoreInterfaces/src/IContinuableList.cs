using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Interfaces
{
	/// <summary>
	/// A set of resources returned from an operation treated as paged.  Not all continuable lists are actually continuable.  Continuable lists that end are assumed to be missing this token.
	/// </summary>
	public interface IContinuableList<T>
	{
		/// <summary>
		/// A page may be empty while ContinuationToken is still set; keep fetching until the token
		/// is null.
		/// </summary>
		IList<T> Resources { get; set; }

		/// <summary>
		/// Continuation token to be passed on the next API request to fetch the next page.  Can be null.
		/// </summary>
		string ContinuationToken { get; set; }
	}

}
