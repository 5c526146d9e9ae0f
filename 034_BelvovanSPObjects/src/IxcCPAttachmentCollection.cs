/*
 * Read-only list of attachment names that can be enumerated, indexed and counted, with a single
 * URL prefix shared by all of them.
 */
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPAttachmentCollection : IEnumerable<string>
    {
        string this[int iIndex] { get; }
        int Count { get; }
        string UrlPrefix { get; }
    }
}
