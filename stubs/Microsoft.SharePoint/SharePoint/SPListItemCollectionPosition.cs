// Stand-in for Microsoft.SharePoint.SPListItemCollectionPosition: where a paged list query stopped ("Paged=TRUE&p_ID=n"), to go on from.
using System;

namespace Microsoft.SharePoint
{
    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string pagingInfo)
        {
            PagingInfo = pagingInfo;
        }

        public string PagingInfo { get; set; }

        /// <summary>The id of the last item returned, read from the paging information.</summary>
        internal int LastId
        {
            get
            {
                foreach (string part in (PagingInfo ?? "").Split('&'))
                    if (part.StartsWith("p_ID=", StringComparison.OrdinalIgnoreCase))
                        return int.Parse(part.Substring(5));
                return 0;
            }
        }
    }
}
