using System.Collections.Generic;

namespace Belvovan.Core.Logic.CPLog
{
    /// <summary>
    /// Describes a file-oriented log parser.
    /// </summary>
    /// <typeparam name="T">LogFile</typeparam>
    public interface IParseLog<T>
    {
        /// <summary>
        /// Parse log object to a list of Log model.
        /// </summary>
        List<T> ParseLog();
    }
}
