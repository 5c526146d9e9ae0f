/*
 * Checks every link in SharePoint Links lists and records the broken ones as report rows.
 * ProcessListReport picks lists built from the Links template that hold items and hands them to
 * TestLinksForList. TestLinksForList reads the items in batches, resolves each URL against the
 * web's address and sends it a HEAD request. A failed link is written into the shared workRow and
 * added to its table, and the row is then replaced so later items start fresh. The
 * IsThisABrokenLink flag is shared state: ProcessWebReports and ProcessListReport clear it,
 * TestLinksForList sets it, and isRowValuable reports it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Principal;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using galsaRio.Logic;
using xcStandardLib;
using System.Net;
using System.Linq;



namespace Belvovan.Core.Logic.Operations.Analysis
{
    internal class BrokenLinksOperation : OperationBase
    {
        /// <summary>
        /// Running totals across all lists this instance handles; they are plain instance fields
        /// updated without locking.
        /// </summary>
        private int listsProcessed = 0;
        private int linksProcessed = 0;
        private int badlinksFound = 0;
        /// <summary>
        /// True only while the row in hand describes a failed link; isRowValuable reads it.
        /// </summary>
        private bool IsThisABrokenLink = false;
        
        /// <summary>
        /// Sets base-class flags: work per list, report at site level, and no parallel processing.
        /// </summary>
        public BrokenLinksOperation()
        {
            ProcessLists = true;
            SiteLevelReport = true;
            AllowParallelProcessing = false;
        }

        /// <summary>
        /// Returns the shared flag, so a row counts as valuable only after a failed link was found
        /// and before the flag is cleared again.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            if (IsThisABrokenLink)
                return true;
            return false;
        }

        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            // Clears the flag at web level so a result left over from an earlier list is not
            // reported for this web.
            IsThisABrokenLink = false;
        }

        public override void ProcessListReport(SPList list, ref DataRow workRow)
        {
            // Only lists whose base template prints as "Links" and that have at least one item are
            // tested; every other list just leaves the flag cleared.
            if (list.BaseTemplate.ToString() == "Links" && list.ItemCount > 0)
            {
                TestLinksForList(list.ParentWeb, ref workRow, list);
                listsProcessed = listsProcessed + 1;
                return;
            }
            IsThisABrokenLink=false;
        }

        public void TestLinksForList(SPWeb spweb, ref DataRow workRow, SPList list)
        {
            // Handle each item in this list
            var  Desc = "";
            var  Url = "";
            var requestResult = "";
            var errText = "";
            var writeLinkInfo = false;

            IsThisABrokenLink = false;

            // Collects every item ID first, asking only for the ID field, to seed the first batch
            // request.
            List<int> not_brache_items_ids = new List<int>();
            SPListItemCollection not_brache_items = list.GetItems(new string[]{"ID"});
            foreach(SPListItem item in not_brache_items)
            {
                not_brache_items_ids.Add(item.ID);
            }

            int count_of_items_to_return = 50;
            int index_of_pack = 0;
            // Batch count is ItemCount / 50 + 1 in integer division: 120 items give 2 + 1 = 3
            // batches, and 100 items also give 3.
            index_of_pack = list.ItemCount / count_of_items_to_return + 1;
            
            System.Collections.Generic.List<int> idOfLast = null;
            var webUri = new Uri(spweb.Url);
            for (int i = 0; i < index_of_pack; i++)
            {
                // The first call gets the full ID list; each call hands back through idOfLast the
                // list passed to the next call.
                SPListItemCollection currentPack = ListItemsCommon.GetListItemsColl(idOfLast == null ? not_brache_items_ids : idOfLast , list, "", count_of_items_to_return, null, out idOfLast);

                foreach (SPListItem item in currentPack)
                {
                    linksProcessed++;
                    // Per-item state is reset so a result from the previous link never carries
                    // over into this one.
                    IsThisABrokenLink = false;
                    writeLinkInfo = false;
                    errText = "";
                    requestResult = "";

                    // ListTitle is written for every item, so the row carries the current list
                    // title even when nothing is added.
                    workRow["ListTitle"] = list.Title;
                    if (item["URL"] != null)
                    {
                        string val = item["URL"].ToString();
                        var link = new SPFieldUrlValue(val);
                        Desc = link.Description;
                        Url = link.Url;

                        // Relative URLs are resolved against the web's URL; an absolute Url keeps
                        // its own host.
                        var uri = new Uri(webUri, Url);
                        
                        var request  = (HttpWebRequest)null;
                        var fileRequest = (FileWebRequest)null;
                        var TestMe = "file://";
                        try
                        {
                            if (uri.ToString().Contains(TestMe) == false)
                            {
                                request = (HttpWebRequest)WebRequest.Create(uri);
                                request.Timeout = 15000;
                                request.Method = "HEAD";
                            }
                            else
                            {
                                fileRequest = (FileWebRequest)WebRequest.Create(uri);
                                fileRequest.Timeout = 15000;
                                fileRequest.Method = "HEAD";
                            }
                        }
                        catch
                        {
                            // A URL whose scheme cannot be turned into either request type throws
                            // here, and the item is skipped without being counted as broken.
                            continue;
                        }
                        

                        if (request != null)
                        {
                            // Windows credentials go only to the web's own host.
                            bool sameHost = string.Equals(uri.Host, webUri.Host, StringComparison.OrdinalIgnoreCase);
                            // The lambda writes requestResult, errText and writeLinkInfo, which
                            // the code after it reads.
                            xcSecurity.RunWithElevatedPrivileges(() =>
                            {
                                try
                                {
                                    request.UseDefaultCredentials = sameHost;
                                    // GetResponse throws WebException for error status codes, so
                                    // any 4xx or 5xx other than the 401 case below lands in the
                                    // general catch.
                                    var response = request.GetResponse() as HttpWebResponse;
                                    requestResult = response.StatusCode.ToString();
                                    if (response != null)
                                    {
                                        response.Close();
                                    }

                                    IsThisABrokenLink = false;
                                }
                                catch (WebException wex) when (!sameHost && wex.Response is HttpWebResponse && ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    // Another host answered and asks for a sign-in that is not sent to it: the link is not broken.
                                    requestResult = HttpStatusCode.Unauthorized.ToString();
                                    wex.Response.Close();
                                    IsThisABrokenLink = false;
                                }
                                catch (Exception ex)
                                {
                                    // Any other failure, including timeouts, DNS errors and error
                                    // statuses, marks the link broken and keeps the exception
                                    // message for the report.
                                    errText = ex.Message;
                                    writeLinkInfo = true;
                                    IsThisABrokenLink = true;
                                    badlinksFound = badlinksFound +1;
                                }
                            });
                        }

                        if (fileRequest != null)
                        {
                            try
                            {
                                fileRequest.GetResponse();
                                IsThisABrokenLink = false;
                            }
                            catch(Exception ex)
                            {                                                  
                                // An exception whose text contains "denied" or "Logon" means the
                                // path answered but needs access, so it is not reported; any other
                                // file error is.
                                string deniedNeedle = "denied";
                                string logonNeedle = "Logon";
                                if (ex.ToString().Contains(deniedNeedle) == false && ex.ToString().Contains(logonNeedle) == false)
                                {
                                    errText = ex.Message;
                                    writeLinkInfo = true;

                                    IsThisABrokenLink = true;
                                    badlinksFound = badlinksFound + 1;
                                }
                            }
                        }

                        // Only failed links fill and add a row; a successful link leaves workRow
                        // unadded.
                        if (writeLinkInfo)
                        {
                            workRow["LinkTitle"] = Desc;
                            workRow["LinkURL"] = Url;
                            workRow["Item"] = item.Name;
                            workRow["ItemID"] = item.ID;
                            workRow["ListURL"] = item.Url;
                            workRow["ListID"] = item.ParentList.ID;
                            workRow["ReturnCode"] = requestResult;
                            workRow["ErrorDescription"] = errText;

                            // The filled row is added to its table, and workRow (passed by ref) is
                            // swapped for the row returned by trv.RenewRowSimple, so the next
                            // failure writes into a new row and the caller sees that new row.
                            workRow.Table.Rows.Add(workRow);
                            workRow = trv.RenewRowSimple(workRow, SPLevel.ITEM);

                            // Clears the flag so the row already added is not reported again
                            // through isRowValuable.
                            IsThisABrokenLink = false;
                        }
                    }
                }
            }
        }
    }
}
