// Stand-in for Microsoft.SharePoint.Workflow.SPItemKey: identifies the item a workflow runs on.
using System;

namespace Microsoft.SharePoint.Workflow
{
    [Serializable]
    public class SPItemKey
    {
        public SPItemKey(Guid listId, int itemId)
        {
            ListId = listId;
            ItemId = itemId;
        }

        public Guid ListId { get; private set; }
        public int ItemId { get; private set; }
    }
}
