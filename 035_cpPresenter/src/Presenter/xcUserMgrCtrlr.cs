/*
 * Presenter logic for user-management tasks picked by the TaskName string, such as DeleteUser,
 * DuplicateUser, AddUser, AddUser2Group and the group permission tasks. ValidateInput checks both
 * people editors and the view's selections, collects alert messages and stores the group selection
 * in grpSelections. SetUsrMgrData then copies checkbox states, accounts, group ids and the master
 * controller's selection into a UsrMgrData, so for group-permission operations ValidateInput must
 * run first. GetViewURL builds backup or report URLs from a copy of the master selection,
 * LoadSecurityList loads permission rows for the selection's common scope, and
 * ProcessUsersFromRequest normalizes a semicolon-separated user list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Belvovan.Core.OuterModel;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.Bridge;
using System.Data;
using Belvovan.Core.Logic;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using cpPresenter.IView;
using Belvovan.CPCommon;
using Belvovan.Lib;

namespace cpPresenter.Presenter
{
    public class xcUserMgrCtrlr : xcBaseController
    {

        private IUserMgrView view;
        private xcAdminActionsCtrlr masterCtrlr;
        /// <summary>
        /// Set only by ValidateInput when the view reports a group-permission operation, and read
        /// by SetUsrMgrData; until then it is null.
        /// </summary>
        private List<PTTreeNode> grpSelections = null;

        #region getter/setter methods
        
        /// <summary>
        /// Defaults to "DeleteUser" and writes that default back into Properties, so every later
        /// branch on TaskName sees a value.
        /// </summary>
        public string TaskName
        {
            get 
            {
                if (this.Properties["TaskName"] == null)
                {
                    this.Properties["TaskName"]  = "DeleteUser";
                }
                return this.Properties["TaskName"].ToString();  
            }
        }

        #endregion

        public xcUserMgrCtrlr(IUserMgrView view, xcAdminActionsCtrlr amasterCtrlr)
            : base(view, amasterCtrlr)
        {
            this.masterCtrlr = amasterCtrlr;
            this.view = view;
        }

        #region Validation
        /// <summary>
        /// Checks each account in the editor, adding alert messages and reporting through
        /// containsAst whether any login holds an asterisk. Some failures end the check at once,
        /// and one path stops the loop early without an alert.
        /// </summary>
        public void ValidatePP(ref bool containsAst, IxcPeopleEditor pp, bool bValidateResolved, bool bValidateDomainName)
        {
            int ast;
            int slash;
            foreach (CPUserEntity ce in pp.GetCPEntities(true, true))
            {
                // ast is the first asterisk position, or -1 when the login has no wildcard.
                ast = ce.Login.IndexOf("*");
                // An unresolved login without a wildcard clears every earlier alert, leaving only
                // CannotValidateUser before returning.
                if (bValidateResolved && (!ce.IsResolved && ast == -1))
                {
                    if (this.AlertMsgs.Count > 0)
                    {
                        this.AlertMsgs.Clear();
                    }
                    this.AlertMsgs.Add(xcAdminResources.CannotValidateUser);
                    return;
                }
                if (ast != -1)
                {
                    containsAst = true;
                }
                slash = ce.Login.IndexOf("\\");
                // An empty login yields -1 for both indexes, so it skips the repeat-asterisk
                // check. With domain validation on, it still fails as having no domain.
                if (string.IsNullOrEmpty(ce.Login) || ast != -1)
                {
                    // First and last asterisk positions differ only when the login holds two or
                    // more asterisks, e.g. "D\\a*b*" gives 3 and 5.
                    if (ast != ce.Login.LastIndexOf("*"))
                    {
                        this.AlertMsgs.Add(xcAdminResources.InvalidWildcardString);
                    }
                    // With domain checking, the backslash must come before the asterisk.
                    // "DOM\\jo*" (slash 3, asterisk 6) passes, while "DO*\\jo" (asterisk 2, slash
                    // 3) fails.
                    if (bValidateDomainName)
                    {
                        if (slash == -1)
                        {
                            this.AlertMsgs.Add(xcAdminResources.WildCardNoDomainSource);
                            return;
                        }
                        else
                        {
                            // Passing ends the whole foreach, so accounts after this one are not
                            // checked.
                            if (slash <= ast)
                            {
                                // no need to iterate
                                break;
                            }
                            this.AlertMsgs.Add(xcAdminResources.WildCardInvalidDomainName);
                            return;
                        }

                    }
                }

            }

            return;
        }

        /// <summary>
        /// Runs every input check for the current TaskName and appends alerts to AlertMsgs. Only a
        /// few failures return early, so several alerts can pile up. bSingleWildcard is only ever
        /// set to true here, so the caller must pass it in as false.
        /// </summary>
        public void ValidateInput(ref bool bSingleWildcard, IxcPeopleEditor objEditor, IxcPeopleEditor objEditorTo, string FromProfileProperty, string ToProfileProperty, bool blnReplicate, string ddlPermissionsText)
        {
            // Reset here and turned on only by the no-sites check at the end.
            ShowSelectionOnError = false;

            bool ContainsAsteriskFrom = false;
            bool ContainsAsteriskTo = false;

            List<CPUserEntity> usersTO = new List<CPUserEntity>();
            // Resolution is enforced for every task except DeleteUser and DuplicateUser. The flag
            // is inverted when passed to GetCPEntities, so those two tasks fetch with true.
            bool bValidateResolved = TaskName == "DeleteUser" || TaskName == "DuplicateUser" ? false : true;
            bool bValidateDomain = TaskName == "AddUser" ? true : false;

            List<CPUserEntity> users = objEditor.GetCPEntities(!bValidateResolved, true);
            if (users == null || users.Count == 0)
            {
                if (!objEditor.isValidated)
                {
                    this.AlertMsgs.Add(xcAdminResources.NoExactUserMatchWasFound);
                    return;
                }
            }
            // usersTO stays empty when there is no target editor, which keeps the later
            // usersTO.Count checks meaningful.
            if (objEditorTo != null)
                objEditorTo.AddCPEntities(usersTO, false, true);
            // Under the client object model, an asterisk in either editor's account text stops
            // validation with a single alert.
            if (SPAccessC.isClientOM && (objEditor.CommaSeparatedAccounts().Contains("*") || (objEditorTo != null && objEditorTo.CommaSeparatedAccounts().Contains("*"))))
            {
                this.AlertMsgs.Add(xcAdminResources.WildCardNotValid);
                return;

            }
            if (objEditorTo != null)
            {
                if (usersTO == null || usersTO.Count == 0)
                {
                    if (!objEditorTo.isValidated)
                    {
                        this.AlertMsgs.Add(xcAdminResources.NoExactUserMatchWasFound);
                        return;
                    }
                }
            }
            // For DuplicateUser, any account present in both source and target, matched on Login,
            // is flagged.
            if (users.Count > 0 && usersTO.Count > 0)
            {
                if (TaskName == "DuplicateUser")
                {
                    if (users.Intersect(usersTO, ent => ent.Login).Count() > 0)
                    {
                        this.AlertMsgs.Add(xcAdminResources.DuplicateUser1);
                    }
                }
            }
            // Group-level tasks do not need a user. Every other task needs at least one account or
            // a source profile property.
            if (TaskName != "SetGroupPerm" && TaskName != "DeleteGroupPerm" && TaskName != "DeleteGroup")
                if (users.Count == 0 && FromProfileProperty == string.Empty)
                {
                    this.AlertMsgs.Add(xcAdminResources.MustEnterAUser);
                }
            // Only tasks that copy permissions to a target need a target account or profile
            // property. At most one side may use a profile property.
            if (TaskName == "DuplicateUser" || (TaskName == "DeleteUser" && blnReplicate))
            {
                if (usersTO.Count == 0 && ToProfileProperty == string.Empty)
                    this.AlertMsgs.Add(xcAdminResources.MustEnterAUser);
            }
            if (TaskName == "DuplicateUser" || (TaskName == "DeleteUser" && blnReplicate))
            {
                if (FromProfileProperty != string.Empty && ToProfileProperty != string.Empty)
                {
                    this.AlertMsgs.Add(xcAdminResources.OnlyOneProfileselectionIsAllowed);
                }
            }
            if (objEditor != null)
                ValidatePP(ref ContainsAsteriskFrom, objEditor, bValidateResolved, bValidateDomain);
            // The target editor is checked for resolution only when copying permissions. Its
            // domain check is the reverse of the source's, applying to every task except AddUser.
            if (objEditorTo != null)
                ValidatePP(ref ContainsAsteriskTo, objEditorTo, (TaskName == "DeleteUser" && blnReplicate || TaskName == "DuplicateUser" ? true : false), TaskName == "AddUser" ? false : true);

            if (objEditor != null && objEditorTo != null)
            {
                // Counts as a multiple selection when either side has more than one account, or
                // one account plus a profile property. Wildcards are then rejected only if both
                // sides hold them and both sides are non-empty.
                if (users.Count > 1 || (users.Count == 1 && FromProfileProperty != string.Empty)
                    || (usersTO.Count > 1 || (usersTO.Count == 1 && ToProfileProperty != string.Empty)))
                {
                    if (ContainsAsteriskFrom && usersTO.Count > 0)
                    {
                        if (ContainsAsteriskTo && users.Count > 0)
                        {
                            this.AlertMsgs.Add(xcAdminResources.SingleUserForWildcardOnly);
                        }

                    }
                }
                else
                {
                    // Example: "DOM\\a*" to "DOM\\b*", one account each with wildcards on both
                    // sides, marks a single wildcard mapping.
                    if (users.Count == 1 && usersTO.Count == 1 && ContainsAsteriskFrom && ContainsAsteriskTo)
                    {
                        bSingleWildcard = true;
                    }
                }
            }

            #region Validate Permission Selection
            // The stored selection is reused later by SetUsrMgrData for the group ids and the
            // serialized XML.
            if (this.view.isGroupPermOperation)
            {
                grpSelections = this.view.GetGroupSelection();
                if (grpSelections == null || grpSelections.Count == 0)
                {
                    this.AlertMsgs.Add(xcAdminResources.ChooseGroupsAlert);                
                }
            }
            #endregion
            #region support for Add/DeleteUser2Group
            if (TaskName == "AddUser2Group" || TaskName == "DeleteGroup")
            {
                List<PTTreeNode> selection = this.view.GetMainGroupSelection();
                if (selection == null || selection.Count == 0)
                {
                    this.AlertMsgs.Add(xcAdminResources.NOVALIDSELECTION);
                
                }
            }
            #endregion

            #region Permissions for Users
            // Blank text or the placeholder Select entry both count as no permission level chosen.
            if (TaskName == "AddUser" || TaskName == "SetGroupPerm")
            {
                if (ddlPermissionsText.Trim() == "" || ddlPermissionsText.Trim() == xcAdminResources.Select)
                {
                    this.AlertMsgs.Add(xcAdminResources.SelPermLevelAlert);                
                }
            }
            #endregion
            #region Fix the web selection for AddUser2Groups when no Web/Site/List is selected.
            // The view fills the dictionary. An empty result also sets ShowSelectionOnError so the
            // selection is shown alongside the NoSites alert.
            if (TaskName == "AddUser2Group")
            {
                Dictionary<System.Guid, List<int>> webguids = new Dictionary<Guid, List<int>>();
                this.view.GetWebGuids(webguids);
                if (webguids.Count == 0)
                {
                    ShowSelectionOnError = true;
                    this.AlertMsgs.Add(xcAdminResources.NoSites);
                }
                webguids = null;
            }
            #endregion
        }

        /// <summary>
        /// Used before building the comprehensive user report. It needs at least one account, no
        /// asterisk in any display name, and every selected node on the current farm. It returns
        /// false at the first failure with one alert.
        /// </summary>
        public bool ValidateUserReportView(IxcPeopleEditor objEditor, List<PTTreeNode> selection)
        {
            Guid farmGuid = SPAccessC.GetFarmId();

            List<CPUserEntity> users = objEditor.GetCPEntities(true, true);
            if (users.Count <= 0)
            {
                this.AlertMsgs.Add(xcAdminResources.MustEnterAUser);
                return false;
            }
            foreach (CPUserEntity ent in users)
            {
                if (ent.DisplayName.Contains("*"))
                {
                    this.AlertMsgs.Add(xcAdminResources.UserReportNotAllowWildcard);
                    return false;
                }
            }
            foreach (PTTreeNode node in selection)
            {
                if (node.FARMGUID != farmGuid)
                {
                    this.AlertMsgs.Add(xcAdminResources.NoMultiFarmSelection);
                    return false;
                }
            }
            return true;
        }    

        #endregion 

        /// <summary>
        /// "AllDeleted" is swapped for the cached list stored under "ALLDELETED"+RootType+Guid,
        /// joined with ';'. A missing cache entry gives an empty string. Any other value only has
        /// user suffixes stripped.
        /// </summary>
        public string ProcessUsersFromRequest(string sUsers, string RootType, string Guid)
        {
            //1. replace deleted accounts with user name
            if(sUsers == "AllDeleted")
            {
                List<string> deletedUsers = (List<string>)xcCache.getStoredCacheObject("ALLDELETED"+RootType+Guid, false);
                if(deletedUsers != null)
                {
                    sUsers = string.Join(";", deletedUsers.ToArray());
                }
                else
                {
                    sUsers = "";
                }
            }
            else
            {
                sUsers = SelectionCommonA.StripUserSuffixes(sUsers);
            }
            return sUsers;
        }

        /// <summary>
        /// Maps a task name to its page title resource. Unrecognized names give an empty string.
        /// </summary>
        public string GetTitle(string TaskName)
        {
            string pageDesc = "";
            if (TaskName == "DeleteUser")
            {
                pageDesc = xcAdminResources.DeleteUser;
            }
            else if (TaskName == "DuplicateUser")
            {
                pageDesc = xcAdminResources.DiplicateUser;
            }
            else if (TaskName == "AddUser")
            {
                pageDesc = xcAdminResources.SetPermissions;
            }
            else if (TaskName == "AddUser2Group")
            {
                pageDesc = xcAdminResources.AddUsertoGroup;
            }
            else if (TaskName == "DeleteGroup")
            {
                pageDesc = xcAdminResources.DeleteGroup;
            }
            else if (TaskName == "DeleteGroupPerm")
            {
                pageDesc = xcAdminResources.DeleteGroupPerm;
            }
            else if (TaskName == "SetGroupPerm")
            {
                pageDesc = xcAdminResources.SetGroupPerm;
            }
            return pageDesc;
        }

        /// <summary>
        /// Returns null when the master selection has no common scope. Otherwise it returns the
        /// first table of permissions for that scope, with the group-permission flag taken from the
        /// view.
        /// </summary>
        public DataTable LoadSecurityList()
        {
            PTTreeNode scope = SelectionCommonA.getCommonScope(this.masterCtrlr.Selection);
            if (scope == null) return null;

            DataTable dSecurityList = CPUserMgr.PopulatePermissions("", scope.guid.ToString(), scope.type.ToString(), this.SessionId, true, false, this.view.isGroupPermOperation, this.masterCtrlr.Selection, false).Tables[0];
            // Only the first row whose PERMVALUE is "GUEST" is deleted. Any further GUEST rows
            // stay in the table.
            IEnumerable<DataRow> rows = dSecurityList.Rows.Cast<DataRow>().Where(row => row["PERMVALUE"].ToString() == "GUEST");
            List<DataRow> guestRows = rows.ToList();
            if (guestRows.Count > 0)
            {
                guestRows[0].Delete();
            }
            return dSecurityList;
        }
        /// <summary>
        /// Keeps only GROUP nodes with a nonzero GroupId, in input order and with duplicates kept.
        /// The list must not be null.
        /// </summary>
        public List<int> GetGroupsID(List<PTTreeNode> grpSelections)
        {
            List<int> Groups = new List<int>();
            foreach (PTTreeNode node in grpSelections)
            {
                if (node.type == "GROUP" && node.GroupId != 0)
                {
                    Groups.Add(node.GroupId);
                }
            }
            return Groups;
        }


        /// <summary>
        /// True only when the DeepSiteCollections setting equals "true", ignoring case.
        /// </summary>
        public bool DeepSiteCollections()
        {
            return CoreCommon.getAppSettings("DeepSiteCollections").ToLower() == "true" ? true : false;
        }

        /// <summary>
        /// Works on a copy of the master selection list, so adding and removing nodes here leaves
        /// the master list unchanged. A Backup command builds a task URL and leaves openInNewWindow
        /// as it was. Other commands build a report URL and set it to true, except that a failed
        /// user-report validation returns null.
        /// </summary>
        public string GetViewURL(ref bool openInNewWindow, string sUsers, string commandName, string ProfileValue, IxcPeopleEditor objEditor, string Dashboard, string RootType, string Guid)
        {
            string URL = string.Empty;
            List<PTTreeNode> selection = new List<PTTreeNode>(this.masterCtrlr.Selection);
            if (commandName == "Backup")
            {
                URL = "xcTask.aspx?TASK=BackupPermissions&SessionId=" + SessionId + "&guid=\"\"";
            }
            else
            {
                //get the webs and changed the root node list to use the web.
                List<PTTreeNode> ListNodes = selection.FindAll(x => (x.type == "LIST" || x.type == "LIB" || x.type == "LISTITEM") && selection.Find(y => y.guid == x.WEBGUID) == null);
                // List, library and item nodes whose web is not itself selected each add a WEB
                // node for their web. Two such lists in one web therefore add two web nodes.
                if (ListNodes != null)
                {
                    foreach (PTTreeNode node in ListNodes)
                    {
                        selection.Add(SelectionCommonA.GetSelectionNodeMF(node.FARMGUID.ToString(), "WEB", node.WEBGUID.ToString(), node.SITEGUID.ToString(), node.WEBGUID.ToString()));
                    }
                }
                // All list-level nodes are then dropped. A nonzero removed count selects the
                // comprehensive rights report instead of the site rights report.
                int removed = selection.RemoveAll(x => x.type == "LIST" || x.type == "LIB" || x.type == "LISTITEM");
                // Under the client object model, the configured hosted-user prefix is removed from
                // the account string before it goes into the URL.
                if (SPAccessC.isClientOM)
                {
                    sUsers = sUsers.Replace(CoreCommon.getAppSettings("HOSTEDUSERPREFIX"), string.Empty);
                }
                if (commandName == "UserReport")
                {
                    if (!this.ValidateUserReportView(objEditor, selection))
                    {
                        return null;
                    }
                    else
                    {
                        URL = "xcReport.aspx?REPORT=xcrComprehensiveUserReport&SessionId=" + SessionId
                                      + "&TopType=" + RootType
                                      + "&TopGuid=" + Guid
                                      + "&RUNNOW=true&WEBING=true&TITLE=Comprehensive User Analysis"
                                      + "&isCached=false&AnonymousOnly=false&isExpanded=true&UniquePerm=false"
                                      + "&Users=" + Uri.EscapeDataString(sUsers);
                    }
                }//user user profile property names and values
                else
                {
                    URL = "xcReport.aspx?REPORT=" + (removed == 0 ? "xcrRightsByUserSite" : "xcrCompRightsByUserSite") + "&SessionId=" + SessionId
                                                     + "&TopType=" + RootType
                                                     + "&TopGuid=" + Guid
                                                     + "&RUNNOW=true&WEBING=true&TITLE=Site Permissions by User"
                                                     + "&isCached=false&AnonymousOnly=false&isExpanded=true&UniquePerm=false&DirectUsersOnly=false"
                                                     + "&Users=" + Uri.EscapeDataString(sUsers);
                    // ProfileValue must split on ':' into at least three parts, name, value and
                    // display name, e.g. "Dept:Sales:Department". Each part is JavaScript-encoded
                    // into its own parameter.
                    if (ProfileValue != string.Empty)
                    {
                        string[] details = ProfileValue.Split(':');
                        URL += string.Format("&userProfilePropertyName={0}&userProfilePropertyValue={1}&userProfilePropertyDisplayName={2}", details[0].EncodeJavaScriptString(), details[1].EncodeJavaScriptString(), details[2].EncodeJavaScriptString());
                    }
                }
                openInNewWindow = true;
            }

            // The dashboard flag is appended before configuration replacement and before the
            // selection is attached.
            if (CoreCommon.xc2string(Dashboard).ToLower() == "true")
            {
                URL += "&DASHBOARD=true";
            }

            URL = CoreCommon.ReplaceURLConfig(URL);
            #region use web node and all children selections for AddUser2Group report
            // For AddUser2Group, only the common scope node is passed, with AllChildren set and an
            // image taken from its type when it has none. Other tasks pass the whole adjusted
            // selection.
            if (TaskName == "AddUser2Group")
            {
                List<PTTreeNode> scopeSelection = new List<PTTreeNode>();
                PTTreeNode webNode = SelectionCommonA.getCommonScope(selection);
                webNode.AllChildren = true;
                if (webNode.image == null)
                {
                    webNode.image = CoreCommon.getImagebyType(webNode.type);
                }
                scopeSelection.Add(webNode);
                URL = MenuCommonA.PassObjectInURL(scopeSelection, URL);
            }
            else
                URL = MenuCommonA.PassObjectInURL(selection, URL); 
            #endregion
            return URL;

        }

        /// <summary>
        /// Builds a new UsrMgrData from the view state and the two editors. It returns false only
        /// when a scoped task gets no valid sites from the view. For group-permission operations it
        /// relies on grpSelections having been filled by ValidateInput.
        /// </summary>
        public bool SetUsrMgrData(ref UsrMgrData data, IxcPeopleEditor objEditor, IxcPeopleEditor objEditorTo, bool blnRun, string sUsersAccounts, bool bSingleWildcard, bool chckDelMySitesChecked, bool chckDeleteProfileChecked, bool chckReplicateVisible, bool chckReplicateChecked, bool chckAlertsChecked, bool chckItemsChecked, bool chkRemoveDirectPermsChecked, bool chckListsChecked, string ddlPermissionsText, bool chkBackupChecked, bool chckDeleteTargetChecked, bool chkLeaveGroupPermsChecked)
        {

            data = new UsrMgrData();
            this.SetProfilePropertyValues(data);
            data.blnDelMySites = chckDelMySitesChecked;
            data.blnDeleteProfile = chckDeleteProfileChecked;
            data.blnFullScope = true;
            // Replication counts as on when its checkbox is hidden, so tasks that do not show it
            // always replicate.
            data.blnReplicate = !chckReplicateVisible || chckReplicateChecked;
            data.blnDeleteAlerts = chckAlertsChecked;
            // Removing direct permissions forces propagation to both items and lists.
            // AddUser2Group later overrides both flags.
            data.blnPropagate2Items = chckItemsChecked || chkRemoveDirectPermsChecked;
            data.blnPropagate2Lists = chckListsChecked || chkRemoveDirectPermsChecked;
            string[] usersfromList = sUsersAccounts.Split(';');
            if (usersfromList.Length == 1 && usersfromList[0].Contains("\\") == false && TaskName == "DeleteUser")
            {
                // get the logged in user
                string loginName = SPAccessC.GetUserName();
                if (loginName.Contains("\\") && loginName.ToLower().StartsWith("sampledomain"))
                {
                    string[] loginParts = loginName.Split('\\');
                    if (loginParts.Length == 2)
                    {
                        string NewName = loginParts[0] + "\\" + usersfromList[0];
                        usersfromList[0] = NewName;
                        sUsersAccounts = NewName;
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "in SetUsrMgrData, added domain of current user=" + loginParts[0], Traverse.TraverseDetailsSwitch);
                    }
                }
            }
            data.usersfrom.AddRange(usersfromList);
            // Target entities come from the target editor when copying permissions. For AddUser
            // and AddUser2Group they come from the source editor itself.
            if ((TaskName == "DeleteUser" && data.blnReplicate) || TaskName == "DuplicateUser")
            {
                objEditorTo.AddCPEntities(data.usersto, false, true);
            }
            else if (TaskName == "AddUser" || TaskName == "AddUser2Group")
            {
                objEditor.AddCPEntities(data.usersto, false, true);
            }
            // Overwrites the earlier true. Only AddUser2Group and DeleteGroup are scoped to sites
            // the view must supply and validate.
            data.blnFullScope = TaskName != "AddUser2Group" && TaskName != "DeleteGroup" ? true : false;

            if (!data.blnFullScope && !view.GetAndValidateSites(data))
            {
                //no sites for AddUser2Group
                return false;
            }

            #region Fill GroupId list for Permission operation
            if (view.isGroupPermOperation)
            {
                data.spGroups = GetGroupsID(grpSelections);

                data.GrpSelectionXml = SelectionCommonA.SerializeSelection(grpSelections);
            }
            #endregion

            data.blnRun = blnRun;
            // Roles are resolved from the trimmed text in its original case, and only afterwards
            // is sPermission lowercased.
            data.sPermission = ddlPermissionsText.Trim();            
            CPUserMgr.SetRolesByPermission(data);
            data.sPermission = data.sPermission.ToLower();
            data.selection = this.masterCtrlr.Selection;
            data.bBackupFirst = chkBackupChecked;
            data.bDeleteBeforeDup = chckDeleteTargetChecked;
            data.bRemoveDirectPerms = chkRemoveDirectPermsChecked;
            data.bLeaveGroupPerms = chkLeaveGroupPermsChecked;
            data.bSingleWildcard = bSingleWildcard;

            if (TaskName == "AddUser2Group")
            {
                data.blnPropagate2Lists = chkRemoveDirectPermsChecked;
                data.blnPropagate2Items = chkRemoveDirectPermsChecked;            
            }
            // DeleteUser rebuilds usersfrom from sUsersAccounts. An empty account string rejoins
            // to empty again, leaving usersfrom with one empty entry.
            if (TaskName == "DeleteUser")
            {
                if(sUsersAccounts == "" && data.usersto != null)
                {
                    sUsersAccounts = String.Join(";", data.usersfrom.ToArray());
                }
                data.usersfrom = new List<string>();
                data.usersfrom.AddRange(sUsersAccounts.Split(';'));
                
            }
            data.TaskName = TaskName;
            return true;

        }
        /// <summary>
        /// Copies the first two entries, name then value, of the view's profile property array. A
        /// null array leaves both fields as they were.
        /// </summary>
        public void SetProfilePropertyValues(UsrMgrData data)
        {
            string[] userProfileProperty = this.view.GetProfilePropertyValues();
            if (userProfileProperty != null)
            {
                data.userProfilePropertyName = userProfileProperty[0];
                data.userProfilePropertyValue = userProfileProperty[1];
            }
        }
    }
}
