/*
 * Presenter logic for a permissions-management view. It keeps per-controller values such as the
 * task id and name, the current user and the site-collection selection in the inherited Properties
 * store. It builds the navigation menu and the list data the view binds, validates report
 * parameters, and saves, updates or deletes reusable selections. Most work is passed to
 * ListItemsCommonA, SelectionCommonA, CPUserMgr and ReportsCommon, and this class shapes their
 * results into PropertyDict bundles or DataTables. Menu values such as RptPermChanges are the same
 * task keys that ValidateParameters switches on, and the "-1" and "0" rows from GetBackups are the
 * placeholders it checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using cpPresenter.IView;
using galsaRio.Logic;
using galsaRio.Reports;
using Belvovan.AdminBridge.Logic.Bridge;
using System.Text.RegularExpressions;
using CommonProcessing = Belvovan.AdminBridge.Logic.CommonProcessing;
using Bridge = Belvovan.AdminBridge.Logic.Bridge;

namespace cpPresenter.Presenter
{
    /// <summary>
    /// Controller bound to one IPermsMgrView; most of its state lives in the inherited Properties
    /// dictionary and is read through the accessors below, most of which store a default on first
    /// read.
    /// </summary>
    public class xcPermsMgrCtrlr : xcBaseController
    {
        private IPermsMgrView view;
        /// <summary>
        /// Static, so every controller instance shares one start time, captured when the type is
        /// first initialized; setting dtStarted on any instance changes it for all of them.
        /// </summary>
        private static DateTime _StartedDT = DateTime.Now;
        public xcPermsMgrCtrlr(IPermsMgrView iview) : base(iview)
        {
            view = iview;
        }
        public DateTime dtStarted
        {
            get
            {
                return _StartedDT;
            }
            set
            {
                _StartedDT = value;
            }
        }
        /// <summary>
        /// Creates a GUID string the first time it is read and keeps returning it; unlike the other
        /// accessors it tests ContainsKey, so a stored null is returned as null rather than
        /// replaced.
        /// </summary>
        public string TaskId
        {
            get
            {
                if (!Properties.ContainsKey("TaskID"))
                {
                    Properties["TaskID"] = Guid.NewGuid().ToString();
                }
                return (string)Properties["TaskID"];
            }
            set
            {
                Properties["TaskID"] = value;
            }
        }
        /// <summary>
        /// Removing the key first makes the TaskId getter generate and store a fresh GUID, so the
        /// previous id is discarded.
        /// </summary>
        public string GetNewTaskId()
        {
            Properties.Remove("TaskID");
            return TaskId;
        }

        /// <summary>
        /// Defaults to "CollectionFeatures" when no name has been stored.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = "CollectionFeatures";
                }
                return (string)Properties["TaskName"];
            }
            set
            {
                Properties["TaskName"] = value;
            }
        }
        public string CurrentRunningTask
        {
            get
            {
                if (Properties["CurrentRunningTask"] == null)
                {
                    Properties["CurrentRunningTask"] = "";
                }
                return (string)Properties["CurrentRunningTask"];
            }
            set
            {
                Properties["CurrentRunningTask"] = value;
            }
        }

        /// <summary>
        /// -1 is what the getter returns until a user id has been assigned.
        /// </summary>
        public int UserId
        {
            get
            {
                if (Properties["CurrentUserId"] == null)
                {
                    Properties["CurrentUserId"] = -1;
                }
                return (int)Properties["CurrentUserId"];
            }
            set
            {
                Properties["CurrentUserId"] = value;
            }
        }

        public string UserName
        {
            get
            {
                if (Properties["CurrentUserName"] == null)
                {
                    Properties["CurrentUserName"] = "";
                }
                return (string)Properties["CurrentUserName"];
            }
            set
            {
                Properties["CurrentUserName"] = value;
            }
        }
        /// <summary>
        /// Backing field, created on first read by CleanUpPermsData and replaced wholesale by
        /// DeserializeData.
        /// </summary>
        private CleanUpPermissionsData _cleanuppermsdata;
        public CleanUpPermissionsData CleanUpPermsData
        {
            get
            {
                if (_cleanuppermsdata == null)
                {
                    _cleanuppermsdata = new CleanUpPermissionsData();
                }
                return _cleanuppermsdata;
            }
            set
            {
                _cleanuppermsdata = value;
            }
        }
        /// <summary>
        /// Returns null until a selection has been stored; the setter ignores null, so once set the
        /// selection can be replaced but not cleared through this property.
        /// </summary>
        public List<PTTreeNode> SiteCollectionSelection
        {
            get
            {
                if (Properties["SiteCollectionSelection"] == null)
                {
                    return null;
                }
               return (List<PTTreeNode>)Properties["SiteCollectionSelection"];
                
            }
            set
            {
                if (value != null && value != null)
                {
                    Properties["SiteCollectionSelection"] = value;
                }
            }
        }
        /// <summary>
        /// True only when MOSS is installed and the farm is not Foundation-only.
        /// </summary>
        public bool isProfileServiceEnabled
        {
            get
            {
                return (SPAccessC.isMossInstalled() && !SPAccessC.IsFoundationOnly());
            }
        }
        /// <summary>
        /// InitializeControls runs only when isPostBack is false, not on every postback.
        /// </summary>
        public void InitializeView(bool isPostBack)
        {
            if (!isPostBack)
            {
                view.InitializeControls();
            }
        }
        /// <summary>
        /// Returns a list of messages, where an empty list means the name may be used. A conflict
        /// is another saved row with the same SelectionName (exact, case-sensitive match) but a
        /// different CPUniqueKey, so re-saving an item under its own name passes. Only ListItemName
        /// and UniqueKey affect the result.
        /// </summary>
        public List<string> ValidateSaveSelection(string ListItemName, List<PTTreeNode> Selection, string ListItemDescription, bool PrivatePermissions, string UniqueKey)
        {
            List<string> ret = new List<string>();
            if ((from row in GetSavedSelectionList().Rows.Cast<DataRow>()
                 where 
                   row["SelectionName"].ToString() == ListItemName &&
                   row["CPUniqueKey"].ToString() != UniqueKey
                 select row).Count() > 0)
            {
                ret.Add(xcAdminResources.DuplicateSaveSelection);
            }
            return ret;
        }
        /// <summary>
        /// Creates a new saved selection or changes the one identified by CPUniqueKey; the ret flag
        /// chooses between writing a list item and updating the existing one, and the method
        /// returns false only when an exception is thrown.
        /// </summary>
        public bool SaveSelectionToSPList(string ListItemName, List<PTTreeNode> Selection, string ListItemDescription, bool PrivatePermissions, string user, string CPUniqueKey)
        {
            try
            {
                bool ret = true;
                  
                if (!string.IsNullOrEmpty(CPUniqueKey))
                {
                    // With a key, the stored item's PublicSelection flag decides which path is
                    // taken.
                    PropertyDict existingItem = CommonProcessing.ListItemsCommonA.GetSavedSelectionItem(CPUniqueKey);
                    // ok, existing, get IssPublic and copare it to the current IsPublic
                    bool storedIsPublic = false;
                    // A flag that will not parse leaves storedIsPublic false, which the comparison then
                    // treats as a stored private selection.
                    Boolean.TryParse(existingItem["PublicSelection"].ToString(), out storedIsPublic);
                    // if the visibility changed, delete the existing item and recreate it (because of the way perms are set), otherwise update it
                    if (storedIsPublic == PrivatePermissions)
                    {

                        // Worked example: stored "True" with PrivatePermissions true means a
                        // public item is becoming private, so it is deleted and recreated under
                        // the same key; stored "False" with PrivatePermissions false likewise
                        // recreates it as public.
                        ret = DeleteSavedSelection(CPUniqueKey);
                    }
                    else
                    {
                        // Visibility unchanged, so the item is updated in place further down.
                        ret = false;
                    }

                }

                // Serialized once here and used by both branches.
                String xmlstring = CommonProcessing.SelectionCommonA.SerializeSelection(Selection);
                if (ret)
                {
                    // A new selection gets a fresh GUID; a recreated one keeps its existing key.
                    string nkey = string.IsNullOrEmpty(CPUniqueKey) ? Guid.NewGuid().ToString() : CPUniqueKey;
                    var dt = GetSavedSelectionsTableLayout(false);
                    DataRow newrow = dt.NewRow();
                    newrow["SelectionName"] = ListItemName;
                    newrow["Description"] = ListItemDescription;
                    newrow["SelectionXML"] = xmlstring;
                    // The column stores public visibility, the inverse of PrivatePermissions,
                    // while PrivatePermissions itself is passed on to CreateCustomCPList.
                    newrow["PublicSelection"] = !PrivatePermissions;
                    newrow["CPUniqueKey"] = nkey;
                    dt.Rows.Add(newrow);

                    CommonProcessing.ListItemsCommonA.CreateCustomCPList("Saved Selections", dt, false, nkey, user, PrivatePermissions);
                }
                else
                {
                    // Reached for an existing key whose visibility did not change, or when the
                    // delete returned false.
                    CommonProcessing.ListItemsCommonA.UpdateSavedSelectionItem(CPUniqueKey, ListItemName, ListItemDescription, xmlstring);
                }
                
            }
            catch (Exception)
            {
                // Any failure in the lookup, delete, serialization or list write is reported only
                // as false, and the exception is dropped.
                return false;
            }
            return true;
        }
        #region Saved Selections

        public bool DeleteSavedSelection(string itemkey)
        {
            return CommonProcessing.ListItemsCommonA.DeleteSavedSelectionItem(itemkey);
        }
        #endregion
        public PTTreeNode GetSelectionNodeMF(string farmguid, string type, string guid, string siteguid, string webguid)
        {
            return CommonProcessing.SelectionCommonA.GetSelectionNodeMF(farmguid, type, guid, siteguid, webguid);
        }
        public bool isUserFarmAdministrator()
        {
            return Bridge.DetailsA.isUserFarmAdministrator();
        }
        public bool isSiteAdmin(string siteGuid, string sUserName)
        {
            return PermissionsCommon.isUserSCAdmin(siteGuid, sUserName);
        }
        /// <summary>
        /// The SelectionName and CPUniqueKey columns of this table are what ValidateSaveSelection
        /// compares.
        /// </summary>
        public DataTable GetSavedSelectionList()
        {
            return CommonProcessing.ListItemsCommonA.GetSavedSelectionsDataTable();
        }
        /// <summary>
        /// Returns "" for empty XML; otherwise the deduplicated node names are joined with "; "
        /// plus a trailing space, so nodes named Sales, HR and Sales give "Sales; HR ".
        /// </summary>
        public string GetScopeNameFromSelection(string selectionXml)
        {
            string ret = "";
            if (selectionXml != "")
            {
                List<string> nodenames = DeserializeSaveSelectionXml(selectionXml).Select((PTTreeNode p) => { return p.name; }).Distinct().ToList();
                ret = String.Join("; ", nodenames.ToArray()) + " ";
            }
            return ret;
        }
        /// <summary>
        /// Builds the menu as an XML string with single-quoted attributes; each Item's Value is the
        /// task key the view acts on.
        /// </summary>
        public string GetNavigationMenu()
        {
            bool limitUsrPerms = false;
            bool reportmode = false;
            // Missing or unparseable settings leave both flags false, so the full menu is the
            // default.
            Boolean.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("PREVENTDIRECTUSERPERMS"), out limitUsrPerms);
            Boolean.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("PERMSMGTREPORTONLY"), out reportmode);
            StringBuilder NavMenu = new StringBuilder();
            NavMenu.Append("<Menu>");
            NavMenu.Append(" <Group Flow='Vertical'>");
            // Report-only mode drops the grant and delete groups here and the advanced group
            // below; the report group and Maintain Reusable Selection always appear.
            if (!reportmode)
            {
                NavMenu.Append(" <Item Text='Grant Permissions' Value='rbGrantPermChanges'>");
                NavMenu.Append(" <Group>");
                NavMenu.Append(" <Item Text='Add user(s) to SharePoint Group(s)' Value='AddUsersToSPGroup' />");
                NavMenu.Append(" <Item Text='Duplicate permissions of another user' Value='DupPermsFromUser' />");
                // Hidden when PREVENTDIRECTUSERPERMS is true; GetListData applies the same rule to
                // its Tasks list.
                if (!limitUsrPerms)
                {
                    NavMenu.Append(" <Item Text='Grant user(s) permissions directly' Value='DirectUserPerms' />");
                }
                NavMenu.Append(" </Group>");
                NavMenu.Append(" </Item>");
                NavMenu.Append(" <Item Text='Delete Permissions' Value='rbRemovePerms' >");
                NavMenu.Append(" <Group>");
                NavMenu.Append(" <Item Text='Delete User Permissions' Value='DelUserPerms' />");
                NavMenu.Append(" <Item Text='Delete SharePoint Group Permissions' Value='DelSPGroupPerms'  />");
                NavMenu.Append(" <Item Text='Delete SharePoint Groups' Value='DelSPGroup' />");
                NavMenu.Append(" </Group>");
                NavMenu.Append(" </Item>");
            }
            NavMenu.Append(" <Item Text='Report on Permissions' Value='rbReportOnPerms' >");
            NavMenu.Append(" <Group>");
            NavMenu.Append(" <Item Text='Site Permissions' Value='RptSitePerms' />");
            NavMenu.Append(" <Item Text='List Permissions' Value='RptListPerms' />");
            NavMenu.Append(" <Item Text='Permissions changes' Value='RptPermChanges' />");
            NavMenu.Append(" <Item Text='Comprehensive Information about a user' Value='RptCompUserAnal' />");
            NavMenu.Append(" <Item Text='SharePoint group membership and permissions' Value='RptSPGroupAnal' />");
            NavMenu.Append(" <Item Text='Orphaned domain users' Value='RptOrphanedDomainUsers' />");
            NavMenu.Append(" </Group>");
            NavMenu.Append(" </Item>");
            if (!reportmode)
            {
                NavMenu.Append(" <Item  Text='Advanced Permissions Management' Value='rbMangeSitePerms' >");
                NavMenu.Append(" <Group>");
                NavMenu.Append(" <Item Text='Manage Linked Groups' Value='ManageAssociations' />");
                NavMenu.Append(" <Item Text='Duplicate Site Security' Value='DupSiteSecurity' />");
                NavMenu.Append(" </Group>");
                NavMenu.Append(" </Item>");
            }
            NavMenu.Append(" <Item Text='Maintain Reusable Selection' Value='rbMaintainSelections' />");
            NavMenu.Append(" </Group>");
            NavMenu.Append(" </Menu>");
            return NavMenu.ToString();
        }
        /// <summary>
        /// Column layout for saved-selection rows; SaveSelectionToSPList builds the row it writes
        /// from it, and bAddScopeName adds a ScopeName column.
        /// </summary>
        public DataTable GetSavedSelectionsTableLayout(Boolean bAddScopeName)
        {
            DataTable layout = new DataTable();
            layout.Columns.Add("SelectionName", typeof(string));
            layout.Columns.Add("Description", typeof(string));
            layout.Columns.Add("SelectionXML", typeof(object));
            layout.Columns.Add("PublicSelection", typeof(Boolean));
            layout.Columns.Add("CPUniqueKey", typeof(string));
            if (bAddScopeName)
            {
                layout.Columns.Add("ScopeName", typeof(string));
            }
            return layout;
        }
        public List<PTTreeNode> DeserializeSaveSelectionXml(string xml)
        {
            return CommonProcessing.SelectionCommonA.DeserializeSelection(xml);
        }

        /// <summary>
        /// Replaces CleanUpPermsData with the object read from the XML; SerializeData does the
        /// reverse and reads through the getter, so it serializes an empty instance when nothing
        /// has been set.
        /// </summary>
        public void DeserializeData(string xml)
        {
            CleanUpPermsData = CoreCommon.DeserializeXMLToObject<CleanUpPermissionsData>(xml);
        }
        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(CleanUpPermsData, typeof(CleanUpPermissionsData));
        }
        /// <summary>
        /// task[1] holds the task key, so task needs at least two entries. Only RptPermChanges and
        /// RptOrphanedDomainUsers are checked, and other keys pass unless AlertMsgs already holds
        /// messages.
        /// </summary>
        public Boolean ValidateParameters(List<string> task)
        {
            string taskvalue = task[1];
            switch (taskvalue)
            {
                case "RptPermChanges":
                        PropertyDict drpCompPermsFrom = view.GetControlValues("drpCompPermsFrom");
                        PropertyDict drpCompPermsTo = view.GetControlValues("drpCompPermsto");
                        String sDrpCompPermsFromValue = drpCompPermsFrom["ControlValue"].ToString();
                        String sDrpCompPermsToValue = drpCompPermsTo["ControlValue"].ToString();

                        // "-1" is the Select placeholder row that GetBackups puts first.
                        if (sDrpCompPermsFromValue == "-1")
                        {
                            AlertMsgs.Add(drpCompPermsFrom["ControlText"].ToString() + " - " + xcAdminResources.MustSelect);
                        }
                        if (sDrpCompPermsToValue == "-1")
                        {
                            AlertMsgs.Add(drpCompPermsTo["ControlText"].ToString() + " - " + xcAdminResources.MustSelect);
                        }
                        // "0" is the Now row, so a To of Now skips this check; otherwise From must
                        // be numerically lower than To. For example, From 12 with To 9 adds the
                        // alert, while From 5 with To 0 does not. A To of "-1" with From 5 also
                        // fails here, so both messages are added. Values that are not integers
                        // make Convert.ToInt32 throw.
                        if (!String.IsNullOrEmpty(sDrpCompPermsFromValue) && !String.IsNullOrEmpty(sDrpCompPermsToValue) && (sDrpCompPermsToValue != "0") && (Convert.ToInt32(sDrpCompPermsFromValue) >= Convert.ToInt32(sDrpCompPermsToValue)))
                        {
                            AlertMsgs.Add(xcAdminResources.ChangesFromPrecedeChangesTo);
                        }
                    break;
                case "RptOrphanedDomainUsers":
                        PropertyDict drpLimitReport = view.GetControlValues("drpLimitReport");
                        String sDrpLimitReport = drpLimitReport["ControlValue"].ToString();
                        if (sDrpLimitReport == "-1")
                        {
                            AlertMsgs.Add(drpLimitReport["ControlText"].ToString() + " - " + xcAdminResources.MustSelect);
                        }
                    break;
            }
            // Counts every message in AlertMsgs, including any added before this call.
            return (AlertMsgs.Count > 0) ? false : true;

        }
        /// <summary>
        /// No checks are made; every call returns true.
        /// </summary>
        public bool ValidateUsers(List<String> task)
        {
              return true;
        }
        public List<String> GetPropertyValues(Guid siteguid, String propertyName)
        {
            List<String> output = new List<string>();
            List<String> alerts = new List<string>();
            

            LoggingUtil.WriteTrace(TraceLevel.Info, "Before GetPropertyValues", new TraceSwitch("GeneralTrace", "GeneralTrace"));

            // CPUserMgr fills the alerts list passed in; the values are returned and the messages
            // are copied to AlertMsgs.
            output = CPUserMgr.GetUserProfilePropertyValues(siteguid, propertyName, alerts);

            LoggingUtil.WriteTrace(TraceLevel.Info, "After GetPropertyValues", new TraceSwitch("GeneralTrace", "GeneralTrace"));
            if (alerts.Count > 0)
            {
                this.AlertMsgs.AddRange(alerts);
            }
            return output;
        }
        /// <summary>
        /// Returns a binding bundle of DataSource, DataTextField and DataValueField. An
        /// unrecognized listName yields an empty, column-less table with both field names set to
        /// "".
        /// </summary>
        public PropertyDict GetListData(String listName, List<PTTreeNode> SelectionList)
        {
            PropertyDict pdReturn = new PropertyDict();
            DataTable dt = new DataTable(listName);
            string text = "";
            string value = "";
            List<string> texts = new List<string>();
            List<string> values = new List<string>();
            switch (listName)
            {
                case "Tasks":
                case "lstSPGroupsToShow":
                case "drpLimitReport":
                    
                    // Tasks uses the TASKTEXT/TASKVALUE columns, and the other two lists use
                    // LISTTEXT/LISTVALUE.
                    text = listName == "Tasks" ? "TASKTEXT" : "LISTTEXT";
                    value = listName == "Tasks" ? "TASKVALUE" : "LISTVALUE";
                    dt.Columns.Add(text, typeof(string));
                    dt.Columns.Add(value, typeof(string));
                    if (listName == "lstSPGroupsToShow")
                    {
                        texts = new List<string>() { xcAdminResources.Any, xcAdminResources.GRPSEMPTY, xcAdminResources.GRPSUNUSED, xcAdminResources.GRPSFUNCTIONING };
                        // Only the first entry has a fixed value; each of the others uses its
                        // resource text as its value too.
                        values = new List<string>() { "SPGROUPSALL", xcAdminResources.GRPSEMPTY, xcAdminResources.GRPSUNUSED, xcAdminResources.GRPSFUNCTIONING };
                    }
                    if (listName == "drpLimitReport")
                    {
                        texts = new List<string>() { xcAdminResources.ShowAllOrphans, xcAdminResources.DisabledOrphan, xcAdminResources.DeletedOrphan };
                        values = new List<string>() { "All", OrphanedType.Orphaned.ToString(), OrphanedType.Deleted.ToString() };
                        
                    }
                    if (listName == "Tasks")
                    {
                        // Mirrors the Grant Permissions group of GetNavigationMenu, including the
                        // PREVENTDIRECTUSERPERMS rule.
                        values = new List<string>() { "AddUsersToSPGroup", "DupPermsFromUser" };
                        texts = new List<string>() { "Add user(s) to SharePoint Group(s)", "Duplicate permissions of another user" };
                        bool limitUsrPerms = false;
                        Boolean.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("PREVENTDIRECTUSERPERMS"), out limitUsrPerms);
                        if (!limitUsrPerms)
                        {
                            values.Add("DirectUserPerms");
                            texts.Add("Grant user(s) permissions directly");
                        }
                        
                    }
                    // texts drives the loop and values is read at the same index, so both lists
                    // must be the same length and in the same order.
                    foreach (var item in texts.Select((x, i) => new { Item = x, Index = i }))
                    {
                        DataRow dr = dt.NewRow();
                        dr[text] = item.Item;
                        dr[value] = values[item.Index];
                        dt.Rows.Add(dr);
                    }

                    break;
                case "drpPropertyName":
                    value = "Name";
                    text = "DisplayName";
                    List<string> alerts = new List<string>();
                    var userProfileProps = new Dictionary<string, UserProfileProperty>();

                    // Only web applications of the home farm are queried and other farms are
                    // skipped; all results merge into one dictionary.
                    foreach (KeyValuePair<Guid, List<Guid>> kvp in UserProfilesCommon.GetDistinctWAPs(SelectionList))
                    {
                        if (SPAccessA.IsHomeFarm(kvp.Key.ToString()))
                        {
                            //home farm
                            foreach (Guid wap in kvp.Value)
                            {
                                List<string> pAlerts = new List<string>();
                                LoggingUtil.WriteTrace(TraceLevel.Info, "Before GetUserProfileProperties", new TraceSwitch("GeneralTrace", "GeneralTrace"));
                                CPUserMgr.GetUserProfileProperties(wap, userProfileProps, pAlerts);
                                LoggingUtil.WriteTrace(TraceLevel.Info, "After GetUserProfileProperties", new TraceSwitch("GeneralTrace", "GeneralTrace"));
                                if (pAlerts.Count > 0)
                                {
                                    alerts.AddRange(pAlerts);
                                }
                            }

                        }
                    }
                    if (alerts.Count > 0)
                    {
                        this.AlertMsgs.AddRange(alerts);
                    }
                    List<UserProfileProperty> sortedProfileProps = new List<UserProfileProperty>();
                    if (userProfileProps.Count > 0)
                    {
                        // DataSource gets the properties sorted by DisplayName, and DataSource2 is
                        // the unsorted dictionary as CPUserMgr filled it.
                        sortedProfileProps = userProfileProps.OrderBy(kv => kv.Value.DisplayName).Select(kv => kv.Value).ToList();
                    }
                    pdReturn.Add("DataSource", sortedProfileProps);
                    pdReturn.Add("DataSource2", userProfileProps);
                    
                    break;
            }
            // drpPropertyName has already supplied its own DataSource, so the table is added only
            // for the other names.
            if (listName != "drpPropertyName")
            {
                pdReturn.Add("DataSource", dt);
            }
            pdReturn.Add("DataTextField", text);
            pdReturn.Add("DataValueField", value);
            return pdReturn;
        }
        /// <summary>
        /// Rows are the "-1" Select placeholder, an optional "0" Now row, then one row per backup
        /// with BackupId as value and its date-time text as label; ValidateParameters relies on the
        /// "-1" and "0" values.
        /// </summary>
        public PropertyDict GetBackups(string SiteGuid, string WebGuid, Boolean addNowRow)
        {
            PropertyDict pdReturn = new PropertyDict();
            string text = "BACKUPNAME";
            string value = "BACKUPVALUE";
            DataTable AvailBackups = ReportsCommon.GetAvailablePermissionsBackups(SiteGuid, WebGuid);
            DataTable dt = new DataTable();
            dt.Columns.Add(text, typeof(string));
            dt.Columns.Add(value, typeof(string));
            DataRow dr = dt.NewRow();
            dr = dt.NewRow();
            dr[value] = "-1";
            dr[text] = xcAdminResources.Select;
            dt.Rows.Add(dr);
            if (addNowRow)
            {
                //Add NOW option
                DataRow drNOW = dt.NewRow();
                drNOW = dt.NewRow();
                drNOW[value] = 0;
                drNOW[text] = xcAdminResources.Now;
                dt.Rows.Add(drNOW);
            }
            foreach (DataRow avail_drow in AvailBackups.Rows)
            {
                dr = dt.NewRow();
                dr[value] = avail_drow["BackupId"];
                dr[text] = avail_drow["BackupDtTime"].ToString();
                dt.Rows.Add(dr);
            }
            pdReturn.Add("DataSource", dt);
            pdReturn.Add("DataTextField", text);
            pdReturn.Add("DataValueField", value);
            return pdReturn;
        }
        /// <summary>
        /// Returns null when the selection has no common scope, so callers must handle null;
        /// otherwise it returns the first table of CPUserMgr.PopulatePermissions for that scope.
        /// </summary>
        public DataTable GetAvailablePermissionLevels(Boolean useSelect, Boolean includeSiteAdmin, Boolean limitScopeToSC, List<PTTreeNode> SelectionList)
        {
            DataTable dtRet = new DataTable();
            PTTreeNode commonscope = CommonProcessing.SelectionCommonA.getCommonScope(SelectionList);
            if (commonscope == null)
            {
                return null;
            }
            DataTable permissionLevels = CPUserMgr.PopulatePermissions("", commonscope.guid.ToString(), commonscope.type.ToString(), SessionId, useSelect, includeSiteAdmin, limitScopeToSC, SelectionList, false).Tables[0];
            List<DataRow> guestRows = (from row in permissionLevels.Rows.Cast<DataRow>()
                                  where row["PERMVALUE"].ToString() == "GUEST"
                                  select row).ToList();
            // Only the first GUEST row is deleted; any later GUEST rows stay in the table.
            if (guestRows.Count > 0)
                guestRows[0].Delete();
            return permissionLevels;
        }
        /// <summary>
        /// Keeps only nodes of type GROUP with a nonzero GroupId and copies their ids as strings; a
        /// null list throws when enumerated.
        /// </summary>
        public List<GroupData> GetGroupData(List<PTTreeNode> grpSelections)
        {
            List<GroupData> ret = new List<GroupData>();
            foreach (PTTreeNode p in grpSelections)
            {
                if (p.type == "GROUP" && p.GroupId != 0)
                {
                    GroupData gd = new GroupData();
                    gd.FarmGuid = p.FARMGUID.ToString();
                    gd.SiteGuid = p.SITEGUID.ToString();
                    gd.WebGuid = p.WEBGUID.ToString();
                    gd.GroupId = p.GroupId.ToString();
                    gd.GroupName = p.name;
                    ret.Add(gd);
                }

            }
            return ret;
        }
    }
}
