using Belvovan.Core.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using XCSearchKeyValue = System.Collections.Generic.KeyValuePair<string, string>;

namespace Belvovan.SPAccessCore.CPObjects.SearchService
{
    /// <summary>
    /// Holds information about Site.
    /// </summary>
    public class SearchSiteObject
    {
        /// <summary>
        /// Site id.
        /// </summary>
        public Guid SiteId { get; private set; }

        /// <summary>
        /// Site title.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Site path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Size of Site.
        /// </summary>
        public decimal Size { get; private set; }
        /// <summary>
        /// Initialize SearchSiteObject.
        /// </summary>
        /// <param name="id">Site id.</param>
        /// <param name="title">Title of Site.</param>
        /// <param name="path">Path of Site.</param>
        /// <param name="size">Size of Site.</param>
        public SearchSiteObject(Guid id, string title, string path, decimal size)
        {
            SiteId = id;
            Title = title;
            Path = path;
            Size = size;
        }

    }

    /// <summary>
    /// Holds information about Web.
    /// </summary>
    public class SearchWebObject
    {
        /// <summary>
        /// Site id.
        /// </summary>
        public Guid SiteId { get; private set; }

        /// <summary>
        /// Web id.
        /// </summary>
        public Guid WebId { get; private set; }

        /// <summary>
        /// Site title.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Site path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Initialize SearchWebObject.
        /// </summary>
        /// <param name="id">Site id.</param>
        /// <param name="WebId">Web id.</param>
        /// <param name="title">Title of Site.</param>
        /// <param name="path">Path of Site.</param>
        public SearchWebObject(Guid id, Guid WebId, string title, string path)
        {
            SiteId = id;
            Title = title;
            this.WebId = WebId;
            Path = path;
        }

    }

    /// <summary>
    /// Class is used to access the Search Rest interface to get information 
    /// about Sites, Webs, Lists and Files.
    /// </summary>
    public class SearchService
    {
        /// <summary>
        /// Serach row block size.
        /// </summary>
        public int RESTRowLimit = 50;

        /// <summary>
        /// Get all information about Sites, Files, Lists for current Site id by REST Search interface.
        /// </summary>
        /// <param name="siteId">Site id to get site info.</param>
        /// <param name="searchSite">Search for site count</param>
        /// <param name="searchList">Search for list count</param>
        /// <param name="searchFiles">Search for files count</param>
        public SummarySiteCollection GetSiteInfo(Guid siteId
            , bool searchSite = true, bool searchList = true, bool searchFiles = true)
        {
            // NumberSites starts at 1, so the root web is counted even if search returns nothing.
            SummarySiteCollection srcSite = new SummarySiteCollection(siteId);

            // Any failure, including a network or parse error on a later page, is swallowed and
            // the counts gathered so far are returned.
            try
            {
                // Braces are stripped so the id fits the SiteId query term, for example "{a-b}"
                // becomes "a-b".
                string strSiteId = siteId.ToString().Replace("{", string.Empty).Replace("}", string.Empty);

                string strRestQuery = SPAccessC.GetRestBaseURL();
                strRestQuery += string.Format(@"_api/search/query?querytext='SiteId:{0}'&selectproperties='Path,Title,WebId,SiteId,contentclass'&trimduplicates=false", strSiteId);

                bool bContinueCount = true;

                string strLimit = "&rowlimit=" + RESTRowLimit;
                string strIterationQuery = strRestQuery + strLimit;
                int rowStart = 0;
                int iRequest = 0;
                do
                {
                    // Paging stops at the first page with no contentclass keys; an empty first
                    // page leaves the initial counts.
                    IEnumerable<XElement> keysContent = RESTClientBase.GetSearchResultKeys(strIterationQuery);

                    List<XElement> keys = RESTClientBase.GetKeysOfType(keysContent, "contentclass");

                    int localCount = keys.Count;

                    // rowStart is accumulated but never used; the next start row is computed from
                    // iRequest instead.
                    rowStart += localCount; //Number of searched items

                    if (localCount > 0)
                    {
                        if (searchSite)
                        {
                            // Matching is by substring on the lower-cased value, so "sts_web" also
                            // matches any contentclass that contains it.
                            decimal itemSitesLocalCount = CountItems(keys, "sts_web");
                            srcSite.NumberSites += itemSitesLocalCount;
                        }

                        if (searchList)
                        {
                            decimal itemListLocalCount = CountItems(keys, "sts_list_");
                            srcSite.NumberList += itemListLocalCount;
                        }

                        if (searchFiles)
                        {
                            // The search term is lower-cased in CountItems, so "sts_listItem" is
                            // compared as "sts_listitem".
                            decimal itemFilesLocalCount = CountItems(keys, "sts_listItem");
                            srcSite.NumberFiles += itemFilesLocalCount;
                        }

                        iRequest++;
                        // Start rows advance by RESTRowLimit: with 50, the second request asks for
                        // startrow=50 and the third for startrow=100.
                        strIterationQuery = strRestQuery + "&startrow=" + (iRequest * RESTRowLimit).ToString() + strLimit;
                    }
                    else
                        bContinueCount = false;
                } while (bContinueCount);
            }
            catch (Exception)
            {
            }
            return srcSite;
        }

        /// <summary>
        /// Get count of exact SharePoint element (From CONTENTCLASS variable).
        /// </summary>
        /// <param name="keysContent">Result collection for current request.</param>
        /// <param name="contentclass">Content to find.</param>
        /// <returns>Count of item elements(Webs, Sites, Lists, Files).</returns>
        private decimal CountItems(List<XElement> keysContent, string contentclass)
        {
            string searchContent = contentclass.ToLower().Trim();

            IEnumerable<XElement> decisionsForCurrentlyValidatedContentPath =
                from key in keysContent
                where GetElementValue(key).Contains(searchContent)
                select key;
            return decisionsForCurrentlyValidatedContentPath.Count();
        }

        /// <summary>
        /// Get API element value.
        /// </summary>
        /// <param name="key">Element key.</param>
        /// <returns>Value.</returns>
        private string GetElementValue(XElement key)
        {
            string strNode = string.Empty;

            // The value is taken from the sibling element right after the key; the call throws if
            // that sibling is missing or is not an element.
            strNode = ((XElement)key.NextNode).Value.ToLower().Trim();

            return strNode;
        }

        /// <summary>
        /// Count all webs for current site.
        /// </summary>
        /// <param name="siteId">Site ID for current site.</param>
        /// <returns>Count of webs.</returns>
        public int CountAllWebs(Guid siteId)
        {
            int allCount = 0;

            try
            {
                string strSiteId = siteId.ToString().Replace("{", string.Empty).Replace("}", string.Empty);

                string strRestQuery = SPAccessC.GetRestBaseURL();
                strRestQuery += string.Format(@"_api/search/query?querytext='SiteId:{0} AND contentclass:sts_web'&selectproperties='Path,Title,WebId,SiteId,contentclass'&trimduplicates=false", strSiteId);
                bool bContinueCount = true;

                string strLimit = "&rowlimit=" + RESTRowLimit;
                string strIterationQuery = strRestQuery + strLimit;
                int iRequest = 0;

                do
                {
                    IEnumerable<XElement> keysContent = RESTClientBase.GetSearchResultKeys(strIterationQuery);
                    List<XElement> keys = RESTClientBase.GetKeysOfType(keysContent, "WebId");
                    int localCount = keys.Count;

                    // keys is already dereferenced above, so the null test here never changes the
                    // outcome.
                    if ((keys != null) && (keys.Count > 0))
                    {
                        allCount += localCount;
                        iRequest++;
                        strIterationQuery = strRestQuery + "&startrow=" + (iRequest * RESTRowLimit).ToString() + strLimit;
                    }
                    else
                        bContinueCount = false;

                } while (bContinueCount);
            }
            catch (Exception)
            {
            }
            // Adds the root web to the count; this runs even after an exception.
            allCount++;

            return allCount;
        }

        /// <summary>
        /// Get all sites from Site collection by REST Search API.
        /// </summary>
        /// <returns>Collection of all sites.</returns>
        public Dictionary<string, SearchSiteObject> GetSiteColecction()
        {
            Dictionary<string, SearchSiteObject> keyValue = new Dictionary<string, SearchSiteObject>();

            try
            {
                string strRestQuery = SPAccessC.GetRestBaseURL();
                strRestQuery += string.Format(@"_api/search/query?querytext='contentclass:sts_site'&selectproperties='Path,Size,Title,WebId,SiteId'&sortlist='Size:descending'&trimduplicates=false");

                bool bContinueCount = true;

                string strLimit = "&rowlimit=" + RESTRowLimit;
                string strIterationQuery = strRestQuery + strLimit;
                int rowStart = 0;
                int iRequest = 0;

                do
                {
                    IEnumerable<XElement> keysContent = RESTClientBase.GetSearchResultKeys(strIterationQuery);

                    List<XElement> dsPath = RESTClientBase.GetKeysOfType(keysContent, "Path");
                    // The four key lists are matched by index, so each row must return Path, Size,
                    // SiteId and Title; a missing one shifts or overruns the pairing.
                    List<XElement> dsSize = RESTClientBase.GetKeysOfType(keysContent, "Size");
                    List<XElement> dsSiteId = RESTClientBase.GetKeysOfType(keysContent, "SiteId");
                    List<XElement> dsTitle = RESTClientBase.GetKeysOfType(keysContent, "Title");

                    int localCount = dsPath.Count;
                    rowStart += localCount; //Number of searched items

                    if ((dsPath != null) && (dsPath.Count > 0))
                    {
                        for (int i = 0; i < localCount; i++)
                        {
                            XElement dr = (XElement)dsSize[i].NextNode;
                            decimal sizeInKbyte = new decimal();
                            // A size that cannot be parsed becomes 0 instead of failing.
                            decimal.TryParse(dr.Value, out sizeInKbyte);

                            // Bytes divided by 1024, rounded to 4 places: 1536 becomes 1.5.
                            sizeInKbyte = Math.Round((sizeInKbyte / 1024), 4); //Size in Kbytes

                            string strSitePath = ((XElement)dsPath[i].NextNode).Value;

                            string strSiteId = ((XElement)dsSiteId[i].NextNode).Value;
                            // A SiteId that is not a Guid throws, which ends the listing with only
                            // the rows read so far.
                            Guid SiteId = new Guid(strSiteId);

                            string strSiteTitle = ((XElement)dsTitle[i].NextNode).Value;

                            // A duplicate SiteId makes Add throw, which is swallowed and stops
                            // paging, so later sites are lost.
                            keyValue.Add(SiteId.ToString(), new SearchSiteObject(SiteId, strSiteTitle, strSitePath, sizeInKbyte));
                        }
                        iRequest++;
                        strIterationQuery = strRestQuery + "&startrow=" + (iRequest * RESTRowLimit).ToString() + strLimit;
                    }
                    else
                        bContinueCount = false;
                } while (bContinueCount);
            }
            catch (Exception)
            {
            }

            return keyValue;
        }

    }

}
