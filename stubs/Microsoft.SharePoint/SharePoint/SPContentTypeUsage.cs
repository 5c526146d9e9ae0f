// Stand-in for Microsoft.SharePoint.SPContentTypeUsage: a place where a content type is used: a
// content type derived from it on a web or a list.
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPContentTypeUsage
    {
        private SPContentTypeUsage(string url, bool isUrlToList, SPContentTypeId id)
        {
            Url = url;
            IsUrlToList = isUrlToList;
            Id = id;
        }

        /// <summary>The server-relative URL of the web or list.</summary>
        public string Url { get; private set; }
        public bool IsUrlToList { get; private set; }
        /// <summary>The id of the derived content type.</summary>
        public SPContentTypeId Id { get; private set; }

        /// <summary>Every web and list content type of the farm that derives from contentType.</summary>
        public static IList<SPContentTypeUsage> GetUsages(SPContentType contentType)
        {
            List<SPContentTypeUsage> usages = new List<SPContentTypeUsage>();
            if (contentType == null)
                return usages;
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
                foreach (SPSite site in app.Sites)
                    foreach (SPWeb web in site.AllWebs)
                    {
                        foreach (SPContentType t in web.ContentTypes)
                            if (DerivesFrom(t, contentType))
                                usages.Add(new SPContentTypeUsage(web.ServerRelativeUrl, false, t.Id));
                        foreach (SPList list in web.Lists)
                            foreach (SPContentType t in list.ContentTypes)
                                if (DerivesFrom(t, contentType))
                                    usages.Add(new SPContentTypeUsage(list.RootFolder.ServerRelativeUrl, true, t.Id));
                    }
            return usages;
        }

        private static bool DerivesFrom(SPContentType type, SPContentType ancestor)
        {
            for (SPContentType p = type.Parent; p != null; p = p.Parent)
                if (p == ancestor) return true;
            return false;
        }
    }
}
