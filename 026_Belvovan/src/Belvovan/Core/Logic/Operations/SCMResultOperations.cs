/*
 * Builds a report of search-term scan results over a start and end date, either from cached
 * database rows or by walking the selected lists live. On the cached path, GetSQL4Cached builds
 * the query and ProcessCachedReportData renames terms, drops placeholder rows and shortens list
 * URLs. On the live path, ProcessListReport reads the scan rows for one list, pages through its
 * items and adds one report row per term found in each item. ProcessAuxilliary decides which path
 * a site collection takes, and InitProps fills the term list that the live path reads.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using System.Security.Cryptography;

using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Datalayer;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic; 
using quaveRex.Logic.CommonProcessing;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Scheduling;
using CPCACommon;

namespace Belvovan.Core.Logic.Operations
{
    public class SCMResultOperations : OperationBase 
    {
        /// <summary>
        /// Filled by InitProps and read only by ProcessListReport; the cached path loads its own
        /// copy.
        /// </summary>
        private List<SubQuestionResponseDto> SearchTerms = new List<SubQuestionResponseDto>();
        public SCMResultOperations()
        {
            // These flags make the base class walk the selected lists and take a start and end date; report
            // columns are not filled unless a step asks for them.
            ProcessLists = true;
            ProcessSelectedContent = true;
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
            AllwaysPopulateReportColumns = false;
        }
        /// <summary>
        /// Needs at least three slots: slots 0 and 1 are overwritten with the report dates, and
        /// slot 2 must parse as a boolean. For example, "True" turns off live site collection
        /// processing, and a string other than true or false throws FormatException.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            sAuxilliary[0] = trv.asOfDate.ToString();
            sAuxilliary[1] = trv.asOfDateEnd.ToString();
            var SDA = Convert.ToBoolean(sAuxilliary[2]);
            AlwaysProcessSiteCollectionLive = !SDA;
            return null;
        }
        protected override void InitProps()
        {
            SearchTerms = PIICommon.listSearchTerms();
        }

        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            hshParm.Add("@STARTDATE", galsaRio.Logic.Common.xcDate2String(trv.asOfDate));
            hshParm.Add("@ENDDATE", galsaRio.Logic.Common.xcDate2String(trv.asOfDateEnd));
            sb.Append(trv.DBManager.getSQL("SQL_Reports", "GET_SCM_SCAN_RESULTS_REPORT", hshParm));            
            // Appended after the stored query so the selection filter, using alias "d.", narrows
            // its rows.
            Traverse.AddSelectionWhere(sb, guid, type, trv.selection, "d.", true, true);
        }
        public override void ProcessCachedReportData(ref DataTable dt)
        {
			List<SubQuestionResponseDto> searchTerms = PIICommon.listSearchTerms();
            List<DataRow> rowsToDelete = new List<DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                // Any id above -1 names a search term; -1 marks an item scanned with no specific
                // term.
                int sid = Convert.ToInt32(row["SEARCHTERMID"]);
				string TermName = xcAdminResources.TermRecorded;
                // A term id not found in the list keeps the TermRecorded text rather than failing.
                if (sid > -1)
                {
                    SubQuestionResponseDto searchTerm = searchTerms.FirstOrDefault(st => st.SubQuestion.SubQuestionId == sid);
                    if (searchTerm != null)
                        TermName = searchTerm.SubQuestion.Title.ToString();
                }
                else if (dt.AsEnumerable().Where(fn => fn.Field<string>("ITEMNAME") == row["ITEMNAME"].ToString() &&
                        fn.Field<Guid>("LISTGUID") == (Guid)row["LISTGUID"] && fn.Field<int>("ITEMNO") == Convert.ToInt32(row["ITEMNO"])).Any(rows => rows.Field<long>("SEARCHTERMID") != -1L))
                {
                        // Rows are collected and removed after the loop because removing from
                        // dt.Rows during the foreach would throw InvalidOperationException.
                        rowsToDelete.Add(row);
                }                
                row["TERMNAME"] = TermName;
                string[] SegUrl = row["LISTURL"].ToString().Split('/');
                string ListRelUrl = row["LISTURL"].ToString();
                string webUrl = row["WEBURL"].ToString();
                // Cuts WEBURL's length off the front without checking the prefix. For example,
                // WEBURL "/sites/a" with LISTURL "/sites/a/Docs/Forms/AllItems.aspx" gives
                // "/Docs/Forms/AllItems.aspx", and a WEBURL longer than LISTURL throws
                // ArgumentOutOfRangeException.
                string listUrlNew = ListRelUrl.Remove(0, webUrl.Length);
                string[] URLs = listUrlNew.Split('/');
                // The split starts with an empty segment, so URLs[1] is the first folder. For
                // example, "/Lists/Tasks" gives LISTNAME "Lists" and, with no "aspx", LISTURL
                // "/Lists".
                if (URLs.Length > 1)
                {
                    row["LISTNAME"] = URLs[1];
                    if (listUrlNew.Contains("aspx"))
                    {
                        row["LISTURL"] = listUrlNew;
                    }
                    else
                    {
                        row["LISTURL"] = string.Format("/{0}", URLs[1]);
                    }
                    
                }
                row["ITEMNO"] = Convert.ToInt32(row["ITEMNO"]);
            }
            foreach (var rowtoDelete in rowsToDelete)
            {
                dt.Rows.Remove(rowtoDelete);
            }
        }

        public override void ProcessListReport(IxcCPList list, ref DataRow workRow)
        {
            string WEBGUID = list.ParentWeb.ID.ToString();
            string SITEGUID = list.ParentWeb.Site.ID.ToString();
            string LISTGUID = list.ID.ToString();
            string FARMGUID = list.ParentWeb.Site.WebApplication.Farm.Id.ToString();
            string WAPGUID = list.ParentWeb.Site.WebApplication.Id.ToString();
            string WAPNAME = list.ParentWeb.Site.WebApplication.DisplayName;
            string SITENAME = list.ParentWeb.Site.RootWeb.Title;
            string WEBNAME = list.ParentWeb.Title;
            string SITEURL = list.ParentWeb.Site.Url;
            string WEBURL = list.ParentWeb.Url;            
            // Lists with no items are skipped, so no database call is made and no rows are added.
            if (list.ItemCount > 0)
            {
                xcDataManager dc = CommonC.OpenAdminConnection("MAIN");
                var hshParm = new Dictionary<string, object> { { "@FARMGUID", FARMGUID.ToString() }, { "@WAPGUID", WAPGUID.ToString() }, { "@SITEGUID", SITEGUID.ToString() }, { "@WEBGUID", WEBGUID.ToString() }, { "@LISTGUID", LISTGUID.ToString() }, { "@STARTDATE", trv._asOfDate }, { "@ENDDATE", trv._asOfDateEnd } };
                DataTable dt = dc.GetDataTable("ScannedItems", "MAIN", "SQL", "SELECT_SCAN_ITEMS_BY_LIST", hshParm);
                // The connection is closed before the items are walked; later matching runs only
                // against the in-memory table.
                dc.CloseAll();
                try
                {
                    List<int> lstItemIds = SPAccessC.GetListItemIds(list);
                    int iMaxChunk = 50;
                    int nbItems = list.ItemCount;
                    List<DataRow> TermFoundDr = new List<DataRow>();
                    // Number of pages of at most 50 ids each. For example, 120 items give
                    // Math.Ceiling(2.4) = 3 passes.
                    var nbChunk = nbItems > 0 ? Math.Ceiling((double)nbItems / iMaxChunk) : 0;
                    if (nbChunk > 0)
                    {
                        List<int> nextItemIds = null;
                        for (int ci = 0; ci < nbChunk; ci++)
                        {
                            // The first pass reads from the full id list; each pass hands back the
                            // ids still to read through nextItemIds, which feeds the next pass.
                            IxcCPListItemCollection ilic = ListItemsCommon.GetIListItemsColl(nextItemIds == null ? lstItemIds : nextItemIds, list, "", iMaxChunk, null, out nextItemIds);
                            if (ilic != null)
                            {
                                foreach (IxcCPListItem li in ilic)
                                {
                                    // Matches this item's scan rows by item number and keeps only
                                    // real term ids, so one item may yield several terms.
                                    List<int> SearchTermsFound = dt.AsEnumerable().Where(dr => Convert.ToInt32(dr["ListItemNo"]) == li.Id && Convert.ToInt32(dr["SearchTermId"]) > -1).Select(dr => Convert.ToInt32(dr["SearchTermId"])).ToList();
                                    List<string> TermNames = new List<string>();
                                    if (SearchTermsFound.Count > 0)
                                    {
                                        foreach (int Id in SearchTermsFound)
                                        {
                                            var searchTerm = SearchTerms.FirstOrDefault(st => st.SubQuestion.SubQuestionId == Id);
                                            var sTitle = searchTerm != null ? searchTerm.SubQuestion.Title : xcAdminResources.TermRecorded;
                                            TermNames.Add(sTitle);
                                        }
                                    }
                                    else
                                    {
                                        // Items with no term id are matched by file name; for
                                        // non-folders, any scan row with that name counts the item
                                        // as recorded.
                                        if(li.FileSystemObjectTypeAsString != "Folder")
                                        {
                                            TermFoundDr = dt.AsEnumerable().Where(dr => dr.Field<string>("FileName") == li.File.Name).ToList();
                                        }    
                                        if (TermFoundDr.Any())
                                        {
                                            TermNames.Add(xcAdminResources.TermRecorded);
                                        }
                                        else
                                        {
                                            TermNames.Add(xcAdminResources.TermNotRecorded);
                                        }
                                    }

                                    // One report row per term name is appended to workRow's table;
                                    // workRow itself is left unfilled.
                                    foreach (string TermName in TermNames)
                                    {
                                        DataRow workRowClone = workRow.Table.NewRow();
                                        workRowClone["FARMGUID"] = FARMGUID;
                                        workRowClone["WAPGUID"] = WAPGUID;
                                        workRowClone["SITEGUID"] = SITEGUID;
                                        workRowClone["WEBGUID"] = WEBGUID;
                                        workRowClone["LISTGUID"] = LISTGUID;
                                        workRowClone["WAPNAME"] = WAPNAME;
                                        workRowClone["SITENAME"] = SITENAME;
                                        workRowClone["SITEURL"] = SITEURL;
                                        workRowClone["WEBNAME"] = WEBNAME;
                                        workRowClone["WEBURL"] = WEBURL;
                                        workRowClone["LISTNAME"] = list.Title;
                                        workRowClone["LISTURL"] = li.ParentList.DefaultViewUrl;
                                        workRowClone["ITEMNO"] = Convert.ToInt32(li.Id);
                                        workRowClone["ITEMNAME"] = li.Name;
                                        workRowClone["TERMNAME"] = TermName;
                                        workRow.Table.Rows.Add(workRowClone);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so rows already added for this list
                    // stay and the report goes on with other lists.
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: Exception while processing list '" + list.Title + "'. " + ex.ToString(), PIICommon.SDASwitch);
                }
            }
        }
    }
}
