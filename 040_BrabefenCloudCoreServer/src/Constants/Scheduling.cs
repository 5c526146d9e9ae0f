namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// Default count of past job instances to keep; with a value of 2, only the two most recent
	/// runs are retained.
	/// </summary>
	public class Scheduling
    {
        /// <summary>The default number of past job instances that should be stored</summary>
        public const int DefaultHistoryLimit = 2;

    }
}
