using System;

namespace galsaRio.Logic
{
	/// <summary>
	/// Kinds of lists that setting list properties leaves alone; each kind maps to the list names
	/// or templates it covers.
	/// </summary>
	public enum ExcludedListTypes
	{
	}
}
