using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// Interface to calculate the minimum date for a given selection
    /// </summary>
    public interface IActivityMinDate
    {
        /// <summary>
        /// Get the minimum date for a given selection
        /// </summary>
        /// <param name="selection">The selection</param>
        /// <returns>The minimum date, null if no selection or no activity</returns>
        DateTime? GetMinDate(List<PTTreeNode> selection);
    }
}
