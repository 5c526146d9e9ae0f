/*
 * Runs scheduled or interactive admin jobs, builds the site-change summary table, manages the
 * scheduled-job list and turns jobs into XML and back. RunOperations first gives a shared
 * scheduler hook the chance to handle the job. If that hook does not, it dispatches on the job
 * code: some codes are handled inline, and the rest pick an operation object that runs once at the
 * end. DeleteScheduledJobs and ShowMonitoredJobs both use IsScheduleAdministrator to decide which
 * jobs the caller may see or remove. SerializeOperation2XML writes the scope XML followed by the
 * parameter XML, and DeSerializeOperationFromXML reads them back by position, so the two must keep
 * the same child order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Xml;
using System.Threading;
using System.Web;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using Belvovan.Datalayer;
using Belvovan.AdminBridge.Logic.Operations;
using System.Globalization;
using Belvovan.Core.Logic.Operations;
using Belvovan.CommonCore;
using galsaRio.Logic;
using galsaRio.Reports;
using Belvovan.CPCommon;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Operations.Actions;
using System.IO;
using System.ServiceModel;

namespace Belvovan.AdminBridge.Logic.Bridge
{
    public class xcScheduleA
    {
        /// <summary>
        /// Runs one job against the selected tree nodes; isScheduled controls whether a failure in
        /// the site-modification branch is rethrown or recorded in job.sStatus. Job codes that no
        /// case matches run nothing and return quietly.
        /// </summary>
        public static void RunOperations(xcJobDataContract job, List<PTTreeNode> selection, bool isScheduled)
        {
            // common guard for all jobs
            PTTreeNode common = SelectionCommon.getCommonScope(selection);
            // When the shared scheduling routine reports that it handled the job, no job-code
            // dispatch happens here at all.
            if (SchedulingCommon.RunOperations(job, selection, isScheduled, common))
                return;

            ActionManager am = new ActionManager();

            // Stays null for codes handled inline; the cases that set it are run together through
            // ProcessJob after the switch.
            OperationBase action = null;
            ProgressMonitor progressMonitor = new ProgressMonitor();

            List<string> PolicyIdList = new List<string>();
            // Each case either finishes the work itself and breaks, or only assigns action so the
            // shared call after the switch does the work.
            switch (job.sJobCode)
            {
                case "ManagePolicy":
                    // The parameter XML deserializes into the policy that SaveAndRegisterPolicies
                    // saves, and that call can give it a new PolicyId.
                    PolicyData policyInputData = CoreCommon.DeserializeXMLToObject<PolicyData>(job.sParmXml);
                    // The id is saved before saving so that a change can be detected afterwards.
                    int oldPolicyId = policyInputData.PolicyId;
                    PolicyActions.SaveAndRegisterPolicies(policyInputData, job.TaskID, selection, common);

                    // A changed id means the policy was stored under a new identity, so records
                    // tied to the earlier id are relinked to it.
                    if (policyInputData.PolicyId != oldPolicyId)
                    {
                        //connection policy definition to old history records.
                        Belvovan.Core.Logic.Operations.Support.GovernancePolicy.UpdatePolicyIdRelatedRecords(policyInputData, job);
                    }
                    break;
                case "TaskTypeControlPointPolicies":
                    // Fetches the control point policies for the common scope's type over the full
                    // date range, limited to the selection and this task.
                    DataSet policyDS = CPReportsCommon.GetControlPointPolicies(null, common.type, "", job.sUser, "", "true", "", DateTime.MinValue, DateTime.MaxValue, selection, true, job.TaskID);
                    // Several rows can carry the same PolicyId, so ids are collected without
                    // repeats; rows with ids 5, 5, 7 give the list [5, 7].
                    foreach (DataRow drPolicy in policyDS.Tables[0].Rows)
                    {
                        if (!PolicyIdList.Contains(drPolicy["PolicyId"].ToString()))
                        {
                            PolicyIdList.Add(drPolicy["PolicyId"].ToString());
                        }
                    }
                    // Re-registration is called only when at least one policy was found.
                    if (PolicyIdList.Count > 0)
                    {
                        PolicyActions.ReRegisterPolicies(PolicyIdList, job.TaskID);
                    }
                    break;
                case "SynchronizeGroups":
                    GroupData groupData = new GroupData();
                    // The parameter XML here is a single string naming the group's scope, and it
                    // is used to load the group's properties into groupData.
                    string groupSelScope = CoreCommon.DeserializeXMLToSimple<string>(job.sParmXml);
                    string groupName = string.Empty;
                    GroupMgmtSupport.GetGroupProperties(groupSelScope, groupData, ref groupName);
                    GroupMgmtSupport.SynchronizeSelection(job.TaskID, groupData, selection, null, false, true);
                    break;
                case "Discovery":
                    // The requesting user is stored in a static field, so it is shared by every
                    // discovery that runs in this process.
                    DiscoverySingleton.attemptingUser = job.sUser;
                    Traverse trav = null;
                    List<PTTreeNode> selectionFiltered = selection;

                    // A selection made of exactly one FARM node is replaced by null, which
                    // FullDiscovery receives as a request to cover everything; for any other
                    // selection, the nodes are passed through unchanged.
                    if (selection != null && selection.Count == 1 && selection[0].type == "FARM") //full discovery
                    {
                        selectionFiltered = null;
                    }
                    SPACompatible.SetDiscoveryMethod();
                    // trav is always null here, and the start time passed in is the moment the job
                    // runs.
                    DiscoveryOperation.FullDiscovery(job.TaskID, trav, DateTime.Now, HttpContext.Current, selectionFiltered);
                    break;
                case "ArchiveAuditLog":
                    try
                    {
                        // The archive destination and the processing interval come from
                        // application settings, not from the job.
                        string strConnectString = LibCommon.getAppSettings("ArchiveAuditLogConnectionString");
                        int processInterval;
                        // A missing or non-numeric interval setting falls back to 1.
                        if (!Int32.TryParse(LibCommon.getAppSettings("ArchiveAuditLogProcessInterval"), out processInterval))
                        {
                            processInterval = 1;
                        }
                        // DaysToRetain must be present in the job parameters and be a whole
                        // number; otherwise the parse throws and falls into the catch below.
                        PropertyDict parameters = SchedulingCommon.turnXMLParametersIntoHashtable(job.sParmXml);

                        new Belvovan.Core.Logic.AuditTransfer(selection, Int32.Parse(parameters["DaysToRetain"].ToString()), processInterval, strConnectString, job.TaskID).RunAuditLogTransfer();
                    }
                    catch (Exception ex)
                    {
                        // Failures are written to the audit-transfer trace switch and are not
                        // rethrown, so the job returns normally even if the transfer failed.
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.Core.Logic.AuditTransfer.AuditTransferSwitch, 662);
                    }
                    break;
                case "SetCollection":
                // Both codes use the same site collection operation, which tells them apart
                // through the job it is given.
                case "SetAudit":  	//  audit
                    action = new SetSiteCollectionPropertiesOperation();
                    break;
                case "SetSite":
                case "DuplicateSite":
                    // The DataSet named UserData carries the change summary table built below to
                    // ManageSite.
                    DataSet ds = new DataSet("UserData");

                    SiteData Data = CoreCommon.DeserializeXMLToObject<SiteData>(job.sParmXml);
                    // The scheduler helper updates the deserialized site data with details from
                    // the job and selection before it is cached or summarized.
                    SchedulingCommon.UpdateActionData(job, selection, Data);

                    // The site data is cached under the task id before ManageSite runs.
                    Traverse.SetTaskCache(job.TaskID, Data);
                    // Builds the Section/Value summary of the requested changes as the dataset's
                    // only table.
                    DataTable updateTable = xcScheduleA.InitializeChanges(Data);
                    ds.Tables.Add(updateTable);

                    string error = "";
                    try
                    {
                        ActionManagerA amA = new ActionManagerA();
                        amA.ManageSite(job.TaskID, job.sUser, Data, common.guid.ToString(), common.type, ds, true);
                    }
                    catch (Exception ex)
                    {
                        // An interactive run passes the exception on to the caller unchanged; only
                        // a scheduled run turns it into status text.
                        if (!isScheduled)
                        {
                            throw;
                        }

                        error = CoreCommon.GetExceptionString(ex);
                    }

                    // The status always starts with the warnings gathered on the site data; for
                    // example, warnings "W1" and error "E" give the status "W1 E".
                    if (string.IsNullOrEmpty(error))
                    {
                        job.sStatus = Data.sWarnings;
                    }
                    else
                    {
                        job.sStatus = Data.sWarnings + " " + error;
                    }
                    break;

                case "ChangeSPAlerts":
                    // The parameter XML holds a list of alerts, and all of them are updated in one
                    // call with the selection.
                    List<xcSharePointAlert> SPAlerts = CoreCommon.DeserializeXMLToObject<List<xcSharePointAlert>>(job.sParmXml);
                    SPAlertsCommon.UpdateMultipleAlerts(SPAlerts, job.TaskID, job.sUser, true, selection);

                    break;

                case "SetListProperties":
                case "DuplicateListProperties":
                    action = new SetListPropertiesOperation();
                    break;
                case "DeleteSite":
                    // The delete request comes from the parameter XML, and the selection and
                    // requesting user are added before it is handed on.
                    SiteDelete sDel = CoreCommon.DeserializeXMLToObject<SiteDelete>(job.sParmXml);
                    sDel.selection = selection;
                    sDel.sScheduledCurrentUser = job.sUser;

                    ActionManagerA amADel = new ActionManagerA();
                    amADel.DeleteSite(job.TaskID, job.sUser, sDel, common.guid.ToString(), common.type);
                    break;

                case "SetSPAlerts":
                    // A single alert comes from the parameter XML and gets the selection and
                    // requesting user added before it is inserted.
                    xcSharePointAlert spa = CoreCommon.DeserializeXMLToObject<xcSharePointAlert>(job.sParmXml);
                    spa.selection = selection;
                    spa.sScheduledCurrentUser = job.sUser;

                    SPAlertsCommon.InsertSPAlert(spa, job.TaskID, true);
                    break;
                case "CollectionFeatures":
                case "WebsiteFeatures":
                    action = new SetFeaturesOperation();
                    break;
                case "MigrateUser":
                    action = new MigrateUserOperation();
                    break;
                case "RemoveWorkflow":
                case "AssociateWorkflow":
                    action = new AssociationWorkflowsOperation();
                    break;
                case "AutoAddUsersToCP":
                    action = new AutoAddUsersToCPOperation();
                    break;
                case "DuplicatePermissionLevels":
                    action = new DuplicatePermLevelsOperation();
                    break;
                case "DeleteList":
                    action = new DeleteListsOperation();
                    break;
                case "CreateManagedMetadata":
                case "SetColumnMetadata":
                case "CreateManagedMetadataO365":
                case "SetColumnMetadataO365":
                    // For these four codes, SPACompatible picks the operation object based on the
                    // job code.
                    action = SPACompatible.CreateVersionSpecificOperations(job.sJobCode);
                    break;
                case "SubmitPII":
                    action = new PersonallyIdentifiableInfoOperation();
                    break;
                case "PurgeData":
                    action = new StorageMaintenanceOperation();
                    break;
                case "FarmUserCount":
                    action = new GetFarmUserCountOperation();
                    break;
                case "GrantAccessRights":
                    action = new GrantAccessRightsOperation();
                    break;
            }

            // Runs the operation chosen in the switch, with the same task id, job, selection and
            // common scope for every kind of operation.
            if (action != null)
            {
                action.ProcessJob(job.TaskID, job, selection, common);
            }
        }

        #region Site Modification

        /// <summary>
        /// Get the table to display site modifications
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static DataTable InitializeChanges(SiteData Data)
        {
            // Returns a two-column Section/Value table listing the requested site changes in
            // display order. Every group opens with a heading row whose Value is empty, and the
            // heading is added even when none of its changes is flagged. Each detail row appears
            // only when its modify flag is set. When Data is null, the table has columns but no
            // rows.
            SiteData currentData = Data;

            DataTable table = new DataTable("xyz123");

            // Both columns are strings and read-only.
            DataColumn dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "Section";
            dc.Caption = "Section";
            dc.ReadOnly = true;
            dc.Unique = false;
            table.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "Value";
            dc.AutoIncrement = false;
            dc.Caption = "Value";
            dc.ReadOnly = true;
            dc.Unique = false;
            table.Columns.Add(dc);

            if (Data != null)
            {
                currentData = Data;

                DataRow dr = null;

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteTheme;
                dr["Value"] = "";
                table.Rows.Add(dr);

                // Each detail row below is added only when its matching modify flag is true, and
                // it follows its group's heading row.
                if (currentData.blnMdfTheme == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifySiteTheme;
                    dr["Value"] = currentData.Themestr;
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteIcon;
                dr["Value"] = "";
                table.Rows.Add(dr);

                if (currentData.blnSetSiteTitle == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifySiteTitle;
                    // An empty or whitespace-only title shows the Blank resource text instead;
                    // filled values and Blank both get a trailing space.
                    if (!string.IsNullOrEmpty(currentData.SiteTitle.Trim()))
                    {
                        dr["Value"] = currentData.SiteTitle + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnSetSiteDesc == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifySiteDescription;
                    if (!string.IsNullOrEmpty(currentData.SiteDesc.Trim()))
                    {
                        dr["Value"] = currentData.SiteDesc + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnMdfIcon == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyIconURL;
                    // The icon fields are checked for null before trimming, unlike the title and
                    // description above.
                    if (currentData.IconURL != null && !string.IsNullOrEmpty(currentData.IconURL.Trim()))
                    {
                        dr["Value"] = currentData.IconURL + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyIconDescription;
                    if (currentData.IconDesc != null && !string.IsNullOrEmpty(currentData.IconDesc.Trim()))
                    {
                        dr["Value"] = currentData.IconDesc + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteAccessSettings;
                dr["Value"] = "";
                table.Rows.Add(dr);

                if (currentData.blnAllowAccessRequest == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyRequestAccess;
                    if (!string.IsNullOrEmpty(currentData.RequestEMail.Trim()))
                    {
                        dr["Value"] = currentData.RequestEMail + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnAllowAnnonymous == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyAnonymousAccess;
                    // The three anonymous-access choices are tested in order, and the first true
                    // one wins; if none is true, the row is added with no Value set.
                    if (currentData.blnAAEntireWeb == true)
                    {
                        dr["Value"] = xcAdminResources.ModifyAnonymousAccessOn + " ";
                    }
                    else if (currentData.blnAAListsLibraries == true)
                    {
                        dr["Value"] = xcAdminResources.ModifyAnonymousAccessEnabled + " ";
                    }
                    else if (currentData.blnAANothing == true)
                    {
                        dr["Value"] = xcAdminResources.ModifyAnonymousAccessDisabled + " ";
                    }
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteNavSettings;
                dr["Value"] = "";
                table.Rows.Add(dr);

                if (currentData.blnMdfNaviSubSitePages == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifySubsitesandPages;
                    dr["Value"] = "";
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ShowSubsites;
                    if (currentData.blnShowSubSites)
                    {
                        dr["Value"] = xcAdminResources.Enabled;
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Cleared;
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ShowPages;
                    if (currentData.blnShowPages)
                    {
                        dr["Value"] = xcAdminResources.Enabled;
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Cleared;
                    }
                    table.Rows.Add(dr);
                }

                // When sorting is modified, up to three nested groups can follow: the sort mode,
                // the start-page option and, when UpdateNavSort is set, the automatic sort
                // settings.
                if (currentData.blnMdfNaviSorting == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifySorting;
                    dr["Value"] = "";
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.SortAutomaticallyManually;
                    // Both flags are checked in turn, so manual overwrites automatic when both are
                    // true, and neither flag leaves Value unset.
                    if (currentData.blnSortAuto)
                        dr["Value"] = xcAdminResources.SortAuto;
                    if (currentData.blnSortMnl)
                        dr["Value"] = xcAdminResources.SortManually;
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.SortStartPagesAutomatically;
                    // The start-page option only has meaning for manual sorting, so under
                    // automatic sorting the Value is empty.
                    if (currentData.blnSortMnl)
                    {
                        if (currentData.blnSortStrPages)
                        {
                            dr["Value"] = xcAdminResources.Enabled;
                        }
                        else
                        {
                            dr["Value"] = xcAdminResources.Cleared;
                        }
                    }
                    else
                    {
                        dr["Value"] = "";
                    }
                    table.Rows.Add(dr);

                    if (currentData.UpdateNavSort == true)
                    {
                        dr = table.NewRow();
                        dr["Section"] = xcAdminResources.AutomaticSorting;
                        dr["Value"] = "";
                        table.Rows.Add(dr);

                        // The sort-by and sort-order rows appear only when a sort field name was
                        // given.
                        if (!string.IsNullOrEmpty(currentData.SortBystr))
                        {
                            dr = table.NewRow();
                            dr["Section"] = xcAdminResources.Sortby;
                            dr["Value"] = currentData.SortBystr;
                            table.Rows.Add(dr);

                            dr = table.NewRow();
                            dr["Section"] = xcAdminResources.SortOrder;
                            if (currentData.blnSortOrderAsc)
                                dr["Value"] = xcAdminResources.AscendingOrder;
                            else
                                dr["Value"] = xcAdminResources.DescendingOrder;
                            table.Rows.Add(dr);
                        }
                    }

                }

                if (currentData.blnMdfNaviDelTopLinkBar == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.DeleteLinkintheTopLinkBar;
                    dr["Value"] = "";
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.IfLinkContainsTitle;
                    if (!string.IsNullOrEmpty(currentData.DeleteTopLinkBarTitle.Trim()))
                    {
                        dr["Value"] = currentData.DeleteTopLinkBarTitle + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ANDIfLinkContainsURL;
                    if (!string.IsNullOrEmpty(currentData.DeleteTopLinkBarURL.Trim()))
                    {
                        dr["Value"] = currentData.DeleteTopLinkBarURL + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnMdfNaviAddTopLinkBar == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.AddLinkintheTopLinkBar;
                    dr["Value"] = "";
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.Title;
                    if (!string.IsNullOrEmpty(currentData.AddTopLinkBarTitle.Trim()))
                    {
                        dr["Value"] = currentData.AddTopLinkBarTitle + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.URL;
                    if (!string.IsNullOrEmpty(currentData.AddTopLinkBarURL.Trim()))
                    {
                        dr["Value"] = currentData.AddTopLinkBarURL + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteTreeView;
                dr["Value"] = "";
                table.Rows.Add(dr);

                if (currentData.blnMdfTreeQuickLunch == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.EnableQuickLunch;
                    if (currentData.blnEnableQuickLunch)
                    {
                        dr["Value"] = xcAdminResources.Enabled;
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Cleared;
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnMdfTreeView == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.EnableTreeView;
                    if (currentData.blnEnableTreeView)
                    {
                        dr["Value"] = xcAdminResources.Enabled;
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Cleared;
                    }
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteRegionalSettings;
                dr["Value"] = "";
                table.Rows.Add(dr);

                // Each regional setting is shown as the preformatted string held on the site data,
                // not formatted here.
                if (currentData.blnMdfLocale == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.Locale;
                    dr["Value"] = currentData.regionalLocalIdstr;
                    table.Rows.Add(dr);
                }
                if (currentData.blnMdfSortOrder == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.SortOrder;
                    dr["Value"] = currentData.regionalSortOderIdstr;
                    table.Rows.Add(dr);
                }
                if (currentData.blnMdfTimeZone == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.TimeZone;
                    dr["Value"] = currentData.regionalTimeZonestr;
                    table.Rows.Add(dr);
                }
                if (currentData.blnMdfTimeFormat == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.TimeFormat;
                    dr["Value"] = currentData.regionalTime24str;
                    table.Rows.Add(dr);
                }
                if (currentData.blnMdfCalendar == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.Calendar;
                    dr["Value"] = currentData.regionalCalendarTypestr;
                    table.Rows.Add(dr);

                    // The Hijri adjustment row is added only under a calendar change and only when
                    // the adjustment is not zero.
                    if (currentData.regionalHijriDays != 0)
                    {
                        dr = table.NewRow();
                        dr["Section"] = xcAdminResources.HijriDaysAdjustment;
                        dr["Value"] = currentData.regionalHijriDaysstr;
                        table.Rows.Add(dr);
                    }
                }
                if (currentData.blnMdfAlternateCalendar == true)
                {
                    dr = table.NewRow();
                    // The label reuses the Calendar resource with "Alternate " put in front of it.
                    dr["Section"] = "Alternate " + xcAdminResources.Calendar;
                    dr["Value"] = currentData.regionalAlternateCalendarTypestr;
                    table.Rows.Add(dr);
                }
                if (currentData.blnMdfWorkWeeks == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.WorkWeekDays;
                    // Leading commas are removed from the work-day list, so ",Mon,Tue" is shown as
                    // "Mon,Tue".
                    dr["Value"] = currentData.regionalWorkDaysstr.TrimStart(new char[] { ',' });
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.FirstDayofWeek;
                    dr["Value"] = currentData.regionalFirstDayOfWeekstr;
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.FirstWeekofYear;
                    dr["Value"] = currentData.regionalFirstWeekOfYearstr;
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.StartTime;
                    dr["Value"] = currentData.regionalStartTimestr;
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.EndTime;
                    dr["Value"] = currentData.regionalEndTimestr;
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteSearchVisibility;
                dr["Value"] = "";
                table.Rows.Add(dr);

                if (currentData.blnMdfVisibSiteContent == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.AllowIndexSiteContent;
                    if (!currentData.blnVisSiteContentAllow)
                    {
                        dr["Value"] = xcAdminResources.Enabled;
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Cleared;
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnMdfVisibPageContent == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.IndexASPxPageContent;
                    // The three enum checks are separate ifs; a value matching none of them leaves
                    // the row's Value unset.
                    if (currentData.VisSiteAspxPageContent == SiteData.ASPXPageContent.DoNotIndex)
                        dr["Value"] = xcAdminResources.DoNotIndex;
                    if (currentData.VisSiteAspxPageContent == SiteData.ASPXPageContent.AlwaysIndex)
                        dr["Value"] = xcAdminResources.AlwaysIndex;
                    if (currentData.VisSiteAspxPageContent == SiteData.ASPXPageContent.NeverIndex)
                        dr["Value"] = xcAdminResources.NeverIndex;
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.SiteRSSFeeds;
                dr["Value"] = "";
                table.Rows.Add(dr);

                if (currentData.blnMdfRSS == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyRSSFeeds;
                    dr["Value"] = "";
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.AllowRSSFeeds;
                    if (currentData.blnAllowRSS)
                    {
                        dr["Value"] = xcAdminResources.Enabled;
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Cleared;
                    }
                    table.Rows.Add(dr);
                }

                if (currentData.blnMdfRSSAdv == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyAdvancedSettings;
                    dr["Value"] = "";
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.Copyright;
                    if (!string.IsNullOrEmpty(currentData.RSSCopyright.Trim()))
                    {
                        dr["Value"] = currentData.RSSCopyright + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ManagingEditor;
                    if (!string.IsNullOrEmpty(currentData.RSSMngEditor.Trim()))
                    {
                        dr["Value"] = currentData.RSSMngEditor + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.Webmaster;
                    if (!string.IsNullOrEmpty(currentData.RSSWebmaster.Trim()))
                    {
                        dr["Value"] = currentData.RSSWebmaster + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);

                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.TimeToLive;
                    if (!string.IsNullOrEmpty(currentData.RSSTimeToLive.ToString().Trim()))
                    {
                        dr["Value"] = currentData.RSSTimeToLive.ToString() + " ";
                    }
                    else
                    {
                        dr["Value"] = xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(dr);
                }

                dr = table.NewRow();
                dr["Section"] = xcAdminResources.CustomProperties;
                dr["Value"] = "";
                table.Rows.Add(dr);
                // Custom property changes are shown as one row holding the prebuilt results text.
                if (currentData.blnMdfCustomProperties == true)
                {
                    dr = table.NewRow();
                    dr["Section"] = xcAdminResources.ModifyCustomProperties;
                    dr["Value"] = currentData.CustomPropertiesResults;
                    table.Rows.Add(dr);
                }
            }

            return table;
        }



        #endregion

        #region Scheduled Jobs

        /// <summary>
        /// This method deletes scheduled jobs
        /// </summary>
        /// <param name="IDs">IDs of the jobs to delete</param>
        public static void DeleteScheduledJobs(string culture, int nUserId, ref List<string> IDs)
        {
            // The culture, when given, is set on the current thread and stays set after this
            // method returns.
            if (!string.IsNullOrEmpty(culture))
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            }

            List<string> jobIds = IDs;
            // A schedule administrator may delete any listed job. Other callers have the list cut
            // down to jobs whose schedule record belongs to their own user id.
            if (jobIds != null && !IsScheduleAdministrator())
            {
                // A user who is not a farm administrator deletes only the jobs he owns, the ones
                // the schedule monitor lists for him.
                string userName = SPAccessC.GetUserName();
                // Without a user name, the id stays 0, and the filter below rejects every job.
                int currentUserId = string.IsNullOrEmpty(userName) ? 0 : quaveRex.Logic.CommonProcessing.CommonC.GetUserId(userName);
                jobIds = jobIds.FindAll(id =>
                {
                    int jobId;
                    // An id that is null, not an integer, or owned by another user is dropped; for
                    // example, ids "12", "x", " 13 " owned by users 4, -, 9 leave only "12" for
                    // user 4.
                    return currentUserId > 0 && id != null && int.TryParse(id.Trim(), out jobId)
                        && quaveRex.Logic.CommonProcessing.CommonC.GetJobScheduleById(jobId).nUserId == currentUserId;
                });
                // When nothing is left to delete, the method returns before opening a connection.
                if (jobIds.Count == 0)
                    return;
            }
            WebDataManager oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
            try
            {
                // The job's audit rows and distribution rows are deleted before the schedule rows
                // themselves.
                string[] sqlOps = new string[] { "DELETE_JOB_AUDIT_BY_IDS", 
                                                 "DELETE_JOB_DISTRIBUTION_BY_IDS", 
                                                 "DELETE_SCHEDULE_BY_IDS" };

                // Only ids that parse as integers or GUIDs are spliced into the IN clause, and a
                // null list stays null.
                List<string> safeIds = jobIds == null ? null : jobIds.FindAll(IsSafeJobId);
                string strJobIds = xcDataManager.CreateInClause(safeIds, "ScheduledJobId in (");

                string strSql;
                foreach (string sqlID in sqlOps)
                {
                    // Each statement is read from the SQL store by name, and its @ScheduledJobIds
                    // placeholder is replaced with the IN clause text.
                    strSql = oDataManager.getSQL("SQL", sqlID);
                    strSql = strSql.Replace("@ScheduledJobIds", strJobIds);
                    oDataManager.ExecuteSQL("MAIN", strSql);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accepts an id when its trimmed text parses as a long or as a GUID.
        /// </summary>
        private static bool IsSafeJobId(string id)
        {
            long number;
            Guid guid;
            return id != null && (long.TryParse(id.Trim(), out number) || Guid.TryParse(id.Trim(), out guid));
        }

        #endregion
        #region Monitored Jobs

        /// <summary>
        /// This method returns a DataTable containing the users scheduled jobs
        /// </summary>
        /// <param name="culture">Culture to use for the current thread</param>
        /// <param name="nUserid">Id of the user for which to show scheduled jobs</param>
        /// <param name="hshFilters">Filters for the scheduled jobs query</param>
        /// <returns>A DataTable of scheduled jobs with the passed parameters</returns>
        public static DataTable ShowMonitoredJobs(string culture, int nUserid, Dictionary<string, object> hshFilters)
        {

            // As with deletion, the culture stays set on the thread after the call.
            if (!string.IsNullOrEmpty(culture))
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            }
            string sAllJobSelect = "";
            bool bIsAdmin = IsScheduleAdministrator();

            // Only schedule administrators also see system jobs; no name filter and no extra
            // select are applied.
            int includeSystemJobs = (bIsAdmin ? 1 : 0);
            bool isFilter = false;
            string sCurrentUserName = "";
            return ReportsCommon.GetScheduledJobs(culture, nUserid, isFilter, includeSystemJobs, sCurrentUserName, sAllJobSelect, hshFilters);
        }

        /// <summary>
        /// A farm administrator counts as a schedule administrator. Under the server object model,
        /// the application pool account also counts, compared case-insensitively after claim
        /// prefixes are stripped from both names. Under the client object model, only the farm
        /// administrator check applies.
        /// </summary>
        private static bool IsScheduleAdministrator()
        {
            bool bIsAdmin = DetailsA.isUserFarmAdministrator();
            if (!SPAccessC.isClientOM && !bIsAdmin)
            {
                string userName = CoreSPCompatible.DeClaimName(SPAccessC.GetUserName()).ToLower();
                // The configuration site's web application is read with elevated privileges, and
                // the result is written back into bIsAdmin from inside the delegate.
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    string appPoolUser = CoreSPCompatible.DeClaimName(CoreSPCompatible.GetCPConfigSite().Site.WebApplication.ApplicationPoolUserName);
                    bIsAdmin = userName.ToLower() == appPoolUser.ToLower();
                });
            }
            return bIsAdmin;
        }

        #endregion
        #region Serialize/Deserialize
        /// <summary>
        /// Serializes a job
        /// </summary>
        /// <param name="job">Job to be serialized</param>
        /// <returns>Serialized xml of the job</returns>
        public static string SerializeOperation2XML(xcJobDataContract job)
        {
            // Builds a root Operation element carrying the Type, IsSandboxJob and Code attributes,
            // with the scope XML followed by the parameter XML as its content.
            XmlDocument doc = new XmlDocument();
            XmlElement operationElem = doc.CreateElement("Operation");

            // job type attribute
            XmlAttribute jobType = doc.CreateAttribute("Type");
            jobType.Value = job.sJobType;
            operationElem.Attributes.Append(jobType);

            // should as sandbox job
            XmlAttribute isSandboxAtt = doc.CreateAttribute("IsSandboxJob");
            isSandboxAtt.Value = job.IsSandboxJob.ToString();
            operationElem.Attributes.Append(isSandboxAtt);

            // job code
            XmlAttribute jobCode = doc.CreateAttribute("Code");
            jobCode.Value = job.sJobCode;
            operationElem.Attributes.Append(jobCode);


            // The scope XML must be a single node, because the reader takes child 0 as the scope
            // and child 1 as the parameters.
            operationElem.InnerXml = job.sJobScopeXml;

            string parms = job.sParmXml;
            #region parm inner
            // Only Action and Compliance jobs have their parameter XML loaded and trimmed; other
            // job types add it as it is.
            if (job.sJobType == "Action" ||
                            job.sJobType == "Compliance")
            {
                XmlDocument parmDoc = new XmlDocument();
                // With no resolver set, loading does not fetch external resources named in the
                // parameter XML.
                parmDoc.XmlResolver = null;

                try
                {
                    parmDoc.LoadXml(job.sParmXml);

                    // Remove the Special Operation Element.
                    if (parmDoc.ChildNodes.Count > 1)
                    {
                        // With more than one top-level node, only the second is kept; for example,
                        // an XML declaration followed by the root element leaves just the root
                        // element.
                        parms = parmDoc.ChildNodes[1].OuterXml;
                    }
                }
                catch
                {
                }

            }
            #endregion
            // The parameters are added after the scope, which gives the order
            // DeSerializeOperationFromXML expects.
            operationElem.InnerXml = operationElem.InnerXml + parms;
            doc.AppendChild(operationElem);
            return doc.OuterXml;
        }

        /// <summary>
        /// Deserializes a job from an Xml document
        /// </summary>
        /// <param name="doc">Contains the XML for the job</param>
        /// <returns>Resulting job object</returns>
        public static xcJobDataContract DeSerializeOperationFromXML(XmlDocument doc)
        {
            // create the new job
            xcJobDataContract job = new xcJobDataContract();

            // A null document, or one whose root is not Operation, gives back an empty job with no
            // one-time setup.
            if (doc != null)
            {
                XmlElement jobNode = doc.SelectSingleNode("Operation") as XmlElement;
                if (jobNode != null)
                {
                    try
                    {

                        #region get type and code and is sandbox
                        // retrieve the job type and code
                        job.sJobType = jobNode.GetAttribute("Type");
                        job.sJobCode = jobNode.GetAttribute("Code");
                        bool isSandbox = false;
                        // A missing or unreadable IsSandboxJob attribute leaves the flag false.
                        bool.TryParse(jobNode.GetAttribute("IsSandboxJob"), out isSandbox);
                        job.IsSandboxJob = isSandbox;
                        #endregion
                        // The first child must be the scope and the second the parameters; fewer
                        // than two children makes the indexing throw, and the exception is wrapped
                        // below.
                        job.sJobScopeXml = jobNode.ChildNodes[0].OuterXml;
                        job.sParmXml = jobNode.ChildNodes[1].OuterXml;

                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading the structure is reported as one
                        // ControlPointException, with the original error as its inner exception.
                        throw new ControlPointException("Structure of Xml File is compromised", ex);
                    }

                    // One-time setup runs only after the type, code, scope and parameters have all
                    // been read.
                    SchedulingCommon.InitializeOneTimeJob(job);
                }
            }

            return job;
        }

        #endregion

    }
}
