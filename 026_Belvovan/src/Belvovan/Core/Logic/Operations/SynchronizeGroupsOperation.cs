/*
 * Synchronizes SharePoint groups for the current web action through GroupMgmtSupport, extending
 * the sync to other selected groups of the same web when several nodes are selected.
 */
using System.Collections.Generic;

using Microsoft.SharePoint;

using Belvovan.SPAccessCore;

using galsaRio.Logic;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public class SynchronizeGroupsOperation : OperationBase
    {
        public SynchronizeGroupsOperation()
            : base()
        {
            ReqAllowUnsafeUpdates = true;
        }

        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            // Only nodes in the same farm, site and web with a different GroupId are added; the
            // GroupId test keeps the current node from being listed twice.
            if (trv.selection.Count > 1)
            {
                selection.Add(trv.currentSelection);
                foreach (PTTreeNode ptn in trv.selection)
                {
                    if (ptn.FARMGUID == trv.currentSelection.FARMGUID &&
                        ptn.SITEGUID == trv.currentSelection.SITEGUID &&
                        ptn.WEBGUID == trv.currentSelection.WEBGUID &&
                        ptn.GroupId != trv.currentSelection.GroupId
                        )
                        selection.Add(ptn);
                }
            }

            if (selection.Count > 1)
            {
                foreach (PTTreeNode ptn in selection)
                {
                    // A second SynchronizeObject call is made only when the first one returns
                    // true.
                    if (GroupMgmtSupport.SynchronizeObject(trv, ptn))
                    {
                        GroupMgmtSupport.SynchronizeObject(trv, ptn);
                    }
                }

            }
            else
            {
                // Also reached when several nodes were selected but none shared the current web.
                if (GroupMgmtSupport.SynchronizeObject(trv, trv.currentSelection))
                {
                    GroupMgmtSupport.SynchronizeObject(trv, trv.currentSelection);
                }
            }
        }

    }

}
