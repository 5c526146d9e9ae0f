/*
 * Indexed, countable sequence of change records, with a CanAccessDB flag that callers can test
 * before relying on the results.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcCPChangeCollection : IEnumerable<IxcCPChange>
    {
        IxcCPChange this[int iIndex] { get; }
        int Count { get; }

        bool CanAccessDB { get; }
    }
}
