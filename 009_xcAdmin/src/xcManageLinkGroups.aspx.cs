/*
 * Runs a two-tab picker page that either creates new linked-group associations (a master group
 * plus member groups or sites) or adds member groups to an existing master, chosen by the Task
 * query value read on first load. Page_Load and OnLoadComplete set up both tree pickers and cache
 * association data in the page's Properties store, which also carries Task, LinkedGroupId,
 * SessionId, the user and FailedTab to later postback handlers. Saving runs from btnSelect_Click
 * or the ConfirmSave AJAX command into ProcessLinkedGroups, which validates, fills
 * MasterMemberGroups, creates master associations first and then synchronizes members for each
 * master through ProcessSynchronization. The result goes back to the client as a radalert or
 * returnToParent script, and on failure the tab named by FailedTab is selected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Telerik.Web.UI;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.AdminBridge.Logic;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.OuterModel;
using Belvovan.Lib;
using xcAdmin.Logic;
using galsaRio.Logic;


namespace xcAdmin
{
    public partial class xcManageLinkGroups : xcPage
    {
        #region Properties

        /// <summary>
        /// Copied from the query string on first load and later passed to SynchronizeSelection;
        /// reads as an empty string until set.
        /// </summary>
        private string SessionId
        {
            get
            {
                return Properties["SessionId"] == null
                    ? ""
                    : (string)Properties["SessionId"];
            }
            set
            {
                Properties["SessionId"] = value;
            }
        }

        /// <summary>
        /// The value "CreateLinkGroup" selects the create-master flow everywhere on this page; any
        /// other value, including the empty default, selects the add-members-to-existing-master
        /// flow.
        /// </summary>
        private string Task
        {
            get
            {
                return Properties["Task"] == null
                    ? ""
                    : (string)Properties["Task"];
            }
            set
            {
                Properties["Task"] = value;
            }
        }

        /// <summary>
        /// Management id of the existing association in the add-members flow; Page_Load,
        /// SetUpMemberTab, AddMembersToMasterProcess and PassedMemberValidation all look up the
        /// master through it.
        /// </summary>
        private string LinkedGroupId
        {
            get
            {
                return Properties["LinkedGroupId"] == null
                    ? ""
                    : (string)Properties["LinkedGroupId"];
            }
            set
            {
                Properties["LinkedGroupId"] = value;
            }
        }

        /// <summary>
        /// Index into LinkedGroupTabStrip.Tabs: 0 is the master tab, 1 the member tab and -1 means
        /// no failure. ProcessLinkedGroups selects that tab after a failed save.
        /// </summary>
        private int FailedTab
        {
            get
            {
                return Properties["FailedTab"] == null
                    ? -1
                    : (int)Properties["FailedTab"];
            }
            set
            {
                Properties["FailedTab"] = value;
            }
        }

        private string currentUser
        {
            get
            {
                return Properties["CurrentUser"] == null
                    ? ""
                    : (string)Properties["CurrentUser"];
            }
            set
            {
                Properties["CurrentUser"] = value;
            }
        }

        /// <summary>
        /// When nothing is stored, each read returns a new CPUserValues that is not saved back, so
        /// its isUserBusinessAdministrator flag is whatever that default holds.
        /// </summary>
        private CPUserValues currentUserValues
        {
            get
            {
                return Properties["CurrentUserValues"] == null
                    ? new CPUserValues()
                    : (CPUserValues)Properties["CurrentUserValues"];
            }
            set
            {
                Properties["CurrentUserValues"] = value;
            }
        }

        /// <summary>
        /// Replaced with a new list at the start of each save; each entry pairs one master's
        /// GroupData with the member picker selection. CreateLinkedGroupMaster sets entry master
        /// ids, and CreateLinkedMembers reads them.
        /// </summary>
        private List<LinkedMasterMemberGroups> MasterMemberGroups
        {
            get
            {
                if (Properties["MasterMemberGroups"] == null)
                {
                    new List<LinkedMasterMemberGroups>();
                }
                return (List<LinkedMasterMemberGroups>)Properties["MasterMemberGroups"];
            }
            set
            {
                Properties["MasterMemberGroups"] = value;
            }
        }
        /// <summary>
        /// Instance list that ProcessSynchronization merges with the synchronization message
        /// whenever it holds entries.
        /// </summary>
        private List<string> messages = new List<string>();
        #endregion

        #region Events
        /// <summary>
        /// Runs after Page_Load, and only on the first request, to configure both tree builders the
        /// same way: group-management mode, mixed node types allowed, a single farm rooted at the
        /// current farm id, and quick-search results hidden. Resize is called last, after all
        /// settings are in place.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            if (!IsPostBack)
            {
                // Master
                tbMasterGroup.QuickSearch.SetMode("USERMGMNTGROUP");
                tbMasterGroup.trvTB.allowMixedTypes = true;
                tbMasterGroup.trvTB.Mode = "USERMGMNTGROUP";
                tbMasterGroup.QuickSearch.AllowMultiFarm = false;
                tbMasterGroup.QuickSearch.trv.allowMixedTypes = true;
                tbMasterGroup.QuickSearch.TopType = "FARM";
                // Roots the search tree at the current farm, which matches AllowMultiFarm being
                // false.
                tbMasterGroup.QuickSearch.TopGuid = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
                tbMasterGroup.QuickSearch.ShowResults(false);
                tbMasterGroup.Resize();
                // Members Groups
                tbMemeberGroups.QuickSearch.trv.allowMixedTypes = true;
                // The member picker gets the same setup as the master picker, so both trees offer
                // the same node types.
                tbMemeberGroups.QuickSearch.SetMode("USERMGMNTGROUP");
                tbMemeberGroups.trvTB.allowMixedTypes = true;
                tbMemeberGroups.trvTB.Mode = "USERMGMNTGROUP";
                tbMemeberGroups.QuickSearch.AllowMultiFarm = false;
                tbMemeberGroups.QuickSearch.TopType = "FARM";
                tbMemeberGroups.QuickSearch.TopGuid = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
                tbMemeberGroups.QuickSearch.ShowResults(false);
                tbMemeberGroups.Resize();     
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Title = "Manage Linked Groups";
            if (!IsPostBack)
            {
                tbMasterGroup.SourceTitle = Belvovan.CommonCore.xcAdminResources.AvailableItems;
                tbMasterGroup.DestinationTitle = Belvovan.CommonCore.xcAdminResources.SelectedItems;
                tbMemeberGroups.SourceTitle = Belvovan.CommonCore.xcAdminResources.AvailableItems;
                tbMemeberGroups.DestinationTitle = Belvovan.CommonCore.xcAdminResources.SelectedItems;

                // The user name and values are fetched once; the business-administrator flag in
                // currentUserValues decides whether the permission checks in validation and saving
                // run at all.
                currentUser = Belvovan.SPAccessAdmin.SPAccessA.GetUserName();
                currentUserValues = Belvovan.AdminBridge.Logic.Bridge.DetailsA.GetUserValues(currentUser);

                // Each query value is copied only when present, so a missing one keeps the
                // empty-string default from its property.
                if (Request.QueryString["SessionId"] != null)
                    SessionId = Request.QueryString["SessionId"];

                if (Request.QueryString["Task"] != null)
                    Task = Request.QueryString["Task"];

                if (Request.QueryString["LinkedGroupId"] != null)
                    LinkedGroupId = Request.QueryString["LinkedGroupId"];

                // In the create flow, MasterAssociations holds every existing association, and
                // PassedCombineMasterMemberValidation later reads it as a DataTable to reject
                // masters already in use.
                if (Task == "CreateLinkGroup")
                {
                    Properties["MasterAssociations"] = GroupMgmtSupport.GetAllAssociations();
                    LinkedGroupTabStrip.Tabs.FindTabByValue("Master").Visible = true;
                }
                else
                {
                    // In the add-members flow the master is fixed, so its tab is hidden and the
                    // page opens on the member view. SetUpMemberTab(false) fills the master labels
                    // from LinkedGroupId instead of from a picker selection.
                    Properties["MasterAssociations"] = GroupMgmtSupport.GetGroupData(LinkedGroupId);
                    LinkedGroupTabStrip.Tabs.FindTabByValue("Master").Visible = false;
                    SetPageView("rpvMemeberGroups");
                    SetUpMemberTab(false);
                }
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Maps a page-view id to its view; an empty or unknown id matches no case and leaves the
        /// active view unchanged.
        /// </summary>
        private void SetPageView(string pv)
        {
            switch(pv)
            {
                case "rpvMasterGroup":
                    contentMultiView.SetActiveView(rpvMasterGroup);
                    break;
                case "rpvMemeberGroups":
                    contentMultiView.SetActiveView(rpvMemeberGroups);
                    break;
                case "rpvSummary":
                    contentMultiView.SetActiveView(rpvSummary);
                    break;
            }
        }

        /// <summary>
        /// Clears the three info labels and refills them from a GroupData. When bMasterShowing is
        /// true that data comes from the master picker, otherwise from the stored LinkedGroupId.
        /// Only a single GROUP selection loads master data from the picker. No selection, a single
        /// WEB, or two or more selections of any type leave gData empty, so the name and URL labels
        /// show only their prefixes.
        /// </summary>
        protected void SetUpMemberTab(bool bMasterShowing)
        {
            lblMemeberGroupSelectTitle.Text = "Select the group(s) you want to link to the selected master.";
            lblLinkedNameTitle.Text = "";
            lblMasterNameTitle.Text = "";
            lblMasterUrlTitle.Text = "";

            string selectionFormat = "Linked Group Name: {0}";
            string masterNameFormat = "Master Group Name: {0}";
            string masterUrlFormat = "Master URL: {0}";
            GroupData gData = new GroupData();
            string assocUrl = "";

            if (bMasterShowing)
            {
                List<galsaRio.Logic.PTTreeNode> masterSelection = tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult);
                switch (masterSelection.Count)
                {
                    case 0:
                        lblMemeberGroupSelectTitle.Text = Belvovan.CommonCore.xcAdminResources.NOVALIDSELECTION;
                        break;
                    case 1:
                        if (masterSelection[0].type == "WEB")
                        {
                            lblMemeberGroupSelectTitle.Text = "You selected master group(s) at the site level. Therfore member groups must also be selected by site.";
                        }
                        if (masterSelection[0].type == "GROUP")
                        {
                            lblMemeberGroupSelectTitle.Text = "Select the group(s) you want to link to the selected master.";
                            gData = GroupMgmtSupport.GetGroupDataValues(masterSelection[0]);
                        }
                        break;
                    default:
                        lblMemeberGroupSelectTitle.Text = "You selected master group(s) at the site level. Therfore member groups must also be selected by site.";
                        break;
                }
            }
            else
            {
                // In the add-members flow, gData is filled in place from the association id.
                GroupMgmtSupport.GetGroupProperties(LinkedGroupId, gData, ref assocUrl);
            }
            // Group names and URLs are HTML-encoded because the label text is rendered as markup.
            lblLinkedNameTitle.Text = string.Format(selectionFormat, HttpUtility.HtmlEncode(gData.AssocName));
            lblMasterNameTitle.Text = string.Format(masterNameFormat, HttpUtility.HtmlEncode(gData.GroupName), "");
            lblMasterUrlTitle.Text = string.Format(masterUrlFormat, HttpUtility.HtmlEncode(gData.WebUrl), "");
        }
        
        /// <summary>
        /// Tabs with no page view are ignored. The member tab passes whether the master tab is
        /// visible, which is true only in the create flow, so SetUpMemberTab reads the master
        /// picker there and LinkedGroupId otherwise.
        /// </summary>
        protected void LinkedGroupTabStrip_TabClick(object sender, RadTabStripEventArgs e)
        {
            if (e.Tab.PageViewID == "")
                return;

            SetPageView(e.Tab.PageViewID);
            switch (e.Tab.PageViewID)
            {
                case "rpvMemeberGroups":
                    bool bMasterEnabled = LinkedGroupTabStrip.Tabs.FindTabByValue("Master").Visible;
                    SetUpMemberTab( bMasterEnabled );
                    break;
                case "rpvSummary":
                    // The placeholder is cleared before adding, so each visit to the summary
                    // rebuilds a single up-to-date table instead of stacking copies.
                    phPreview.Controls.Clear();
                    phPreview.Controls.Add(loadSummaryPage());
                    break;
                case "rpvMasterGroup":
                    break;
            }
            // Refreshes the tab-strip update panel so the new view and labels reach the client on
            // a partial postback.
            updTabStrip.Update();
        }
        
        /// <summary>
        /// The AJAX argument is a comma-separated command: "Refresh" resets and reloads the master
        /// result tree, "Return" sends the parent a refresh script, and "ConfirmSave,true" runs the
        /// save with AJAX response scripts. Any exception, such as a ConfirmSave without a second
        /// item, is logged and not rethrown.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            try 
            {
                if (e.Argument != null)
                {
                    string[] args = e.Argument.Split(',');
                    switch (args[0])
                    {
                        case "Refresh":
                            tbMasterGroup.Reset();
                            tbMasterGroup.RefreshResultTree();
                            upTreeBuilderUp.Update();
                            break;
                        case "Return":
                            ScriptManager.RegisterStartupScript(btnSelect, typeof(string), "ReturnToParentScript", "returnToParent('RefreshMaster','Refresh');", true);
                            break;
                        case "ConfirmSave":
                            if (args[1] == "true")
                            {
                                // Passing true makes ProcessLinkedGroups add its script to
                                // RadAjaxManager1.ResponseScripts, which is how script is returned
                                // inside this AJAX response.
                                ProcessLinkedGroups(true);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
            }
        }

        /// <summary>
        /// Tells the parent window which list to refresh, master or member, according to the flow,
        /// with "Cancel" as the outcome.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            string returnToParentScript = Task == "CreateLinkGroup"
                                            ? "returnToParent('RefreshMaster','Cancel');"
                                            : "returnToParent('RefreshMember','Cancel');";
            string functionType = "ReturnToParentScript";
            ScriptManager.RegisterStartupScript(btnSelect, typeof(string), functionType, returnToParentScript, true);
        }

        /// <summary>
        /// Create-flow save. After validation it adds one entry per master group: a GROUP node
        /// gives one entry, and a WEB node gives one per group in that site. For a business
        /// administrator, site groups they cannot edit are skipped with a warning. Example: a site
        /// with three groups, two editable, gives two entries and one warning.
        /// </summary>
        protected bool AddMasterAndMembersProcess(ref string msg)
        {
            msg = "";
            if (!PassedCommonValidation(ref msg))
            {
                return false;
            }
            MasterMemberGroups = new List<LinkedMasterMemberGroups>();
            List<galsaRio.Logic.PTTreeNode> masterSelection = tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult);
            List<galsaRio.Logic.PTTreeNode> memberSelection = tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult);

            List<string> NoPermOnSites = new List<string>();
            foreach (galsaRio.Logic.PTTreeNode node in masterSelection)
            {
                switch (node.type)
                {
                    case "GROUP":
                        GroupData gData = GroupMgmtSupport.GetGroupDataValues(node);
                        gData.AssocName = gData.GroupName;
                        // "-1" stands for a master association id not yet known;
                        // CreateLinkedGroupMaster replaces it after inserting the model group.
                        LinkedMasterMemberGroups lmembers = new LinkedMasterMemberGroups(gData.GroupId, "-1", gData, memberSelection);
                        MasterMemberGroups.Add(lmembers);
                        break;
                    case "WEB":
                        List<GroupData> gDatas = GroupMgmtSupport.GetSiteGroupDataValues(node);
                        foreach (GroupData gd in gDatas)
                        {
                            bool hasPerms = true;
                            // Users who are not business administrators skip the per-group check,
                            // so hasPerms stays true and every site group becomes a master.
                            if (currentUserValues.isUserBusinessAdministrator)
                            {
                                hasPerms = PermissionsCommon.isUserSCAdmin(gd.SiteGuid, currentUser) ||
                                            GroupMgmtSupport.DoesUserHaveMemberEditPerms(gd, currentUser);
                                if (!hasPerms)
                                {
                                    NoPermOnSites.Add(string.Format("Master Group for {0} was not created. User does not have sufficient permissions", HttpUtility.HtmlEncode(gd.GroupName)));
                                }
                            }
                            if (hasPerms)
                            {
                                gd.AssocName = gd.GroupName;
                                LinkedMasterMemberGroups webMembers = new LinkedMasterMemberGroups(gd.GroupId, "-1", gd, memberSelection);
                                MasterMemberGroups.Add(webMembers);
                            }
                        }
                        break;
                }
            }
            // Masters are created first because CreateLinkedMembers synchronizes against the
            // MasterGroupId that this step sets. With no members selected, only masters are
            // created.
            bool bRetVal = CreateLinkedGroupMaster(ref msg); 
            if (bRetVal && memberSelection.Count > 0)
            {
               bRetVal = CreateLinkedMembers(ref msg);
            }
            // Permission warnings come first, then any result message; all are joined so a
            // successful save still reports the skipped groups through the alert in
            // ProcessLinkedGroups.
            if (NoPermOnSites.Count > 0)
            {
                if (msg.Trim() != "")
                {
                    NoPermOnSites.Add(msg);
                }
                msg = ConsolidateMessages(NoPermOnSites);
            }
            return bRetVal;
        }

        /// <summary>
        /// Add-members save. The existing master from LinkedGroupId becomes the single entry, with
        /// LinkedGroupId already as its master id, so no master is created and only member
        /// synchronization runs.
        /// </summary>
        protected bool AddMembersToMasterProcess(ref string msg)
        {
            msg = "";
            if (!PassedCommonValidation(ref msg))
            {
                return false;
            }

            List<galsaRio.Logic.PTTreeNode> memberSelection = tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult);

            // Add Master and Member Group in one list
            MasterMemberGroups = new List<LinkedMasterMemberGroups>();

            // Get Selected Master
            GroupData gData = new GroupData();
            string assocUrl = string.Empty;
            GroupMgmtSupport.GetGroupProperties(LinkedGroupId, gData, ref assocUrl);

            // Add Master and Members
            LinkedMasterMemberGroups lmembers = new LinkedMasterMemberGroups(gData.GroupId, LinkedGroupId, gData, memberSelection);
            // A single entry means CreateLinkedMembers synchronizes every selected member against
            // this one master.
            MasterMemberGroups.Add(lmembers);
            if (!CreateLinkedMembers(ref msg))
            {
                return false;
            }
            return true;
        }

        protected void btnSelect_Click(object sender, EventArgs e)
        {
            // In the create flow, a save with masters but no members first asks for confirmation
            // through radconfirm. The save then runs only through the ConfirmSave AJAX command,
            // not in this postback.
            if (Task == "CreateLinkGroup"
                && tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult).Count > 0
                && tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult).Count == 0)
            {
                string msg = "Are you sure you want to create a master site / group without any member sites / groups defined?";
                // The fixed question has no apostrophe, so it can sit in single quotes without
                // encoding.
                string radconfirm = "radconfirm('" + msg + "',confirmSaveCallBackFn);";
                ScriptManager.RegisterStartupScript(btnCancel, typeof(xcButton), "Confirm Save", radconfirm, true);
                updTabStrip.Update();
                return;
            }
            else
            {
                ProcessLinkedGroups(false);
            }
        }

        protected void ProcessLinkedGroups(Boolean bCalledFromAjaxRequest)
        {
            string msg = "";
            bool bProcessSucceeds = false;
            // Reset before validation so a tab left over from an earlier failed attempt is not
            // reselected.
            FailedTab = -1;
            if (Task == "CreateLinkGroup")
            {
                bProcessSucceeds = AddMasterAndMembersProcess(ref msg);
            }
            else
            {
                bProcessSucceeds = AddMembersToMasterProcess(ref msg);
            }
            if (bProcessSucceeds)
            {
                string returnToParentScript = "";
                string functionType = "";
                if (msg.Trim() != "")
                {
                    // A success that carries text shows it in a radalert whose callback name
                    // depends on the flow; a success without text goes straight back to the parent
                    // with a refresh.
                    string funcType = Task == "CreateLinkGroup" ? "CallBackMasterFn" : "CallBackMemberFn";
                    // The message is JavaScript-string encoded because it is placed inside single
                    // quotes in the radalert call; ConsolidateMessages has already turned
                    // apostrophes into &#39; and newlines into <br/>.
                    returnToParentScript = "radalert('" + HttpUtility.JavaScriptStringEncode(msg) + "',480,300, 'ControlPoint'," + funcType + ");";
                    functionType = "radalert";
                }
                else
                {
                    returnToParentScript = Task == "CreateLinkGroup"
                                            ? "returnToParent('RefreshMaster','Refresh');"
                                            : "returnToParent('RefreshMember','Refresh');";
                    functionType = "ReturnToParentScript";
                }
                // An AJAX-triggered save must add its script to the AJAX response, while a normal
                // postback registers a startup script on the page.
                if (bCalledFromAjaxRequest)
                {
                    RadAjaxManager1.ResponseScripts.Add(returnToParentScript);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(btnSelect, typeof(string), functionType, returnToParentScript, true);
                }
            }
            else
            {
                // The failure text goes to the page's AlertMsgs. When validation recorded a tab,
                // that tab and its view are selected so the user lands where the problem is.
                AlertMsgs.Add(msg);
                if (FailedTab > -1)
                {
                    LinkedGroupTabStrip.Tabs[FailedTab].Selected = true;
                    SetPageView(LinkedGroupTabStrip.Tabs[FailedTab].PageViewID);
                }
            }
            updTabStrip.Update();
        }

        /// <summary>
        /// Opens the new-group page of exactly one site chosen in the master picker's quick-search
        /// tree. Example: no selection, only groups, or two WEB nodes all give siteCount other than
        /// 1, so a warning is shown and nothing opens.
        /// </summary>
        protected void btnCreateGroup_Click(object sender, EventArgs e)
        {
            List<PTTreeNode> selection = null;
            int siteCount = 0;
            PTTreeNode tnLocation = null;
            string strMsg = null;

            try
            {
                // This function is only done for one site
                TreeNavigation tn = new TreeNavigation(this);
                strMsg = xcAdminResources.GrpMgr_SelectOneSite;
                selection = tn.GetSelectionFromTree(tbMasterGroup.tvQS);
                // An empty selection shows the warning and refreshes updUp; the later checks then
                // fall through because tnLocation stays null.
                if (selection.Count == 0)
                {
                    xcAdmin.Logic.MenuCommon.ShowMessage(btnCreateGroup, "", strMsg, null, MsgImageType.Warning);
                    updUp.Update();
                }
                if (selection.Count > 0)
                {
                    foreach (PTTreeNode ptTNode in selection)
                    {
                        if (ptTNode.type == "WEB")
                        {
                            siteCount++;
                            tnLocation = ptTNode;
                        }
                    }

                    // Clearing tnLocation stops the popup when zero or several sites were picked,
                    // since tnLocation otherwise holds the last WEB node seen.
                    if (siteCount != 1)
                    {
                        tnLocation = null;
                        xcAdmin.Logic.MenuCommon.ShowMessage(btnCreateGroup, "", strMsg, null, MsgImageType.Warning);
                    }
                }
                if (tnLocation != null)
                {
                    // The new-group page lives under the chosen site's URL in its _layouts folder.
                    string urlCreateNewGroup = tnLocation.url + "/_layouts/newgrp.aspx";

                    string strScript = "<script language='javascript'>javascript:this.OpenCreateNewGroupWnd('{0}');</script>";
                    // The URL is JavaScript-string encoded because it is placed inside single
                    // quotes in the script call.
                    strScript = string.Format(strScript, HttpUtility.JavaScriptStringEncode(urlCreateNewGroup));

                    // The last argument is false because strScript already carries its own script
                    // tags.
                    ScriptManager.RegisterClientScriptBlock(btnCreateGroup, typeof(string), "PopupScript", strScript, false);
                    updUp.Update();
                }
            }
            catch (Exception ex)
            {
                // Any exception while finding the site or building the script is shown to the user
                // as a warning with its message.
                strMsg = xcAdminResources.GrpMgr_FailedCreateNewGroup + ": " + ex.Message;
                xcAdmin.Logic.MenuCommon.ShowMessage(btnCreateGroup, "", strMsg, null, MsgImageType.Warning);
            }
        }
        #endregion
        #region Validation
        /// <summary>
        /// Runs the flow's checks in order and stops at the first failure. FailedTab defaults to 1
        /// (members), becomes 0 only when the master UI check fails, and is reset to -1 on success;
        /// PassedCombineMasterMemberValidation may also set it itself.
        /// </summary>
        protected bool PassedCommonValidation(ref string msg)
        {
            FailedTab = 1;

            if (Task == "CreateLinkGroup")
            {
                if (!PassedUILinkedMasterValidation(ref msg))
                {
                    FailedTab = 0;
                    return false;
                }
                if (!PassedUIMemberValidation(ref msg))
                {
                    return false;
                }
                if (!PassedCombineMasterMemberValidation(ref msg))
                {
                    return false;
                }
            }
            else
            {
                if (!PassedUIMemberValidation(ref msg))
                {
                    return false;
                }
                if (!PassedMemberValidation(ref msg))
                {
                    return false;
                }
            }
            FailedTab = -1;
            return true;
        }

        /// <summary>
        /// Used by the add-members flow. A business administrator passes the permission step only
        /// when every selected member group is one they may edit; the scan breaks on the first
        /// group they may not. It then checks model site collection use and conflicts with other
        /// associations against the existing master from LinkedGroupId.
        /// </summary>
        protected bool PassedMemberValidation(ref string msg)
        {
            # region Permission
            List<galsaRio.Logic.PTTreeNode> memberSelection = tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult);
            // Users who are not business administrators skip the permission scan entirely.
            if (currentUserValues.isUserBusinessAdministrator)
            {
                bool bFound = false;
                if (memberSelection.Count > 0)
                {
                    foreach (galsaRio.Logic.PTTreeNode node in memberSelection)
                    {
                        switch (node.type)
                        {
                            case "GROUP":
                                GroupData gData = GroupMgmtSupport.GetGroupDataValues(node);
                                bFound = PermissionsCommon.isUserSCAdmin(gData.SiteGuid, currentUser) || GroupMgmtSupport.DoesUserHaveMemberEditPerms(gData, currentUser);
                                if (!bFound)
                                {
                                    msg = string.Format("User does not have sufficient permissions to Linked member group for {0}", HttpUtility.HtmlEncode(gData.GroupName));
                                }
                                break;
                            case "WEB":
                                // Site nodes pass without a group-level permission check.
                                bFound = true;
                                break;
                        }
                        if (!bFound)
                        {
                            break;
                        }
                    }
                }
                // If the scan found a group the user may not link, the message set in the loop is
                // returned.
                if (!bFound)
                    return false;
            }
            # endregion

            # region Master

            GroupData linkedGroup = new GroupData();
            string assocUrl = string.Empty;
            // The existing master is loaded from LinkedGroupId so member selections can be
            // compared against it.
            GroupMgmtSupport.GetGroupProperties(LinkedGroupId, linkedGroup, ref assocUrl);

            string modelSiteMsg = "";
            // IsModelSiteCollUsed returns true when the selection conflicts with the master's site
            // collection, and its own message is passed back as the failure text.
            if (GroupMgmtSupport.IsModelSiteCollUsed(memberSelection, linkedGroup, ref modelSiteMsg))
            {
                msg = modelSiteMsg;
                return false;
            }

            string groupNames = string.Empty;
            int AssocId = 0;
            // Member groups already used by another association fail validation, and the
            // conflicting names are appended to the resource text.
            if (GroupMgmtSupport.AreGroupsUsedInOtherAssoc(memberSelection, ref AssocId, ref groupNames))
            {
                msg = Belvovan.CommonCore.xcAdminResources.GrpMgr_ThereAreConflictGroups + ": " + groupNames;
                return false;
            }

            return true;            

            #endregion
        }

        /// <summary>
        /// Flattens picker nodes into GroupData: a GROUP node adds one entry, a WEB node adds every
        /// group of its site, and other node types add nothing. Example: one group plus one site
        /// with four groups gives five entries.
        /// </summary>
        protected List<GroupData> GetDataGroupFromSelection(List<PTTreeNode> selection)
        {
            List<GroupData> masterSelections = new List<GroupData>();
            foreach (galsaRio.Logic.PTTreeNode node in selection)
            {
                switch (node.type)
                {
                    case "GROUP":
                        GroupData gData = GroupMgmtSupport.GetGroupDataValues(node);
                        masterSelections.Add(gData);
                        break;
                    case "WEB":
                        List<GroupData> siteGroups = GroupMgmtSupport.GetSiteGroupDataValues(node);
                        masterSelections.AddRange(siteGroups);
                        break;
                }
            }
            return masterSelections;
        }

        /// <summary>
        /// Create-flow checks across both pickers. For business administrators it checks master and
        /// member permissions, stopping at the first failure. For everyone it then checks each
        /// flattened master: the group must be in no existing association, both in the cached table
        /// and in the live lookup, and the members must pass the model-site and other-association
        /// checks. The first problem found sets msg, the view and FailedTab.
        /// </summary>
        protected bool PassedCombineMasterMemberValidation(ref string msg)
        {
            # region Permissions

            List<galsaRio.Logic.PTTreeNode> masterSelection = tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult);
            List<galsaRio.Logic.PTTreeNode> memberSelection = tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult);

            List<GroupData> masterSelections = GetDataGroupFromSelection(masterSelection);
            string DisplayTabName = "";

            // Only business administrators go through the permission part; others go straight to
            // the association checks.
            if (currentUserValues.isUserBusinessAdministrator)
            {
                bool bFound = false;
                bool HasAccessToOneGroupForMaster = false;

                // master
                List<GroupData> membersWithPerms = new List<GroupData>();
                foreach (galsaRio.Logic.PTTreeNode node in masterSelection)
                {
                    switch (node.type)
                    {
                        case "GROUP":
                            GroupData gData = GroupMgmtSupport.GetGroupDataValues(node);
                            // A master group passes if the user is a site collection administrator
                            // of its site or may edit the group's members.
                            bFound = PermissionsCommon.isUserSCAdmin(gData.SiteGuid, currentUser);
                            HasAccessToOneGroupForMaster = bFound || GroupMgmtSupport.DoesUserHaveMemberEditPerms(gData, currentUser);
                            if (!HasAccessToOneGroupForMaster)
                            {
                                msg = string.Format("User does not have sufficient permissions to create a master group for {0}", HttpUtility.HtmlEncode(gData.GroupName));
                                DisplayTabName = "rpvMasterGroup";
                            }
                            break;
                        case "WEB":
                            List<GroupData> siteGroups = GroupMgmtSupport.GetSiteGroupDataValues(node);
                            Guid g = node.SITEGUID;
                            // For a site node, site collection administration is checked once
                            // using the node's SITEGUID and then applies to every group of that
                            // site.
                            bFound = PermissionsCommon.isUserSCAdmin(g.ToString(), currentUser);
                            foreach (GroupData gd in siteGroups)
                            {
                                // Each editable group adds the whole site group list to
                                // membersWithPerms; the check below needs only that the count is
                                // non-zero.
                                HasAccessToOneGroupForMaster = bFound || GroupMgmtSupport.DoesUserHaveMemberEditPerms(gd, currentUser);
                                if (HasAccessToOneGroupForMaster)
                                {
                                    membersWithPerms.AddRange(siteGroups);
                                }
                            }
                            // membersWithPerms is shared across all master nodes, so its count
                            // covers every WEB node checked so far, not only this one.
                            HasAccessToOneGroupForMaster = true;
                            if (membersWithPerms.Count == 0)
                            {
                                HasAccessToOneGroupForMaster = false;
                                msg = string.Format("User does not have sufficient priviledges on any groups within Site {0} to create any Master groups.", HttpUtility.HtmlEncode(node.SITENAME));
                                DisplayTabName = "rpvMasterGroup";
                            }
                            break;
                    }
                    // Stops at the first master that fails, keeping its message and target tab.
                    if (!HasAccessToOneGroupForMaster)
                    {
                        break;
                    }
                }
                // Additional check members
                if (HasAccessToOneGroupForMaster && memberSelection.Count > 0)
                {
                    // Check Ownership
                    foreach (galsaRio.Logic.PTTreeNode node in memberSelection)
                    {
                        // Member checks run only when masters passed and members were selected.
                        // Member groups need the same site collection admin or member-edit
                        // permission, while site nodes pass.
                        switch (node.type)
                        {
                            case "GROUP":
                                GroupData memberGroup = GroupMgmtSupport.GetGroupDataValues(node);
                                bFound = PermissionsCommon.isUserSCAdmin(memberGroup.SiteGuid, currentUser);
                                HasAccessToOneGroupForMaster = bFound || GroupMgmtSupport.DoesUserHaveMemberEditPerms(memberGroup, currentUser);
                                if (!HasAccessToOneGroupForMaster)
                                {
                                    msg = "User does not have permissions to Link member group " + HttpUtility.HtmlEncode(memberGroup.GroupName);
                                    DisplayTabName = "rpvMemeberGroups";
                                }
                                break;
                            case "WEB":
                                HasAccessToOneGroupForMaster = true;
                                break;
                        }
                        if (!HasAccessToOneGroupForMaster)
                        {
                            break;
                        }
                    }
                }
                // DisplayTabName picks both the view shown and FailedTab: the master view maps to
                // 0 and anything else to 1.
                if (!HasAccessToOneGroupForMaster)
                {
                    SetPageView(DisplayTabName);
                    FailedTab = DisplayTabName == "rpvMasterGroup" ? 0 : 1;
                    return false;
                }
            }
            # endregion

            # region Master

            // Set by Page_Load in the create flow; the as-cast gives null if something other than
            // a DataTable is stored.
            DataTable dt = Properties["MasterAssociations"] as DataTable;
            foreach (GroupData masterGroup in masterSelections)
            {
                // A master passes only if it is absent from the cached association table and the
                // live GetGroupMgmtId lookup also returns "-1", meaning no management id exists
                // yet.
                bool bFound = !GroupMgmtSupport.IsExistingAssociation(masterGroup.FarmGuid, masterGroup.SiteGuid, masterGroup.WebGuid, masterGroup.GroupId, dt);
                if (bFound)
                {
                    bFound = GroupMgmtSupport.GetGroupMgmtId(masterGroup.FarmGuid, masterGroup.SiteGuid, masterGroup.WebGuid, masterGroup.GroupId) == "-1";
                }
                if (!bFound)
                {
                    msg = string.Format(Belvovan.CommonCore.xcAdminResources.GrpMgr_MasterGroupAlreadyInUse, HttpUtility.HtmlEncode(masterGroup.GroupName));
                    DisplayTabName = "rpvMasterGroup";
                }
                else
                {
                    // Member conflicts are checked against each master in turn, because
                    // IsModelSiteCollUsed depends on the master group.
                    if (memberSelection.Count > 0)
                    {
                        string modelSiteMsg = "";
                        if (GroupMgmtSupport.IsModelSiteCollUsed(memberSelection, masterGroup, ref modelSiteMsg))
                        {
                            msg = modelSiteMsg;
                            DisplayTabName = "rpvMemeberGroups";
                        }
                        else
                        {
                            string groupNames = string.Empty;
                            int AssocId = 0;
                            if (GroupMgmtSupport.AreGroupsUsedInOtherAssoc(memberSelection, ref AssocId, ref groupNames))
                            {
                                msg = string.Format(Belvovan.CommonCore.xcAdminResources.GrpMgr_ThereAreConflictMemberGroups, groupNames);
                                DisplayTabName = "rpvMemeberGroups";
                            }
                        }
                    }
                }
                // Stops at the first master that produced a message, so msg and DisplayTabName
                // describe one problem.
                if (msg.Trim() != "") break; 
            }

            // The view and FailedTab change only when a message and a target tab were both set.
            if (msg.Trim() != "" && DisplayTabName != "")
            {
                FailedTab = DisplayTabName == "rpvMasterGroup" ? 0 : 1;
                SetPageView(DisplayTabName);
            }
            return (msg.Trim() == "") ? true : false;

            #endregion
        }

        /// <summary>
        /// Master picker rules: at least one node; a single node must be a GROUP or a WEB; several
        /// nodes must all be GROUPs from one site collection. Example: two groups whose SITEGUIDs
        /// differ fail.
        /// </summary>
        protected bool PassedUILinkedMasterValidation(ref string msg)
        {
            # region General Logic

            List<galsaRio.Logic.PTTreeNode> masterSelection = tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult);
            if (masterSelection.Count == 0)
            {
                msg = xcAdminResources.GrpMgr_InvalidMasterSelection;
                return false;
            }
            if (masterSelection.Count == 1 && masterSelection[0].type != "GROUP" &&
                masterSelection[0].type != "WEB")
            {
                msg = xcAdminResources.GrpMgr_InvalidMasterSelection;
                return false;
            }
            if (masterSelection.Count > 1)
            {
                var invalidSelection = masterSelection.Where(node => node.type != "GROUP").ToArray();
                if (invalidSelection != null && invalidSelection.Count() > 0)
                {
                    msg = xcAdminResources.GrpMgr_InvalidMasterSelection;
                    return false;
                }
                // Distinct SITEGUID strings count the site collections spanned; more than one
                // fails.
                var differentSites = masterSelection.Select(node => node.SITEGUID.ToString()).Distinct().ToArray();
                if (differentSites != null && differentSites.Count() > 1)
                {
                    msg = xcAdminResources.GrpMgr_InvalidMasterSelection;
                    return false;
                }
            }
            return true;
            #endregion
        }

        /// <summary>
        /// Member picker rules. An empty result tree passes, so saving without members is allowed;
        /// a non-empty tree with nothing picked fails.
        /// </summary>
        protected bool PassedUIMemberValidation(ref string msg)
        {
            # region General Logic
            List<RadTreeNode> treeNode = tbMemeberGroups.trResult.GetAllNodes().ToList();
            if (treeNode.Count == 0)
            {
                return true;
            }
            List<galsaRio.Logic.PTTreeNode> memberSelection = tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult);
            if (memberSelection.Count == 0)
            {
                msg = xcAdminResources.GrpMgr_SelectSitesOrGroupsOnly;
                return false;
            }
            bool SelectedSites = false;
            // A site-level master, meaning a single WEB or any multiple selection, is treated as
            // selected by site in the create flow, matching the text SetUpMemberTab shows.
            if (Task == "CreateLinkGroup")
            {
                List<galsaRio.Logic.PTTreeNode> masterSelection = tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult);
                if (masterSelection.Count == 1
                    && masterSelection[0].type == "WEB")
                {
                    SelectedSites = true;
                }
                if (masterSelection.Count > 1)
                {
                    SelectedSites = true;
                }
            }
            // With site-level masters, every member must be a WEB node; otherwise
            // GroupMgmtSupport.IsValidSelection decides.
            if (SelectedSites)
            {
                // Must Select Web 
                var invalidSelection = memberSelection.Where(node => node.type != "WEB").ToArray();
                if (invalidSelection != null && invalidSelection.Count() > 0)
                {
                    msg = Belvovan.CommonCore.xcAdminResources.GrpMgr_InvalidMemberSelection;
                    return false;
                }
            }
            else
            {
                if (!GroupMgmtSupport.IsValidSelection(memberSelection))
                {
                    msg = Belvovan.CommonCore.xcAdminResources.GrpMgr_SelectSitesOrGroupsOnly;
                    return false;
                }
            }
            return true;
            #endregion
        }
        
        /// <summary>
        /// Joins non-empty lines with "; &lt;br/&gt; " and makes each alert-ready: newlines become
        /// &lt;br/&gt;, carriage returns are dropped and apostrophes become &amp;#39;. Example:
        /// "A", "", "B\r\nC" gives "A; &lt;br/&gt; B&lt;br/&gt;C".
        /// </summary>
        protected string ConsolidateMessages(List<string> messages)
        {
            StringBuilder retVal = new StringBuilder();
            foreach (string line in messages)
            {
                if (! string.IsNullOrEmpty(line))
                {
                    if (retVal.Length > 0)
                    {
                        retVal.Append("; <br/> ");
                    }
                    retVal.Append(line.Replace("\n", "<br/>").Replace("\r", "").Replace("'", "&#39;"));
                }
            }
            return retVal.ToString();
        }
        #endregion
        #region BackEnd Logic

        protected bool CreateLinkedGroupMaster(ref string msg)
        {
            // A failure on any master stops the loop; masters inserted before it stay inserted.
            bool rangAllRight = true;
            try
            {
                foreach (LinkedMasterMemberGroups members in MasterMemberGroups)
                {
                    GroupData gData = members.GroupDataProperties;
                    // Each master is inserted as a model group, and its management id is then read
                    // back by its farm, site, web and group ids.
                    GroupMgmtSupport.InsertModelGroup(gData);
                    string assocId = GroupMgmtSupport.GetGroupMgmtId(gData.FarmGuid, gData.SiteGuid, gData.WebGuid, gData.GroupId);
                    // "-1" means no id was found, and then the entry keeps its earlier
                    // MasterGroupId.
                    if (assocId != "-1")
                    {
                        members.MasterGroupId = assocId;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is HTML-encoded because the message is later shown as markup.
                msg = Belvovan.CommonCore.xcAdminResources.GrpMgr_FailedCreateAssoc + ": " + HttpUtility.HtmlEncode(ex.Message);
                rangAllRight = false;
            }
            return rangAllRight;
        }

        /// <summary>
        /// Synchronizes each entry's members with its master. An empty sync message becomes a
        /// summary line with the member count and association name; a non-empty one is kept as is.
        /// All lines are joined into msg. The first exception returns false with only a failure
        /// message.
        /// </summary>
        protected bool CreateLinkedMembers(ref string msg)
        {
            List<string> allMessages = new List<string>();
            foreach (LinkedMasterMemberGroups members in MasterMemberGroups)
            {
                // If CreateLinkedGroupMaster found no id, this is still the "-1" placeholder.
                string modelGroupMgmtId = members.MasterGroupId;
                try
                {
                    string emergencyBroadCastMessage = ProcessSynchronization(modelGroupMgmtId, members.ChildGroupDataProperties, true);
                    if (emergencyBroadCastMessage.Trim() == "")
                    {
                        allMessages.Add(string.Format(Belvovan.CommonCore.xcAdminResources.GrpMgr_MultipleNewLinkedmembers, members.ChildGroupDataProperties.Count.ToString(), HttpUtility.HtmlEncode(members.GroupDataProperties.AssocName)));
                    }
                    else
                    {
                        allMessages.Add(emergencyBroadCastMessage);
                    }
                }
                catch (Exception ex)
                {
                    msg = Belvovan.CommonCore.xcAdminResources.GrpMgr_FailedAdoptDependant + ": " + HttpUtility.HtmlEncode(ex.Message);
                    return false;
                }
            }
            if (allMessages.Count > 0)
            {
                msg = ConsolidateMessages(allMessages);
            }
            return true;
        }

        /// <summary>
        /// Add or removes the child group(s) from the model group.
        /// </summary>
        /// <param name="selectedModelGroupMgmtId">The model group management unique Id</param>
        /// <param name="wrkList">The selected child groups</param>
        /// <param name="isInserting">True if inserting false if removing</param>
        private string ProcessSynchronization(string selectedModelGroupMgmtId, List<PTTreeNode> wrkList, bool isInserting)
        {
            GroupData gData = new GroupData();
            string assocUrl = string.Empty;
            // Master properties are loaded into gData in place; its GroupName becomes the
            // association name used for the model lookup.
            GroupMgmtSupport.GetGroupProperties(selectedModelGroupMgmtId, gData, ref assocUrl);
            string assocName = gData.GroupName;

            // GetModelName works on gData and reports whether the model group was found; on
            // failure the error is shown in updUp before the throw.
            if (! CPCommonA.GetModelName(selectedModelGroupMgmtId, gData, assocName))
            {
                string strMsg = string.Format(Belvovan.CommonCore.xcAdminResources.GrpMgr_ModelGroupNotFound, assocName, gData.AssocName);
                xcAdmin.Logic.MenuCommon.ShowMessage(btnSelect, "", strMsg, updUp, MsgImageType.Error);
                // Thrown, not returned empty, so the caller reports a failure rather than
                // counting the members as linked.
                throw new InvalidOperationException(strMsg);
            }
            gData.isInserting = isInserting;

            // Each call gets a new broadcast id for this synchronization.
            string broadcastId = System.Guid.NewGuid().ToString();
            bool isDigestDisabled = false;
            bool restoreDigestSettings = false;
            try
            {
                // The flag is set before the call, so even if DisableWebAppDigest throws, the
                // finally block still calls RestoreWAPDigest, then with restoreDigestSettings
                // false.
                isDigestDisabled = true;
                restoreDigestSettings = SPAccessA.DisableWebAppDigest();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Changing FormDigestSettings: \n" + ex.ToString(), galsaRio.Logic.GroupMgmtSupport.SPGroupManagementSwitch);
            }

            string emergencyBroadCastMessage;
            try
            {
                // Runs with the web application's form digest disabled. The finally block restores
                // it whether or not synchronization throws.
                emergencyBroadCastMessage = GroupMgmtSupport.SynchronizeSelection(broadcastId, gData, wrkList, SessionId, isInserting, false);
            }
            finally
            {
                if (isDigestDisabled)
                {
                    SPAccessA.RestoreWAPDigest(restoreDigestSettings);
                }
            }
            // When the messages list holds entries, the sync message is appended to them and
            // everything is consolidated into one string.
            if (messages.Count > 0)
            {
                if (emergencyBroadCastMessage.Trim() != "")
                {
                    messages.Add(emergencyBroadCastMessage);
                }
                emergencyBroadCastMessage = ConsolidateMessages(messages);
            }
            return emergencyBroadCastMessage;
        }
        #endregion
        #region Preview
        protected Table loadSummaryPage()
        {
            // Builds the summary table: for each visible master or member tab, a header row with
            // the tab text followed by one row per picked node. In the add-members flow the master
            // tab is hidden, so only members appear.
            Table newTable = NewTable();

            for (int i = 0; i < LinkedGroupTabStrip.Tabs.Count; i++)
            {
                if (LinkedGroupTabStrip.Tabs[i].Visible)
                {
                    string pageViewID = LinkedGroupTabStrip.Tabs[i].PageViewID;
                    if (pageViewID == "rpvMasterGroup" || pageViewID == "rpvMemeberGroups")
                    {
                        // The tab text becomes a bold heading row spanning both columns.
                        newTable.Rows.Add(AddDividerRow(LinkedGroupTabStrip.Tabs[i].Text));  //Header

                        newTable.Rows.AddRange(GetSelectedGroups(LinkedGroupTabStrip.Tabs[i].PageViewID).ToArray());
                    }
                }
            }
            return newTable;
        }

        protected Table NewTable()
        {
            Table newTbl = new Table();
            newTbl.CssClass = "formtable";
            newTbl.CellPadding = 2;
            newTbl.CellSpacing = 2;
            newTbl.Width = Unit.Percentage(100);

            return newTbl;
        }

        protected TableRow AddDividerRow(string strText)
        {
            Label lblDivider = new Label();
            // The text goes into the label unencoded inside an h3 tag, so callers pass markup-safe
            // text.
            lblDivider.Text = "<h3><b>" + strText + "</b></h3>";
            TableRow newRowDivider = AddRow();
            newRowDivider.CssClass = "formtabledivider";
            TableCell newCellDivider = new TableCell();
            newCellDivider.Width = Unit.Percentage(100);
            newCellDivider.Controls.Add(lblDivider);
            newRowDivider.Cells.Add(newCellDivider);
            // Spans both columns of the two-cell rows from AddRow(text, value).
            newCellDivider.ColumnSpan = 2;
            return newRowDivider;
        }

        protected TableRow AddRow(string strText)
        {
            TableRow newRow = AddRow();
            TableCell newCell = new TableCell();
            newCell.Width = Unit.Percentage(30);
            // Single-cell row spanning both columns; the text is set as raw cell text.
            newCell.Text = strText;
            newCell.ColumnSpan = 2;

            newRow.Cells.Add(newCell);

            return newRow;
        }

        protected TableRow AddRow(string strText, string strValue)
        {
            TableRow newRow = AddRow();
            newRow.CssClass = "tablerow";
            TableCell newCell = new TableCell();
            newCell.CssClass = "tablecelltext";
            newCell.Width = Unit.Percentage(30);
            // Label and value go into 30% and 70% cells as raw text, so GetSelectedGroups
            // HTML-encodes the name before passing it.
            newCell.Text = strText;
            TableCell newCellValue = new TableCell();
            newCellValue.CssClass = "tablecellvalue";
            newCellValue.Width = Unit.Percentage(70);
            newCellValue.Text = strValue;

            newRow.Cells.Add(newCell);
            newRow.Cells.Add(newCellValue);

            return newRow;
        }

        protected TableRow AddRow()
        {
            // Base row with the shared row style and full width that all other row builders start
            // from.
            TableRow newRow = new TableRow();
            newRow.CssClass = "tablerow";
            newRow.Width = Unit.Percentage(100);

            return newRow;
        }

        protected List<TableRow> GetSelectedGroups(string pageview)
        {
            List<TableRow> returnGroups = new List<TableRow>();
            // Chooses the master or member picker by page-view id; any id other than the master
            // view reads the member picker.
            List<galsaRio.Logic.PTTreeNode> master = pageview == "rpvMasterGroup" ? tbMasterGroup.trvTB.GetPickerSelection(tbMasterGroup.trResult) : tbMemeberGroups.trvTB.GetPickerSelection(tbMemeberGroups.trResult);

            if (master.Count > 0)
            {
                try
                {
                    foreach (galsaRio.Logic.PTTreeNode node in master)
                    {
                        string name = "";
                        string type = "";
                        switch (node.type)
                        {
                            case "GROUP":
                                type = pageview == "rpvMasterGroup" ? "Selected Master Group" : "Selected Member Group";
                                name = node.name;
                                // Group names are cut at the first "[" and trimmed. Example:
                                // "Owners [Team]" becomes "Owners". A "[" at position 0 keeps the
                                // full name because the check needs an index above zero.
                                if (name.IndexOf("[") > 0)
                                    name = name.Substring(0, name.IndexOf("[")).Trim();
                                break;
                            case "WEB":
                                type = pageview == "rpvMasterGroup" ? "Selected Master Site" : "Selected Member Site";
                                name = node.name;
                                break;
                            // Other node types still add a row, with empty type and name.
                            default:
                                break;
                        }
                        // Any exception while reading nodes is swallowed, and only the rows built
                        // so far are returned.
                        returnGroups.Add(AddRow(type, HttpUtility.HtmlEncode(name)));
                    }
                }
                catch (Exception)
                {
                }
            }
            return returnGroups;
        }
        #endregion
    }
}
