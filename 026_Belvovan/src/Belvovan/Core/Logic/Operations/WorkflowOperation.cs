/*
 * Reports workflows per site collection. ProcessFarmOperation fills dtWorkflows through
 * GetFarmWorkflows with each workflow element found in the farm's feature definitions, each marked
 * Inactive with zero counts, and records the owning feature ids on the traverse. For each site
 * collection, GetSiteCollectionWorkflow blanks WORKFLOW, which isRowValuable then drops, when
 * audit-only mode is on and auditing is off, or when the admin filter rejects the collection.
 * Otherwise it writes a row for each workflow template of the opened web with live counts, then
 * rows for the farm workflows left in its private copy of dtWorkflows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belvovan.CommonCore;
using Belvovan.Datalayer;
using Belvovan.CPCommon;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;

using System.Globalization;
using System.Data;
using System.Diagnostics;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;


using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    public class WorkflowOperation : SummaryOperationBase
    {
        /// <summary>
        /// A blank WORKFLOW is how the methods below suppress a row.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            return Common.xc2string(workRow["WORKFLOW"]) != "";
        }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            //Workflow stuff in Aux0 (resourceCulture) Aux1 (bAuditOnlyon) Aux2 (user list)
            List<string> lstUserList = null;
            // Layout: [0] culture name, [1] "true"/"false", [2] semicolon-separated user list; an
            // unknown culture or a non-boolean [1] throws. Returns null without a user list,
            // otherwise its lowercased entries, and trv.lstProcessedUsers is reset to an empty
            // list.
            trv.resourceCulture = new CultureInfo(sAuxilliary[0]);
            this.bAuditOnlyOn = bool.Parse(sAuxilliary[1].ToLower());
            if (!String.IsNullOrEmpty(sAuxilliary[2]))
            {
                trv.lstProcessedUsers = new List<string>();
                lstUserList = new List<string>();
                lstUserList.AddRange(sAuxilliary[2].ToLower().Split(';'));
            }
            return lstUserList;
        }

        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            // The farm list is built from the local farm and the method reports true whether or
            // not enumeration failed.
            GetFarmWorkflows(SPFarm.Local);
            return true;
        }

        //Logic for processing for Site 
        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            // proceedWithProcessing decides whether this collection is reported; true is returned
            // either way.
            if (proceedWithProcessing(spSiteColl))
                GetSiteCollectionWorkflow(ref workRow, spSiteColl, level);

            return true;
        }

        /// <summary>
        /// Logs at Info level under the traverse timing switch without rethrowing, so a failing
        /// element, template or user costs only that item.
        /// </summary>
        private void LogException(Exception ex, string message)
        {
            // Dont throw exception as this will  not stop the traverse rather just log this exception and go ahead
            LoggingUtil.WriteTrace(TraceLevel.Info, "LogException WorkflowOperation: " + message + ": " + ex.ToString(), Traverse.TraverseTimingSwitch);

        }


        private void GetFarmWorkflows(SPFarm myFarm)
        {
            try
            {
                // A new table on each call replaces any earlier farm list; all four columns are
                // strings.
                dtWorkflows = new DataTable();
                dtWorkflows.Columns.Add("WORKFLOW", typeof(string));
                dtWorkflows.Columns.Add("STATUS", typeof(string));
                dtWorkflows.Columns.Add("ASSOCIATIONS", typeof(string));
                dtWorkflows.Columns.Add("INPROGRESS", typeof(string));

                foreach (SPFeatureDefinition featuredef in myFarm.FeatureDefinitions)
                {
                    try
                    {
                        // Element definitions are read in trv.resourceCulture, which
                        // ProcessAuxilliary sets.
                        foreach (SPElementDefinition elementDef in featuredef.GetElementDefinitions(trv.resourceCulture))
                        {
                            try
                            {
                                // The element type is compared case-insensitively, and the owning
                                // feature id is recorded for each workflow element found.
                                if (elementDef.ElementType.ToLower() == "workflow")
                                {
                                    trv.lstfeatidFeaturesOfInterest.Add(featuredef.Id);
                                    // An element without a Name attribute throws here and is
                                    // logged, skipping just that element.
                                    string myWFelement = elementDef.XmlDefinition.Attributes["Name"].Value;
                                    DataRow row = dtWorkflows.NewRow();
                                    row["WORKFLOW"] = myWFelement;
                                    row["STATUS"] = xcAdminResources.Inactive;
                                    row["ASSOCIATIONS"] = "0";
                                    row["INPROGRESS"] = "0";
                                    dtWorkflows.Rows.Add(row);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogException(ex, "GetFarmWorkflows - enumerating SPElementDefinition");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "GetFarmWorkflows - enumerating SPFeatureDefinition");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "GetFarmWorkflows:  ");
            }

        }

        //Available for both OOB and custom workflows.   Two ways to find templates:  one through iterating the webs, another 
        // through the features.
        /// <summary>
        /// Name = "WORKFLOW", DataType = "Text",     Name = "STATUS", DataType = "Text", 
        /// Name = "ASSOCIATIONS", DataType = "Text", Name = "INPROGRESS", DataType = "Text"
        /// This says "SiteCollectionLevel", but is actually setting the site level information from a SiteCollection-based set of data
        /// </summary>
        /// <param name="workRow"></param>
        /// <param name="site"></param>
        /// <param name="level"></param>
        public void GetSiteCollectionWorkflow(ref DataRow workRow, SPSite site, SPLevel level)
        {
            try
            {
                string admins = "";
                bool[] changes = new bool[10];
                bool siteActivatedAudit = false;
                // changes is a ten-slot buffer handed to IsAuditEnabled; only the returned flag is
                // used here.
                siteActivatedAudit = trv.IsAuditEnabled(ref changes, site.Audit);
                if (bAuditOnlyOn && !siteActivatedAudit)
                {
                    workRow["WORKFLOW"] = "";
                    return;
                }

                // admins collects site admin logins as "login; " entries; the admin filter is
                // applied only when trv.lstAux is set.
                GetSiteCollectionAdmins(ref workRow, site, ref admins);
                bool isUserIncluded = true;
                if (trv.lstAux != null)
                {
                    isUserIncluded = IsAdministratorIncluded(ref admins);
                }
                if (!isUserIncluded)
                {
                    workRow["WORKFLOW"] = "";
                    return;
                }

                SPWorkflowManager wfMgr = site.WorkflowManager;
                string strNulled = xcAdminResources.Inactive;
                string strNotNulled = xcAdminResources.Active;
                DataTable dtworkflows = null;
                if (dtWorkflows != null)
                {
                    // Clone copies only the schema, so rows are imported one by one into a private
                    // copy; removals for this collection leave dtWorkflows intact for the next
                    // one.
                    dtworkflows = dtWorkflows.Clone();
                    for (int i = 0; i < dtWorkflows.Rows.Count; i++)
                    {
                        dtworkflows.ImportRow(dtWorkflows.Rows[i]);
                    }
                }
                //Site-level work item exercising...
                using (SPWeb web = site.OpenWeb())
                {
                    if (web.WorkflowTemplates.Count > 0)
                    {
                        foreach (SPWorkflowTemplate wfTemplate in web.WorkflowTemplates)
                        {
                            try
                            {
                                DataRow busyRow = workRow.Table.NewRow();
                                //The current row gets used multiple times and contains author, size etc here for which no need to add a new row!
                                trv.CloneRow(ref workRow, ref busyRow);
                                workRow["WORKFLOW"] = wfTemplate.Name;
                                // StatusColumn true is reported as Active and false as Inactive;
                                // association and running counts cover the whole site collection.
                                workRow["STATUS"] = wfTemplate.StatusColumn ? strNotNulled : strNulled;
                                workRow["ASSOCIATIONS"] = wfMgr.CountWorkflowAssociations(wfTemplate, site).ToString();
                                workRow["INPROGRESS"] = wfMgr.CountWorkflows(wfTemplate, site).ToString();

                                trv.RenewRow(workRow, level);

                                // trv.RemoveRow receives the private copy and the template name;
                                // any rows still in the copy afterwards are reported by the loop
                                // below.
                                trv.RemoveRow(ref dtworkflows, wfTemplate.Name);
                            }
                            catch (Exception ex)
                            {
                                LogException(ex, "GetSiteCOllectionWorkflow - enumerating SPWorkflowTemplates");
                            }
                        }
                    }
                }
                //Add the workflows listed for the feature, but not present in this instance's web.WorkflowTemplates
                if (dtworkflows != null)
                {
                    // Farm workflows still in the copy keep the defaults from GetFarmWorkflows:
                    // Inactive, zero associations and zero in progress.
                    foreach (DataRow wflowfromfeatures in dtworkflows.Rows)
                    {
                        DataRow busyRow = workRow.Table.NewRow();
                        trv.CloneRow(ref workRow, ref busyRow);
                        workRow["WORKFLOW"] = wflowfromfeatures["WORKFLOW"];
                        workRow["STATUS"] = wflowfromfeatures["STATUS"];
                        workRow["ASSOCIATIONS"] = wflowfromfeatures["ASSOCIATIONS"];
                        workRow["INPROGRESS"] = wflowfromfeatures["INPROGRESS"];
                        trv.RenewRow(workRow, level);
                    }
                    if (dtworkflows != null) dtworkflows.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure ends this collection's workflow rows and is only logged.
                LogException(ex, "GetSiteCollectionWorkflow: for site " + site.Url.ToString());
            }
        }

        /// <summary>
        /// Appends each site admin's login followed by "; ", e.g. two admins give "a; b; ". workRow
        /// is not touched, and a failure while listing users is logged, leaving admins with what
        /// was gathered so far.
        /// </summary>
        public void GetSiteCollectionAdmins(ref DataRow workRow, SPSite site, ref string admins)
        {
            SPWeb objWeb = null;
            using (objWeb = site.OpenWeb())
            {
                try
                {
                    foreach (SPUser user in objWeb.SiteUsers)
                    {
                        try
                        {
                            if (user.IsSiteAdmin)
                            {
                                admins = admins + user.LoginName + "; ";
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "GetSiteCollectionAdmins - enumerating SPUsers");
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    LogException(ex, "GetSiteCollectionAdmins exception for " + site.Url.ToString());
                }
            }
        }
    }
}
