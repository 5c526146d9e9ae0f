// Stand-in for Microsoft.SharePoint.SPRecycleBinItem: one deleted item in a recycle bin.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Unlike SharePoint, this stub has no Restore or Delete method.
    /// </summary>
    public class SPRecycleBinItem
    {
        internal SPRecycleBinItem()
        {
        }

        public Guid ID { get; internal set; }
        public string Title { get; internal set; }
        public string DirName { get; internal set; }
        public SPRecycleBinItemType ItemType { get; internal set; }
        public SPRecycleBinItemState ItemState { get; internal set; }
        public string DeletedByName { get; internal set; }
        public DateTime DeletedDate { get; internal set; }
        public long Size { get; internal set; }
    }
}
