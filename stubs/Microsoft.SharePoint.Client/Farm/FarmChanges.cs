// Part of the client object model stand-in: the change log of a site or web. The in-memory farm keeps no
// change log, so a change query finds no changes.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmChanges
    {
        public static object Query(object server, ChangeQuery query)
        {
            return new List<object>();
        }
    }
}
