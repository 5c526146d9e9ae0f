using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.CPLog
{
    /// <summary>
    /// Represenets a base parser for ControlPoint logs
    /// </summary>
    public abstract class BaseParseLog<T> : IParseLog<T> where T : class
    {
        /// <summary>
        /// Implemented by each log format to return its parsed entries.
        /// </summary>
        public abstract List<T> ParseLog( );

        protected BaseParseLog( )
        { }
    }
}
