using System;
using System.Diagnostics;
using Microsoft.SharePoint;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// ControlPoint policies: the trace switch the policy code writes to, and the scope checks the
    /// policy registration makes on the web tree.
    /// </summary>
    public partial class PolicyActions
    {
        public static TraceSwitch PolicyTraceSwitch = new TraceSwitch("PolicySwitch", "ControlPoint policies");

        /// <summary>
        /// Whether a web above the given one (its parent, the parent's parent, up to the root web)
        /// has the given id.
        /// </summary>
        public static void IsParentWebHasThisID(SPWeb web, Guid webId, out bool isParentWeb)
        {
            isParentWeb = false;
            for (SPWeb parent = web.ParentWeb; parent != null; parent = parent.ParentWeb)
            {
                if (parent.ID == webId)
                {
                    isParentWeb = true;
                    return;
                }
            }
        }
    }
}
