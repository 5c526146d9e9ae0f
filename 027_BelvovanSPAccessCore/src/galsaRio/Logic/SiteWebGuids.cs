/*
 * Plain data holders: the identifiers, name and URL of a SharePoint web; a list item id with its
 * DtRowIds; and a site paired with a name for sorting.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;

namespace galsaRio.Logic
{
    public class SiteWebGuids
    {
        public Guid guidWeb;
        public Guid guidSite;
        public Guid wapGuid;
        public Guid farmGuid;
        public string webName;
        public string webUrl;
    }

    public class ListItemRowsAndIDs
    {
        public int ItemId;
        public List<int> DtRowIds = new List<int>();
    }

    public class SPSiteContainer
    {
        public string SiteName { set; get; }
        public SPSite Site { set; get; }
        /// <summary>
        /// Culture-sensitive comparison of SiteName with nulls first, usable as a Comparison for
        /// List.Sort.
        /// </summary>
        public static int Compare(SPSiteContainer x, SPSiteContainer y)
        {
            return string.Compare(x.SiteName, y.SiteName);
        }
    }
}
