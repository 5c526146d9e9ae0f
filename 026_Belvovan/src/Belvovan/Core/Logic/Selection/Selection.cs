/*
 * Exposes three lookups for tree nodes by delegating to SPAccess, plus two shared trace switches
 * for navigation and navigation-timing output.
 */
using System;
using System.Diagnostics;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Selection
{
    public class Selection
    {
        public static TraceSwitch NavigationSwitch = new TraceSwitch("Navigation", "Navigation switch");
        public static TraceSwitch NavigationTimingSwitch = new TraceSwitch("NavigationTiming", "Navigation Timing switch");

        public PTTreeNode GetFarmNode()
        {
            return SPAccess.getFarmNode();
        }

        public PTTreeNode GetSelectionNode(string type, string guid, string siteguid)
        {
            // A null list id asks for the node named by type, guid and site guid alone.
            return SPAccess.GetSelectionNode(type, guid, siteguid, null);
        }

        public PTTreeNode GetSelectionListNode(string type, string listguid, string webguid, string siteguid)
        {
            // The web guid goes in the guid slot, and the list id is parsed into a Guid; the Guid
            // constructor throws when listguid is not in a valid format.
            return SPAccess.GetSelectionNode(type, webguid, siteguid, new Guid(listguid));
        }
    }
}
