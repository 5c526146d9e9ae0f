/*
 * Drives a SharePoint admin page that copies or moves one selected list to one or more destination
 * sites. The job can run at once, be scheduled, or be written out as an XML parameter file. A
 * browse popup is opened by script with a per-page cache id. Its destination records come back
 * through the server cache, are parsed by InitializeChildParameters into ReturnedParameters kept
 * in ViewState, and UpdateUI shows one destination's settings. Run, schedule and export all pass
 * through ValidateInputs, after which IntializeParameters turns each ReturnedParameters plus the
 * page controls into a MovingSiteParameters; RestoreUI does the reverse when a saved schedule is
 * edited.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using Belvovan.CPCommon;
using Belvovan.AdminBridge.Logic.Operations;
using Telerik.Web.UI;
using Microsoft.SharePoint;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using System.Diagnostics;
using System.IO;
using Belvovan.CommonCore;
using System.Net;
using galsaRio.Logic;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Workflow;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using xcAdmin.Logic;
using Belvovan.SPAccessAdmin;
using xcStandardLib;
using MovingSiteParameters = galsaRio.Logic.SiteActions.MovingSiteParameters;


namespace xcAdmin
{
    /// <summary>
    /// Summary description for xcMoveList.
    /// </summary>
    public partial class xcMoveList : xcPage
    {
        /// <summary>
        /// Holds the id generated on the first request only; on postbacks it stays empty, so code
        /// reads the id back from ViewState["xcMoveListCacheID"] instead.
        /// </summary>
        public string cacheID = "";
        /// <summary>
        /// Set to "yes" or "no" by xcBrowseDes_Click from whether the selected list has unique role
        /// assignments, then passed to the browse popup as SHWSEC.
        /// </summary>
        public string ShowSecurityOptions { get; set; }
        /// <summary>
        /// Toolbar buttons, the schedule control and the tree selection all live on the master
        /// page; this cast fails if the page is hosted by a master of another type.
        /// </summary>
        protected xcAdminActions myMaster { get { return (xcAdminActions)Page.Master; } }
        protected xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected xcButton btnRun { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }

        /// <summary>
        /// Property returns true if there is a MVC context based on settings
        /// </summary>
        public string useMVC
        {
            get
            {
                // Yields the lower-case text "true" or "false", ready to be placed straight into
                // client script.
                return galsaRio.Logic.CoreCommon.isMVC.ToString().ToLower();
            }
        }


        /// <summary>
        /// Guards RestoreUI so a saved schedule's parameters are pushed into the controls once; the
        /// flag defaults to false and survives postbacks in ViewState.
        /// </summary>
        public bool ControlsDeserialized
        {
            get
            {
                if (this.ViewState["ControlsDeserialized"] == null)
                {
                    this.ViewState["ControlsDeserialized"] = false;
                }
                return (bool)this.ViewState["ControlsDeserialized"];
            }
            set
            {
                this.ViewState["ControlsDeserialized"] = value;
            }
        }

        /// <summary>
        /// Holds the localized copy or move title chosen in InitialUI, so postbacks keep the same
        /// title without reading the query string again.
        /// </summary>
        protected string ActionType
        {
            get
            {
                if (ViewState["ActionType"] == null)
                {
                    ViewState["ActionType"] = "";
                }
                return ViewState["ActionType"].ToString();
            }
            set
            {
                ViewState["ActionType"] = value;
            }
        }

        /// <summary>
        /// Destination settings, one entry per chosen destination, in the same order as the
        /// lbDestinationUrls items; null until a popup result or a saved schedule fills it. Keeping
        /// it in ViewState is why ReturnedParameters is marked serializable.
        /// </summary>
        protected List<ReturnedParameters> lstReturnedParams
        {
            get
            {
                if (ViewState["lstReturnedParams"] == null)
                {
                    return null;
                }
                return (List<ReturnedParameters>)ViewState["lstReturnedParams"];
            }
            set
            {
                ViewState["lstReturnedParams"] = value;
            }
        }
        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Cancel is never offered on this page, and Run skips page validators because its
            // handler does its own checks.
            myMaster.btnCancel.Visible = false;
            btnRun.CausesValidation = false;
            // Event subscriptions are not kept between requests, so this handler and the three
            // master-control handlers below are attached on every load, postbacks included.
            btnRun.Click += new EventHandler(btnRun_Click);
            if (!string.IsNullOrEmpty(ActionType))
            {
                myMaster.SetTitle(ActionType);
                this.Page.Title = ActionType;
            }
            // On the first request only, the UI is built and the cache id linking this page
            // instance to the browse popup is created.
            if (!IsPostBack)
            {
                MenuCommon.PageLoad(this, false);
                InitialUI();
                // A GUID with its hyphens removed, 32 hex characters. It is stored in ViewState
                // for instance methods and in an HttpOnly cookie for the static
                // ChildPageParameters method, which cannot read page ViewState.
                cacheID = Guid.NewGuid().ToString().Replace("-", "");
                ViewState["xcMoveListCacheID"] = cacheID;
                Response.Cookies.Add(new HttpCookie("xcMoveListCacheID", cacheID) { HttpOnly = true });
            }
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.scheduleControl.getParmsXML += new ScheduleMaint.getParmsDelegate(scheduleControl_ValidateParameters);
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // With SiteUI=true on the first request, the tree is limited to lists, mixed types are
            // disallowed, the expand option is hidden and the picker opens straight away.
            if (!IsPostBack && Request.QueryString["SiteUI"] == "true")
            {
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
                myMaster.Selection.TreeBuilder.QuickSearch.trv.Mode = "LIST";
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
                myMaster.Selection.Mode = "LIST";
                myMaster.Selection.TreeBuilder.QuickSearch.chkExpand.Visible = false;
                myMaster.Selection.TreeBuilder.SetMode("LIST");
                myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = false;
                myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
                myMaster.Selection.btnPicker_Click(this, null);
                myMaster.Selection.TreeBuilder.ClearTargetMenu();
            }
        }

        /// <summary>
        /// InitialUI
        /// </summary>
        private void InitialUI()
        {
            string strHelpLink = string.Empty;
            btnReset.Visible = false;
            myMaster.isSchedulingAvailable = true;
            // Query string Action "0" sets up a copy; any other value sets up a move, which also
            // shows the backup options of the delayed delete control.
            if (Request.QueryString["Action"] != null)
            {
                switch (Request.QueryString["Action"].ToString().ToLower())
                {
                    case "0":
                        phBackup.Visible = false;
                        myMaster.SetTitle(xcAdminResources.CopyList);
                        this.Page.Title = xcAdminResources.CopyList;
                        strHelpLink = Resources.Help.CopyList;
                        this.ActionType = xcAdminResources.CopyList;
                        break;
                    default:
                        phBackup.Visible = true;
                        myMaster.SetTitle(xcAdminResources.MoveList);
                        this.Page.Title = xcAdminResources.MoveList;
                        strHelpLink = Resources.Help.MoveList;
                        this.ActionType = xcAdminResources.MoveList;
                        ((CheckBox)DelayedDeleteUC.FindControl("chkBackup")).Text = GetLocalResourceObject("codeBehindBackup").ToString();
                        break;
                }
                myMaster.HelpLink = strHelpLink;
            }
            var farms = MenuCommon.GetFarms4DD(false);
            CPCopyMove.SelectionInitialUI(ddFarmsDes, txtDESTURL, farms);

            // Prefills the temporary folder with the path last saved under TEMPORARYLOCATION by
            // InsertPersonalInfo; the TEMPLOCATION app setting is the fallback when nothing is
            // stored or the stored path is blank.
            XmlDocument doc = quaveRex.Logic.CommonProcessing.CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "TEMPORARYLOCATION");

            if (doc != null)
            {
                txtPath.Text = doc.DocumentElement.Attributes["Path"].Value;
            }
            if (txtPath.Text.Trim() == "")
            {
                txtPath.Text = LibCommon.getAppSettings("TEMPLOCATION");
            }


            // Action "3" and "4" set the schedule job code here; Selection_AfterLoad sets it again
            // under a different rule, "0" for copy and anything else for move.
            if (Request.QueryString["Action"] != null)
            {
                if (Request.QueryString["Action"].ToString().ToLower().Equals("3"))
                {
                    myMaster.scheduleControl.sJobCode = "CopyList";
                }
                else if (Request.QueryString["Action"].ToString().ToLower().Equals("4"))
                {
                    myMaster.scheduleControl.sJobCode = "MoveList";
                }
            }
            // Copy/move versions
            switch (LibCommon.getAppSettings("COPYMOVEVERSION"))
            {
                case "1":
                    ddlVersions.SelectedIndex = 2;
                    break;
                case "2":
                    ddlVersions.SelectedIndex = 1;
                    break;
                case "3":
                    ddlVersions.SelectedIndex = 3;
                    break;
                case "4":
                    ddlVersions.SelectedIndex = 0;
                    break;
                default:
                    ddlVersions.SelectedIndex = 0;
                    break;
            }
            // Compress or Exclude Objects
            chkCompress.Checked = SNames.IsTrueOrDefault("COMPRESS");
            chkExcludeDepend.Checked = SNames.IsTrue("COPYMOVEDEPC");

            // When workflows cannot be offered for this session, the checkbox is cleared as well
            // as hidden, so IntializeParameters skips workflow collection.
            if (!CPCopyMove.showWorkflowOption(SessionId))//Check for WCM and RMS sites
            {
                IncludeWorkflowsCheckBox.Checked = false;
                IncludeWorkflowsCheckBox.Visible = false;
            }
        }

        /// <summary>
        /// Called by the schedule control to build its parameter XML. Failed input checks set
        /// e.isGood to false, while a missing destination throws instead.
        /// </summary>
        private void scheduleControl_ValidateParameters(object sender, scheduleEventArgs e)
        {
            // The list box shows when several destinations were chosen and the label when one was;
            // if the list box is hidden and the label is empty, no destination exists yet.
            if (!lbDestinationUrls.Visible && string.IsNullOrEmpty(lblURLDes.Text))
            {
                throw new Exception(xcAdminResources.YouMustSelectADestination);
            }

            if (!ValidateInputs())
            {
                e.isGood = false;
                return;
            }
            // ValidateAndInitializeParameters repeats the destination check, ValidateInputs and
            // InsertPersonalInfo, so on this path each runs twice.
            InsertPersonalInfo();

            // A schedule for the delayed source deletion keeps its stored parameters and only
            // refreshes the action and backup settings of the first entry; any other job rebuilds
            // the whole list from the page.
            if (myMaster.jobSchedule.scheduleData.sJobCode != "DeleteSourceList")
            {
                List<MovingSiteParameters> moveParams;

                moveParams = ValidateAndInitializeParameters();
                string sParm = CoreCommon.SerializeObjectToXML(moveParams, moveParams.GetType());

                // Drops one leading character when the serialized text does not begin with '<', so
                // parmXML starts with the XML itself.
                if (sParm[0] != '<')
                {
                    sParm = sParm.Remove(0, 1);
                }
                myMaster.scheduleControl.parmXML = sParm;
                // Recurring runs stay allowed only when every destination overwrites; the first
                // destination without overwrite turns them off and ends the loop.
                foreach (MovingSiteParameters param in moveParams)
                {
                    if (!param.DestinationOverwrite)
                    {
                        myMaster.scheduleControl.bAllowRecurring = false;
                        break;
                    }
                }
            }
            else
            {
                // Assumes the stored XML holds at least one entry, because lstParams[0] is read
                // directly.
                List<MovingSiteParameters> lstParams = CoreCommon.DeserializeXMLToObject<List<MovingSiteParameters>>(myMaster.jobSchedule.parmXML);
                lstParams[0].Action = MovingSiteParameters.ActionTypes.MoveList;
                lstParams[0].BackupBeforeDelete = DelayedDeleteUC.Backup;
                lstParams[0].BackupFileLocation = DelayedDeleteUC.BackupLocation;
                var sParm = CoreCommon.SerializeObjectToXML(lstParams, lstParams.GetType());
                if (sParm[0] != '<')
                {
                    sParm = sParm.Remove(0, 1);
                }
                myMaster.scheduleControl.parmXML = sParm;
            }
            // Stores the current tree selection alongside the parameters, then reports success to
            // the schedule control.
            myMaster.scheduleControl.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;
        }

        /// <summary>
        /// Runs after the master's selection loads and puts the schedule form into insert mode for
        /// a new action.
        /// </summary>
        private void Selection_AfterLoad(object sender, System.EventArgs e)
        {
            myMaster.isSchedulingAvailable = true;
            myMaster.jobSchedule.ParentActionMode = "Action";
            myMaster.jobSchedule.FormMaintMode = "Insert";

            // A present Action of "0" means CopyList and any other value means MoveList; with no
            // Action, sJobCode keeps whatever it held before.
            if (Request.QueryString["Action"] != null)
            {
                if (Request.QueryString["Action"].ToString().ToLower().Equals("0"))
                {
                    myMaster.scheduleControl.sJobCode = "CopyList";
                }
                else
                {
                    myMaster.scheduleControl.sJobCode = "MoveList";
                }
            }
        }
        /// <summary>
        /// Page method called from client script. It finds the cache id through the cookie set on
        /// the first load, because a static method has no page ViewState, and returns the cached
        /// text or an empty string.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string ChildPageParameters()
        {
            string userCacheID = MenuCommon.RequestCookieValue("xcMoveListCacheID");
            if (HttpContext.Current.Cache[userCacheID] != null)
            {
                return HttpContext.Current.Cache[userCacheID].ToString();
            }
            return "";
        }
        /// <summary>
        /// Reads what the browse popup left in the server cache under this page's id. A
        /// List&lt;string&gt; entry holds one "@@,@@"-joined record per destination. The entry is
        /// removed once read, so a repeated postback finds nothing and only toggles the toolbar.
        /// </summary>
        protected void InitializeChildParameters(object sender, System.EventArgs e)
        {
            string pageCacheID = Convert.ToString(ViewState["xcMoveListCacheID"]);
            if (this.Cache[pageCacheID] != null)
            {
                if (this.Cache[pageCacheID] is string)
                {
                    // A plain string entry carries no destinations; it is removed and the method
                    // returns, leaving the current destinations and the toolbar unchanged.
                    this.Cache.Remove(pageCacheID);
                    return;
                }

                List<string> sReturnedParams = (List<string>)this.Cache[pageCacheID];
                lstReturnedParams = new List<ReturnedParameters>();

                // More than one record shows the list box; exactly one record uses the single
                // label.
                if (sReturnedParams.Count > 1)
                {
                    phDestinationUrls.Visible = true;
                    lblURLDes.Visible = false;
                }
                else
                {
                    phDestinationUrls.Visible = false;
                    lblURLDes.Visible = true;
                }
                this.Cache.Remove(pageCacheID);

                lbDestinationUrls.Items.Clear();
                int i = 0;

                // Field 2 of each record is the destination site URL and becomes the list item
                // text. The whole record is HTML-encoded before ReturnedParameters splits it, so
                // every parsed field holds encoded text.
                foreach (string urlSplit in sReturnedParams)
                {
                    RadListBoxItem item = new RadListBoxItem(Microsoft.Security.Application.Encoder.HtmlEncode(urlSplit.Split(new string[] { "@@,@@" }, StringSplitOptions.None)[2]));
                    lbDestinationUrls.Items.Add(item);
                    ReturnedParameters rParam = new ReturnedParameters(Microsoft.Security.Application.Encoder.HtmlEncode(urlSplit));

                    // Rejects a destination whose version number differs from this farm's. The
                    // early return skips ToggleToolbar and leaves lstReturnedParams holding only
                    // the records accepted before this one.
                    if (rParam.DestinationVersionNumber != SPACompatible.VersionNumber().ToString())
                    {
                        AlertMsgs.Add(xcAdminResources.You_Cannot_Copy_Dif_Vrs);
                        return;
                    }

                    // The experience version of the selected source site must equal the
                    // destination's, compared as text; on a mismatch the label is blanked as well.
                    if (SPACompatible.GetExperienceVersion(myMaster.getSelection()[0].SITEGUID).ToString() != rParam.DestinationExperienceVersion)
                    {
                        lblURLDes.Text = string.Empty;
                        AlertMsgs.Add(xcAdminResources.You_Cannot_Copy_Dif_Exp_Vrs);
                        return;
                    }

                    // Only the first accepted destination fills the label and the settings panel;
                    // the rest are reached through the list box.
                    if (i == 0)
                    {
                        lblURLDes.Text = Microsoft.Security.Application.Encoder.HtmlEncode(rParam.hdDestSiteURL);
                        UpdateUI(rParam);
                    }
                    i++;
                    lstReturnedParams.Add(rParam);
                }
            }
            myMaster.ToggleToolbar("itemParameters");
        }

        /// <summary>
        /// Changes the behavious of the UI according to the Destination Site Object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbDestinationUrls_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Works because lbDestinationUrls items and lstReturnedParams are filled in the same
            // order. With nothing selected SelectedIndex is -1 and the indexer throws.
            UpdateUI(lstReturnedParams[lbDestinationUrls.SelectedIndex]);
        }

        /// <summary>
        /// Triggers the UI update based upon the site object UI Parameters
        /// </summary>
        /// <param name="rtnPrm"></param>
        private void UpdateUI(ReturnedParameters rtnPrm)
        {
            // Flags are compared case-insensitively with "true", and any other text counts as off.
            // Overwrite details appear only when overwrite is on, and phOverwrite.Visible set here
            // is read later by IntializeParameters.
            phBrowseSettings.Visible = true;
            lblDestinationUser.Text = Microsoft.Security.Application.Encoder.HtmlEncode(rtnPrm.hdDestinationUser);

            if (rtnPrm.hdOvrwrtDest.ToLower() == "true")
            {
                phOverwrite.Visible = true;
                if (rtnPrm.hdDestBackup.ToLower() == "true")
                    lblDestinationBackup.Text = xcAdminResources.yes;
                else
                    lblDestinationBackup.Text = xcAdminResources.no;

                lblDestinationBackupLoc.Text = Microsoft.Security.Application.Encoder.HtmlEncode(rtnPrm.hdDestLoc);
            }
            else
            {
                phOverwrite.Visible = false;
            }

            if (rtnPrm.hdSecurity.ToLower() == "true")
                lblSecuritySett.Text = xcAdminResources.yes;
            else
                lblSecuritySett.Text = xcAdminResources.no;
        }

        /// <summary>
        /// Browse Click Method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void xcBrowseDes_Click(object sender, EventArgs e)
        {
            // Builds the popup URL from the typed destination and opens it through client script,
            // passing details of the selected list.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                string url = "";
                string nodeUrl = "";
                bool isNotValid = false;
                url = txtDESTURL.Text.ToLower().Trim().TrimEnd('/');
                if (!url.StartsWith("http"))
                {
                    isNotValid = true;
                }
                url += CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
                if (isNotValid)
                {
                    ShowMessageToUser(xcAdminResources.URLisnotvalid, xcBrowseDes, null, xcBrowseDes);
                }
                if (isNotValid)
                {
                    ShowMessageToUser(xcAdminResources.URLisnotvalid, xcBrowseDes, null, xcBrowseDes);
                }
                // Keeps the destination's layouts folder URL. Because url was lower-cased above,
                // the lower-case "xcbrowse.aspx" match removes the page name; IntializeParameters
                // later appends "xcActionSvc.asmx" to this value.
                hdDestinationBelvovanURL.Value = url.ToLower().Replace("xcbrowse.aspx", "");

                var lstNodes = myMaster.getSelection();
                hdCacheID.Value = Guid.NewGuid().ToString().Replace("-", "");
                string listName = "";
                string listTitle = "";
                int listBaseTemp = -1;

                // Reads the selected list's title, root folder name, template and permission
                // inheritance, taking site, web and list ids from the first selected node.
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (SPSite site = new SPSite(lstNodes[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        nodeUrl = site.Url;
                        using (SPWeb web = site.OpenWeb(lstNodes[0].WEBGUID))
                        {
                            SPList list = web.Lists[lstNodes[0].guid];
                            // Path-encoded because the title is placed in the popup query string
                            // below.
                            listTitle = Microsoft.SharePoint.Utilities.SPHttpUtility.UrlPathEncode(list.Title, false);
                            listName = list.RootFolder.Name;
                            listBaseTemp = (int)list.BaseTemplate;
                            if (list.HasUniqueRoleAssignments)
                            {
                                ShowSecurityOptions = "yes";
                            }
                            else
                            {
                                ShowSecurityOptions = "no";
                            }
                        }
                    }
                }, false);

                // The claims mode of the source site is passed to the popup as IsClaim.
                bool claimClient = VersionCompatible.IsClaimsEnabled(nodeUrl);
                if (!isNotValid)
                {
                    // Expects Action in the query string: "1" sends MVL and anything else sends
                    // CPYL.
                    string type = Request.QueryString["Action"].ToString() == "1" ? "MVL" : "CPYL";

                    string SourceSiteUrl = SPContext.Current.Web.Url;

                    // When INBOUNDCONTROLPOINTURL is set, the home farm URL replaces the current
                    // web URL as the source passed to the popup.
                    if (!string.IsNullOrEmpty(LibCommon.getAppSettings("INBOUNDCONTROLPOINTURL")))
                    {
                        SourceSiteUrl = SourceSiteUrl = CoreCommon.GetHomeFarmUrl();
                    }

                    // CID carries this page's cache id, the key InitializeChildParameters later
                    // reads from the server cache through ViewState.
                    string clientScript = "Confirm('{0}?ListName={1}&Action={2}&SSURL={3}&CID={4}&SHWSEC={5}&FarmID={6}&ListGuid={7}&IsClaim={8}&ListTemp={9}&ListTitle={10}');";
                    ScriptManager.RegisterStartupScript(xcBrowseDes, typeof(string), "alertScript1", string.Format(clientScript,
                        url, listName, type, SourceSiteUrl, Convert.ToString(ViewState["xcMoveListCacheID"]), ShowSecurityOptions, SPContext.Current.Site.WebApplication.Farm.Id.ToString(), lstNodes[0].guid, claimClient, listBaseTemp, listTitle), true);
                }
            });
        }

        /// <summary>
        /// When a saved schedule is opened for update, the page is filled from its stored
        /// parameters, on the first request only.
        /// </summary>
        private void jobSchedule_AfterLoad(object sender, System.EventArgs e)
        {
            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update" && !ControlsDeserialized)
            {
                // parmXML holds the serialized list that scheduleControl_ValidateParameters wrote
                // when the schedule was saved.
                List<MovingSiteParameters> prms = CoreCommon.DeserializeXMLToObject<List<MovingSiteParameters>>(myMaster.jobSchedule.parmXML);
                RestoreUI(prms);
                ControlsDeserialized = true;

                // For the delayed source deletion job, Run is hidden and the path, destination and
                // delete-days controls are locked, so the stored move stays as it is.
                if (myMaster.jobSchedule.scheduleData.sJobCode == "DeleteSourceList")
                {
                    myMaster.btnRun.Visible = false;
                    txtPath.Enabled = false;
                    ddFarmsDes.Enabled = false;
                    xcBrowseDes.Enabled = false;
                    ((xcTextBox)DelayedDeleteUC.FindControl("txtDeleteDays")).Enabled = false;
                }
            }
        }


        /// <summary>
        /// Restores the UI from a parameters 
        /// </summary>
        /// <param name="prms"></param>
        private void RestoreUI(List<MovingSiteParameters> prms)
        {
            // Rebuilds lstReturnedParams and the destination controls from saved parameters.
            // Page-wide controls such as txtPath, compress and versions are overwritten for each
            // entry, so the last entry wins. prms must hold at least one entry, because prms[0] is
            // read first.
            lbDestinationUrls.Items.Clear();
            lstReturnedParams = new List<ReturnedParameters>();
            ReturnedParameters distinct = null;

            //Restoring both destination's farm URL and farm ID.
            CPCopyMove.ScheduleRestoreUIDestinationFarmDropDown(ddFarmsDes, prms[0], txtDESTURL);

            foreach (MovingSiteParameters param in prms)
            {

                ReturnedParameters rtnP = new ReturnedParameters();
                // This is the inverse of the mapping in IntializeParameters. For a root web,
                // DestinationSiteGuidListItems is the site id; otherwise it is the web id and
                // DestinationSiteColId is the site collection id.
                rtnP.hdDestIsRootWeb = param.IsDestinationRootWeb.ToString();
                rtnP.hdDestSiteGuid = param.DestinationSiteGuidListItems.ToString();
                if (rtnP.hdDestIsRootWeb.ToLower() != "true")
                {
                    rtnP.hdDestWebGuid = param.DestinationSiteGuidListItems.ToString();
                    rtnP.hdDestSiteGuid = param.DestinationSiteColId.ToString();
                }
                // Only the same-farm flag is stored, not the farm id. A fresh random GUID cannot
                // equal the current farm id, so ValidateInputs and IntializeParameters treat the
                // destination as cross-farm.
                if (param.IsDestinationFarmSame)
                {
                    rtnP.hdDestFarmID = SPContext.Current.Site.WebApplication.Farm.Id.ToString();
                }
                else
                {
                    rtnP.hdDestFarmID = Guid.NewGuid().ToString();
                }
                txtPath.Text = param.FileLocation;
                rtnP.hdDestinationUser = param.ADDestinationUserName;
                chkCompress.Checked = param.Compress;
                chkExcludeDepend.Checked = param.ExcludeDependencies;
                // The index order must match the values that IntializeParameters reads back from
                // ddlVersions.
                switch (param.ExportVersion)
                {
                    case (SPIncludeVersions.All):
                        ddlVersions.SelectedIndex = 0;
                        break;
                    case (SPIncludeVersions.CurrentVersion):
                        ddlVersions.SelectedIndex = 1;
                        break;
                    case (SPIncludeVersions.LastMajor):
                        ddlVersions.SelectedIndex = 2;
                        break;
                    case (SPIncludeVersions.LastMajorAndMinor):
                        ddlVersions.SelectedIndex = 3;
                        break;
                    default:
                        ddlVersions.SelectedIndex = 0;
                        break;
                }
                // Only SPIncludeSecurity.All restores as "true"; any other level restores as no
                // security.
                if (param.IncludeSecurity == SPIncludeSecurity.All)
                    rtnP.hdSecurity = "true";
                else
                    rtnP.hdSecurity = "false";
                rtnP.hdDesGuid = param.DestionationObjectGuid.ToString();
                rtnP.hdRelativeDest = param.DestinationRelativeURL;
                rtnP.hdDestSiteURL = param.DestionationSiteFullURL;
                hdDestinationBelvovanURL.Value = param.DestionationFarmBelvovanURL;

                // Overrides the full URL set three lines above, so hdDestSiteURL ends up holding
                // DestionationSiteURL.
                rtnP.hdDestSiteURL = param.DestionationSiteURL;
                if (param.DestinationOverwrite)
                {
                    rtnP.hdOvrwrtDest = "true";
                    phOverwrite.Visible = true;
                }
                else
                {
                    rtnP.hdOvrwrtDest = "false";
                    phOverwrite.Visible = false;
                }
                if (param.DestinationBackup)
                    rtnP.hdDestBackup = "true";
                else
                    rtnP.hdDestBackup = "false";
                rtnP.hdDestLoc = param.DestinationBackupFileLocation;
                // Each entry's action sets the title and the backup panel, so with mixed entries
                // the last one decides.
                if (param.Action == MovingSiteParameters.ActionTypes.CopyList)
                {
                    myMaster.SetTitle(xcAdminResources.CopyList);
                    phBackup.Visible = false;
                }
                else
                {
                    myMaster.SetTitle(xcAdminResources.MoveList);
                    phBackup.Visible = true;
                    DelayedDeleteUC.Days = param.BackupDays;
                    DelayedDeleteUC.BackupLocation = param.BackupFileLocation;
                    DelayedDeleteUC.Backup = param.BackupBeforeDelete;
                }

                // The list box is filled only when there are several entries; a single entry goes
                // to the label.
                if (prms.Count > 1)
                {
                    lblURLDes.Visible = false;
                    phDestinationUrls.Visible = true;
                    RadListBoxItem item = new RadListBoxItem(param.DestionationSiteFullURL);
                    lbDestinationUrls.Items.Add(item);
                }
                else
                {
                    lblURLDes.Text = Microsoft.Security.Application.Encoder.HtmlEncode(param.DestionationSiteFullURL);
                }
                // The first entry is the one UpdateUI shows.
                if (distinct == null)
                {
                    distinct = rtnP;
                }
                lstReturnedParams.Add(rtnP);
            }
            // Showing the first entry also sets phOverwrite, which IntializeParameters reads for
            // every destination.
            UpdateUI(distinct);
        }
        /// <summary>
        /// From a ReturnedParameters object returns a MovingSiteParameters
        /// </summary>
        /// <param name="rtnP"></param>
        /// <returns></returns>
        protected MovingSiteParameters IntializeParameters(ReturnedParameters rtnP)
        {
            // Combines one destination's ReturnedParameters with the page controls and the first
            // selected node into a MovingSiteParameters. Destination, action and backup fields are
            // set inside the elevated block and again after it, so the later assignments are the
            // values the caller receives.
            var lstNodes = myMaster.getSelection();
            MovingSiteParameters param = new MovingSiteParameters();
            param.SiteOwnerLogin = SPAccessC.GetUserName();
            string listName = "";
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Imports are set to overwrite existing versions at the destination.
                param.ImportVersion = SPUpdateVersions.Overwrite;
                //Determine whether the two sites (source and destination) are on the same farm
                {
                    // The source farm is the one hosting the current site; string equality with
                    // the destination's farm id decides whether the move is same-farm.
                    if (SPContext.Current.Site.WebApplication.Farm.Id.ToString() == rtnP.hdDestFarmID)
                    {
                        param.IsDestinationFarmSame = true;
                    }
                    else
                    {
                        param.IsDestinationFarmSame = false;
                    }
                }
                param.Compress = chkCompress.Checked;
                param.ExcludeDependencies = chkExcludeDepend.Checked;

                // SelectedValue "0" to "3" maps to All, CurrentVersion, LastMajor and
                // LastMajorAndMinor; anything else falls back to All.
                string item = ddlVersions.SelectedValue;
                switch (item)
                {
                    case "0":
                        param.ExportVersion = SPIncludeVersions.All;
                        break;
                    case "1":
                        param.ExportVersion = SPIncludeVersions.CurrentVersion;
                        break;
                    case "2":
                        param.ExportVersion = SPIncludeVersions.LastMajor;
                        break;
                    case "3":
                        param.ExportVersion = SPIncludeVersions.LastMajorAndMinor;
                        break;
                    default:
                        param.ExportVersion = SPIncludeVersions.All;
                        break;
                }
                // For a root web, "true" in any case means only the site id is read. Otherwise
                // both the web id and the site collection id must parse as GUIDs, and new Guid
                // throws for null or bad text.
                if (rtnP.hdDestIsRootWeb.ToLower() == "true")
                {
                    param.IsDestinationRootWeb = true;
                    param.DestinationSiteGuidListItems = new Guid(rtnP.hdDestSiteGuid);
                }
                else
                {
                    param.IsDestinationRootWeb = false;
                    param.DestinationSiteGuidListItems = new Guid(rtnP.hdDestWebGuid);
                    param.DestinationSiteColId = new Guid(rtnP.hdDestSiteGuid);
                }
                // The source is the whole list with all its descendants.
                param.SourceObjectType = SPDeploymentObjectType.List;
                param.SourceObjectGuid = lstNodes[0].guid;
                param.IncludeDescendants = SPIncludeDescendants.All;
                param.FileLocation = txtPath.Text;
                param.ADDestinationUserName = rtnP.hdDestinationUser;
                param.SPUserName = SPContext.Current.Web.CurrentUser.LoginName;
                if (rtnP.hdSecurity.ToLower() == "true")
                {
                    param.IncludeSecurity = SPIncludeSecurity.All;
                }
                else
                    param.IncludeSecurity = SPIncludeSecurity.None;

                // A node with an empty web id records only the site URL; listName then stays
                // empty, so SourceTitle and DestinationSiteTitle become empty.
                using (SPSite site = new SPSite(lstNodes[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                {
                    if (lstNodes[0].WEBGUID != Guid.Empty)
                    {
                        using (SPWeb web = site.OpenWeb(lstNodes[0].WEBGUID))
                        {
                            var list = web.Lists[lstNodes[0].guid];
                            listName = list.Title;
                            param.ListTemplateId = (int)list.BaseTemplate;

                            param.ListName = listName;

                            // Workflow data is gathered only when the checkbox is ticked.
                            if (IncludeWorkflowsCheckBox.Checked)
                            {
                                bool sourceClaimsEnabled = false;
                                bool destinationClaimsEnabled = false;
                                // Claims are compared only below SPV15. From SPV15 both flags stay
                                // false, so the conflict branch is never taken and workflows are
                                // collected.
                                if (VersionCompatible.VersionNumber < SPVersion.SPV15) //if version is less than SP2013
                                {
                                    sourceClaimsEnabled = VersionCompatible.IsClaimsEnabled(site.Url);

                                    if (param.IsDestinationFarmSame)
                                    {
                                        destinationClaimsEnabled = VersionCompatible.IsClaimsEnabled(rtnP.hdDestSiteURL);
                                    }
                                    else
                                    {
                                        // A destination on another farm is queried through its
                                        // SOAP service at the layouts URL saved by
                                        // xcBrowseDes_Click. It uses the entered credentials when
                                        // they validate and the default credentials otherwise;
                                        // 360000 ms is six minutes.
                                        xcAdmin.xcAdminService.xcActionSvc service = new xcAdmin.xcAdminService.xcActionSvc();
                                        xcAdmin.xcAdminService.xcSoapHeader soapUserName = new xcAdmin.xcAdminService.xcSoapHeader();
                                        soapUserName.xcHdrKy = xcActionStd.rAction();
                                        service.xcSoapHeaderValue = soapUserName;
                                        service.Url = hdDestinationBelvovanURL.Value + "xcActionSvc.asmx";

                                        if (userCredUC.Validate())
                                        {
                                            service.Credentials = new System.Net.NetworkCredential(userCredUC.UserLogin, userCredUC.UserPassword, userCredUC.Doamin);
                                        }
                                        else
                                        {
                                            service.Credentials = System.Net.CredentialCache.DefaultCredentials;
                                        }
                                        service.Timeout = 360000;
                                        destinationClaimsEnabled = service.IsClaimsEnabled(rtnP.hdDestSiteURL);
                                    }
                                }

                                // A claims-enabled source going to a destination without claims
                                // records the conflict message and copies no workflow data; every
                                // other combination collects it.
                                if (sourceClaimsEnabled && !destinationClaimsEnabled)
                                {
                                    param.ClaimsConflict = xcAdminResources.WorkflowsClaimsConflictMessage;
                                }
                                else
                                {
                                    param.OOTB_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
                                    param.Designer_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
                                    param.ReusableWorkflowNames = new List<string>();
                                    List<WorkflowAssociationMigrationData> lstOOTBWorkflows = new List<WorkflowAssociationMigrationData>();
                                    List<WorkflowAssociationMigrationData> lstDesignerWorkflows = new List<WorkflowAssociationMigrationData>();
                                    List<string> lstReusableWorkflowNames = new List<string>();

                                    param.IncludeListWorkflowAssociations = true;
                                    // Collects list-level associations first, then those on each
                                    // of the list's content types, appending everything into the
                                    // same three lists.
                                    if (list.WorkflowAssociations != null && list.WorkflowAssociations.Count > 0)
                                    {
                                        WorkflowAssociationBeforeMigration.GetWorkflowAssociationDetails(web, list.WorkflowAssociations, null, out lstOOTBWorkflows, out lstDesignerWorkflows, out lstReusableWorkflowNames, list.ID.ToString());
                                        param.OOTB_WorkflowAssociationData.AddRange(lstOOTBWorkflows);
                                        param.Designer_WorkflowAssociationData.AddRange(lstDesignerWorkflows);
                                        param.ReusableWorkflowNames.AddRange(lstReusableWorkflowNames);
                                    }
                                    if (list.ContentTypes != null && list.ContentTypes.Count > 0)
                                    {
                                        foreach (SPContentType contentType in list.ContentTypes)
                                        {
                                            if (contentType.WorkflowAssociations != null && contentType.WorkflowAssociations.Count > 0)
                                            {
                                                WorkflowAssociationBeforeMigration.GetWorkflowAssociationDetails(web, contentType.WorkflowAssociations, contentType.Name, out lstOOTBWorkflows, out lstDesignerWorkflows, out lstReusableWorkflowNames, list.ID.ToString());
                                                param.OOTB_WorkflowAssociationData.AddRange(lstOOTBWorkflows);
                                                param.Designer_WorkflowAssociationData.AddRange(lstDesignerWorkflows);
                                                param.ReusableWorkflowNames.AddRange(lstReusableWorkflowNames);
                                            }
                                        }
                                    }
                                    // A reusable workflow named by several associations is kept
                                    // once; for example ["A","B","A"] becomes ["A","B"].
                                    if (param.ReusableWorkflowNames != null && param.ReusableWorkflowNames.Count > 0)
                                    {
                                        param.ReusableWorkflowNames = param.ReusableWorkflowNames.Distinct().ToList();
                                    }
                                }
                            }
                            // For a root web the source is identified by the site collection id
                            // and otherwise by the web id, matching how destinations are
                            // identified.
                            if (web.IsRootWeb)
                            {
                                param.SourceSiteGuidListItems = site.ID;
                            }
                            else
                            {
                                param.SourceSiteGuidListItems = web.ID;
                            }
                            param.IsSourceRootWeb = web.IsRootWeb;
                            param.SourceSiteURL = web.Url;
                            param.SourceWebURL = SiteActions.GetDestRelativeUrl(web.Url, site.ServerRelativeUrl);
                        }
                    }
                    else
                    {
                        param.SourceSiteURL = site.Url;
                    }
                }
                param.DestionationObjectGuid = new Guid(rtnP.hdDesGuid);
                param.DestinationRelativeURL = rtnP.hdRelativeDest;
                param.DestionationSiteFullURL = rtnP.hdDestSiteURL;
                // The title is HTML-encoded, and the destination title copies the source list
                // title.
                param.SourceTitle = HttpUtility.HtmlEncode(listName);
                param.DestinationSiteTitle = param.SourceTitle;
                param.SourceSiteURL = HttpUtility.HtmlEncode(param.SourceSiteURL);
                param.SourceServerRelativeUrl = HttpUtility.HtmlEncode(param.SourceServerRelativeUrl);
                param.TaskID = new Guid(myMaster.TaskID);
                param.SourceFarmBelvovanURL = SPContext.Current.Web.Url + CoreCommon.FSLayoutsBelvovan();
                param.DestionationFarmBelvovanURL = hdDestinationBelvovanURL.Value;

                param.DestionationSiteURL = rtnP.hdDestSiteURL;
                if (rtnP.hdOvrwrtDest.ToLower().Equals("true") && phOverwrite.Visible)
                    param.DestinationOverwrite = true;
                else
                    param.DestinationOverwrite = false;
                if (rtnP.hdDestBackup.ToLower().Equals("true") && phOverwrite.Visible)
                {
                    param.DestinationBackup = true;
                    param.DestinationBackupFileLocation = rtnP.hdDestLoc;
                }
                else
                {
                    param.DestinationBackup = false;
                    param.DestinationBackupFileLocation = rtnP.hdDestLoc;
                }
                if (!phBackup.Visible)
                {
                    param.Action = MovingSiteParameters.ActionTypes.CopyList;
                }
                else
                {
                    param.Action = MovingSiteParameters.ActionTypes.MoveList;
                    param.BackupDays = DelayedDeleteUC.Days;
                    param.BackupFileLocation = DelayedDeleteUC.BackupLocation;
                    param.BackupBeforeDelete = DelayedDeleteUC.Backup;
                }
            });
            // Runs after the elevated block and sets these fields again. Where values differ,
            // these win; for example, SourceFarmBelvovanURL is built from the home farm URL rather
            // than the current web URL.
            param.DestionationObjectGuid = new Guid(rtnP.hdDesGuid);
            param.DestinationRelativeURL = rtnP.hdRelativeDest;
            param.DestionationSiteFullURL = rtnP.hdDestSiteURL;
            param.SourceTitle = HttpUtility.HtmlEncode(listName);
            param.DestinationSiteTitle = param.SourceTitle;
            param.SourceSiteURL = HttpUtility.HtmlEncode(param.SourceSiteURL);
            param.SourceServerRelativeUrl = HttpUtility.HtmlEncode(param.SourceServerRelativeUrl);
            param.TaskID = new Guid(myMaster.TaskID);
            param.SiteOwnerLogin = SPAccessC.GetUserName();
            param.SourceFarmBelvovanURL = CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan();
            param.DestionationFarmBelvovanURL = hdDestinationBelvovanURL.Value;
            param.DestionationSiteURL = rtnP.hdDestSiteURL;
            // Overwrite and destination backup need both the destination's own "true" and a
            // visible phOverwrite. That panel reflects the destination last shown by UpdateUI, so
            // with several destinations the result also depends on which one was displayed.
            if (rtnP.hdOvrwrtDest.ToLower().Equals("true") && phOverwrite.Visible)
                param.DestinationOverwrite = true;
            else
                param.DestinationOverwrite = false;
            if (rtnP.hdDestBackup.ToLower().Equals("true") && phOverwrite.Visible)
            {
                param.DestinationBackup = true;
                param.DestinationBackupFileLocation = rtnP.hdDestLoc;
            }
            else
            {
                param.DestinationBackup = false;
                param.DestinationBackupFileLocation = rtnP.hdDestLoc;
            }
            // Copy or move is decided by phBackup's visibility, set by InitialUI or RestoreUI;
            // only a move carries backup days, backup location and the backup flag.
            if (!phBackup.Visible)
            {
                param.Action = MovingSiteParameters.ActionTypes.CopyList;
            }
            else
            {
                param.Action = MovingSiteParameters.ActionTypes.MoveList;
                param.BackupDays = DelayedDeleteUC.Days;
                param.BackupFileLocation = DelayedDeleteUC.BackupLocation;
                param.BackupBeforeDelete = DelayedDeleteUC.Backup;
            }
            // Below SPV14, CopyDocumentID is left as it was. Otherwise it is true only for a move
            // whose source site collection has the feature with the fixed GUID active.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                bool hasDocumentIdFeature = false;
                if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
                {
                    using (SPSite site = new SPSite(lstNodes[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        if (site.Features[new Guid("B50E3104-6812-424F-A011-CC90E6327318")] != null)
                        {
                            hasDocumentIdFeature = true;
                        }
                    }
                    param.CopyDocumentID = hasDocumentIdFeature && param.Action == MovingSiteParameters.ActionTypes.MoveList;
                }
            });
            return param;
        }

        /// <summary>
        /// Inserts a temporal location
        /// </summary>
        protected void InsertPersonalInfo()
        {
            #region record priority information
            // Remembers the user's folders for the next visit: the delayed-delete backup folder
            // under DELETESITELOCATION when the move panel shows, and the temporary folder under
            // TEMPORARYLOCATION, which InitialUI reads back.
            if (phBackup.Visible)
            {
                XmlDocument info = new XmlDocument();
                XmlElement location = info.CreateElement("Location");
                location.SetAttribute("Path", ((TextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text.Trim());
                info.AppendChild(location);
                quaveRex.Logic.CommonProcessing.CommonC.SetPersonalInfo(info, SPAccessC.GetUserName(), "", null, "DELETESITELOCATION");
            }
            XmlDocument tempLocation = new XmlDocument();
            XmlElement locationNode = tempLocation.CreateElement("Location");
            locationNode.SetAttribute("Path", txtPath.Text.Trim());
            tempLocation.AppendChild(locationNode);
            quaveRex.Logic.CommonProcessing.CommonC.SetPersonalInfo(tempLocation, SPAccessC.GetUserName(), "", null, "TEMPORARYLOCATION");
            #endregion
        }

        /// <summary>
        /// On farm DropDown Value Change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddFarmsDes_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            //Destination Farm Settings
            txtDESTURL.Text = Microsoft.Security.Application.Encoder.HtmlEncode(ddFarmsDes.SelectedValue);
        }

        /// <summary>
        /// Produces the parameters from the server side controls.
        /// </summary>
        /// <returns></returns>
        private List<MovingSiteParameters> ValidateAndInitializeParameters()
        {
            // A missing destination throws, while a failed ValidateInputs returns null. Exceptions
            // thrown inside ValidateInputs, such as the UNC check, reach the caller.
            if (!lbDestinationUrls.Visible && string.IsNullOrEmpty(lblURLDes.Text))
            {
                throw new Exception(xcAdminResources.YouMustSelectADestination);
            }

            if (!ValidateInputs())
            {
                return null;
            }

            InsertPersonalInfo();
            List<MovingSiteParameters> prms = new List<MovingSiteParameters>();

            // One new task id is taken before the loop, so every destination gets the same TaskID,
            // copied from myMaster.TaskID by IntializeParameters.
            myMaster.GetNewTaskID();
            foreach (ReturnedParameters rtnP in lstReturnedParams)
            {
                MovingSiteParameters param = IntializeParameters(rtnP);
                if (userCredUC.Validate())
                {
                    param.UseCustomCredential = true;
                    string encKey = string.Empty;
                    ActDirGroupUserSupport.Encrypt(userCredUC.Doamin + "\\" + userCredUC.UserLogin + "\\" + userCredUC.UserPassword, ref encKey);
                    param.CustomCredential = encKey;
                }
                else
                {
                    param.UseCustomCredential = false;
                }
                prms.Add(param);
            }

            return prms;
        }

        /// <summary>
        /// Writes the parameters as an XML file into the temporary folder. When the button's text
        /// is not CreateXML, the schedule review runs instead.
        /// </summary>
        protected void btnXmlCreate_Click(object sender, EventArgs e)
        {
            if (((xcButton)sender).Text != xcAdminResources.CreateXML)
            {
                xcSchedule.ReviewSchedule();
                return;
            }
            try
            {
                var prms = ValidateAndInitializeParameters();
                if (prms == null)
                {
                    return;
                }

                // The name joins the first entry's action with the local time as
                // month_day_year_hour_minute_second, using a 12-hour hour, for example
                // MultipleCopy_MoveList_ followed by that stamp and .xml.
                string path = Path.Combine(txtPath.Text, "MultipleCopy_" + prms[0].Action + "_" + string.Format("{0:M_d_yyyy_hh_mm_ss}", DateTime.Now) + ".xml");
                // Impersonating the zero token reverts the thread to the process identity for the
                // file writes; the finally block restores the caller's identity even when writing
                // fails.
                var identity = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    prms[0].Serialize(prms, path);

                    XDocument doc = XDocument.Load(path);
                    // Removes these elements from the saved file before the hints are added.
                    foreach (string item in new string[] { "sWarnings", "blnPropagate2Lists", "blnPropagate2Items", "SelectedFolderID", "BackupDays", "BackupBeforeDelete",
                                                           "SourceListHasUniquePermission","IsRetainObjectIdsAvaliable","RetainObjectIds","CopyListItemDestListId","CopyListItemDestFolderId","SourceSiteGuidListItems","IsVersioningAvaliableAtSrc",
                                                           "IsVersioningAvaliableAtDest","DoExport","SourceSiteLCID","UseSourceSiteTemplate","UseTopLinkBarFromParent","DisplayThisSiteInParentTopLinkBar",
                                                           "DisplayThisSiteInQuickLunchAtParent","UseBlankSiteTemplate","DestinationRelativeURL"})
                    {
                        // Descendants matches elements at any depth, so the element is removed
                        // from every entry in the list.
                        doc.Descendants(item).Select(c => c).Remove();
                    }
                    AddComment(doc);
                    doc.Save(path);
                }
                finally
                {
                    if (identity != null)
                        identity.Undo();
                }
                // Every backslash in the path is doubled before the path is shown.
                ShowMessageToUser(path.Replace("\\", "\\\\"), btnReset, myMaster.updButtons, btnReset);
            }
            catch (Exception ex)
            {
                // Any failure, including exceptions from validation, is logged and its message
                // shown next to the reset button.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1140);
                ShowMessageToUser(ex.Message, btnReset, myMaster.updButtons, btnReset);
            }
        }

        /// <summary>
        /// Method is used to add the comment to XML
        /// </summary>
        /// <param name="doc"></param>
        private void AddComment(XDocument doc)
        {
            // Attaches a hint to each listed element: not editable, true or false, or a short
            // note. Element names absent from the file yield empty sequences.
            string editText = xcAdminResources.NotEditable;
            string trueFalse = xcAdminResources.trueorfalse;
            MovingSiteParameters mov = new MovingSiteParameters();
            SiteActions.AddComment(doc.Descendants("Action").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("IncludeDescendants").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("DestionationSiteFullURL").Select(c => c), "Relative Url is editable");
            SiteActions.AddComment(doc.Descendants("DestinationOverwrite").Select(c => c), trueFalse);
            SiteActions.AddComment(doc.Descendants("IncludeSecurity").Select(c => c), trueFalse);
            SiteActions.AddComment(doc.Descendants("FileLocation").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("Compress").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("ExportVersion").Select(c => c), "None or All");
            SiteActions.AddComment(doc.Descendants("ExcludeDependencies").Select(c => c), trueFalse);
            SiteActions.AddComment(doc.Descendants("DestinationBackup").Select(c => c), trueFalse);
            SiteActions.AddComment(doc.Descendants("DestinationBackupFileLocation").Select(c => c), trueFalse);
            SiteActions.AddComment(doc.Descendants("SourceObjectType").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("DestinationSiteGuidListItems").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("SourceTitle").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("SourceObjectGuid").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("SourceSiteURL").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("SourceWebURL").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("InsertTaskInfo").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("IsDestinationFarmSame").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("TaskID").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("DestionationObjectGuid").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("DestionationSiteURL").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("DestinationSiteTitle").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("SPDestinationUserName").Select(c => c), "SP User Account for destination");
            SiteActions.AddComment(doc.Descendants("ADDestinationUserName").Select(c => c), "AD User Account for destination");
            SiteActions.AddComment(doc.Descendants("SiteOwnerLogin").Select(c => c), "Destination site owner");

            SiteActions.AddComment(doc.Descendants("DestionationFarmBelvovanURL").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("IsDestinationRootWeb").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("IsSourceRootWeb").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("SourceFarmBelvovanURL").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("ImportVersion").Select(c => c), editText);

            SiteActions.AddComment(doc.Descendants("ListPerm").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("ListItemPerm").Select(c => c), editText);
            SiteActions.AddComment(doc.Descendants("ListFolderPerm").Select(c => c), editText);
        }
        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Nothing happens unless the master's generic validation has passed.
            if (myMaster.GenericallyValidated)
            {
                try
                {
                    if (!this.lbDestinationUrls.Visible && string.IsNullOrEmpty(this.lblURLDes.Text))
                    {
                        throw new Exception(xcAdminResources.YouMustSelectADestination);
                    }

                    // As in scheduling, ValidateAndInitializeParameters repeats these checks and
                    // InsertPersonalInfo.
                    if (!ValidateInputs())
                    {
                        return;
                    }
                    InsertPersonalInfo();
                    List<MovingSiteParameters> prms = new List<MovingSiteParameters>();
                    prms = ValidateAndInitializeParameters();

                    // The parameters and the serialized selection are cached under keys built from
                    // the new TaskID, ActionDataCopyMoveSite_<id> and
                    // SActionDataCopyMoveSite_<id>; the verify page receives the first key as its
                    // TaskID.
                    if (prms.Count > 0)
                    {
                        string sKey = "ActionDataCopyMoveSite_" + myMaster.TaskID;
                        string sSelection = "S" + sKey;
                        string sFilter = xcSchedule.SerializeSelection(myMaster.getSelection());
                        xcCache.StoreCacheObject(prms, sKey, CoreCommon.GetUIChacheExpiration());
                        xcCache.StoreCacheObject(sFilter, sSelection, CoreCommon.GetUIChacheExpiration());

                        ScriptManager.RegisterStartupScript(Page.Master.FindControl("updButtonsMaster"), typeof(string), "alertScript",
                        "Verify('" + "xcSitePropertiesVerify.aspx?TaskID=" + sKey + "');", true);
                    }
                }
                catch (ArgumentNullException ex)
                {
                    // An ArgumentNullException, such as a null destination id passed to new Guid,
                    // gets a fixed explanation; other exceptions show their own message.
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1141);
                    ShowMessageToUser("Some inconsistency on the retrieving of data related to the destination object is interfering the copy operation" + "\n" + ". Please review the destination settings on the parameter section.", btnRun, myMaster.updButtons, btnRun);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1141);
                    ShowMessageToUser(ex.Message, btnRun, myMaster.updButtons, btnRun);
                }
            }
        }

        /// <summary>
        /// Product Ajax Manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The argument is comma-separated and needs at least two parts, or sMessage[1] throws.
            // For "x,Yes" a warning is added to the status; any other second part gives a plain
            // status.
            btnRun.Visible = false;
            btnReset.Visible = false;
            if (e.Argument != null)
            {
                string[] sMessage = e.Argument.Split(new char[] { ',' });
                myMaster.showRunResults();
                ActionDataHolder dat = new ActionDataHolder();
                if (sMessage[1] == "Yes")
                    dat.addWarning("Warning");
                myMaster.SetStatus(MenuCommon.GetActionStatus(dat) + " " + xcAdminResources.REPORTGEN);
            }
        }

        /// <summary>
        /// Method to get the Work flow association Details of the current web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="workflowAssociations"></param>
        /// <param name="param"></param>
        /// <param name="contentTypeName"></param>
        /// <returns></returns>
        private MovingSiteParameters GetWorkflowAssociationDetails(SPWeb web, SPWorkflowAssociationCollection workflowAssociations, MovingSiteParameters param, string contentTypeName)
        {
            // Splits associations into built-in ones, whose BaseId is in OOTB_Workflow_Guids, and
            // designer ones, which are kept only if a Workflows/<template name> folder exists in
            // the web. param's two lists must already exist; the same object is returned after
            // being filled.
            WorkflowAssociationMigrationData associationData = new WorkflowAssociationMigrationData();

            foreach (SPWorkflowAssociation assoc in workflowAssociations)
            {
                if (WorkflowAssociationMigrationData.OOTB_Workflow_Guids.Contains(assoc.BaseId.ToString()))
                {
                    associationData = GetWorkflowAssociationMigrationData(assoc, contentTypeName);
                    param.OOTB_WorkflowAssociationData.Add(associationData);
                }
                else //designer Workflows
                {
                    try
                    {
                        // A lookup failure for one association is swallowed and skips only that
                        // association. Designer entries are recorded with no content type name.
                        if (web.Folders["Workflows"].SubFolders[@"Workflows/" + assoc.BaseTemplate.Name].Exists)
                        {
                            associationData = GetWorkflowAssociationMigrationData(assoc, null);
                            param.Designer_WorkflowAssociationData.Add(associationData);
                        }
                    }
                    catch
                    {
                        //Processing Fails if the current list doesn't have a subfolder Workflows
                    }
                }
            }
            return param;
        }

        /// <summary>
        /// Method to get the workflow association details
        /// </summary>
        /// <param name="workflowAssociation"></param>
        /// <param name="contentTypeName"></param>
        /// <returns></returns>
        private WorkflowAssociationMigrationData GetWorkflowAssociationMigrationData(SPWorkflowAssociation workflowAssociation, string contentTypeName)
        {
            // Copies the association's settings into migration data, tagged with the content type
            // name, which is null for list-level associations.
            WorkflowAssociationMigrationData workflowAssociationData = new WorkflowAssociationMigrationData()
            {
                AllowAsyncManualStart = workflowAssociation.AllowAsyncManualStart,
                AllowManual = workflowAssociation.AllowManual,
                AssociationData = workflowAssociation.AssociationData,
                AutoStartChange = workflowAssociation.AutoStartChange,
                AutoStartCreate = workflowAssociation.AutoStartCreate,
                BaseId = workflowAssociation.BaseId,
                HistoryListTitle = workflowAssociation.HistoryListTitle,
                Id = workflowAssociation.Id,
                AssociationName = workflowAssociation.Name,
                ParentAssociationId = workflowAssociation.ParentAssociationId,
                TaskListTitle = workflowAssociation.TaskListTitle,
                ContentTypeName = contentTypeName,
            };
            return workflowAssociationData;
        }
        /// <summary>
        /// Returns false with an alert when the temp path is empty, the user check on the source
        /// site fails or the backup folder is missing. The folder security checks and the
        /// cross-farm UNC check may throw instead, and same-farm access alerts are added without
        /// returning false.
        /// </summary>
        protected bool ValidateInputs()
        {
            if (string.IsNullOrEmpty(txtPath.Text))
            {
                AlertMsgs.Add(xcAdminResources.TemprorayLocationIsCannotBeEmpty);
                return false;
            }

            try
            {
                var userName = SPAccessC.GetUserName();
                var lstNodes = myMaster.getSelection();

                // Checks the current user against the source site collection under elevated
                // rights; any exception becomes an alert.
                SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (SPSite site = new SPSite(lstNodes[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        SiteActions.ValidateUser(site, userName);
                    }
                });
            }
            catch (Exception ex)
            {
                AlertMsgs.Add(ex.Message);
                return false;
            }

            // A backup folder is required only for a move with the backup box ticked.
            if (phBackup.Visible && DelayedDeleteUC.BackupControl.Checked
                && (string.IsNullOrEmpty(DelayedDeleteUC.BackupLocation)))
            {
                AlertMsgs.Add(xcAdminResources.BackUpLocationIsCannotBeEmpty);
                return false;
            }
            // Both the current Windows identity and the application pool account are checked
            // against the temporary folder, and against the backup folder when a move with backup
            // is chosen.
            CPCopyMove.ValidateSecurityCopyLocation(System.Security.Principal.WindowsIdentity.GetCurrent().Name, txtPath.Text, true);
            CPCopyMove.ValidateSecurityCopyLocation(SPContext.Current.Site.WebApplication.ApplicationPool.Username, txtPath.Text, true);
            // Check folders security if selected backup 
            if (phBackup.Visible && DelayedDeleteUC.Backup)
            {
                CPCopyMove.ValidateSecurityCopyLocation(System.Security.Principal.WindowsIdentity.GetCurrent().Name, ((TextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text, false);
                CPCopyMove.ValidateSecurityCopyLocation(SPContext.Current.Site.WebApplication.ApplicationPool.Username, ((TextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text, false);
            }
            //On Same Farm
            if (lstReturnedParams[0].hdDestFarmID == SPContext.Current.Site.WebApplication.Farm.Id.ToString())
            {
                List<string> Alerts = xcAdmin.Logic.Actions.CheckCrossFarmTempAccess(lstReturnedParams[0].hdDestinationUser, txtPath.Text, hdDestinationBelvovanURL.Value, userCredUC.Doamin, userCredUC.UserLogin, userCredUC.UserPassword);
                if (Alerts.Count > 0)
                {
                    AlertMsgs.AddRange(Alerts);
                }
            }
            else //Cross Farm
            {
                // Cross-farm temp paths must start with a backslash: \\server\share passes, while
                // C:\temp throws TempLocationUNC.
                if (!txtPath.Text.StartsWith("\\"))
                {
                    throw new Exception(xcAdminResources.TempLocationUNC);
                }
            }
            return true;
        }

        /// <summary>
        /// Shows message after performing the scheduling and review xml operations.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="displayControl"></param>
        /// <param name="updatePanel"></param>
        /// <param name="focusControl"></param>
        private void ShowMessageToUser(string message, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            // Wraps the single message in an array for the shared display routine.
            MenuCommon.DisplayMessages(new string[] { message }, displayControl, updatePanel, focusControl);
        }

        /// <summary>
        /// Shows message after performing the scheduling and review xml operations.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="displayControl"></param>
        /// <param name="updatePanel"></param>
        /// <param name="focusControl"></param>
        private void ShowMessageToUser(string[] messages, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            // Shows several messages at once beside displayControl, refreshing updatePanel when
            // one is given.
            MenuCommon.DisplayMessages(messages, displayControl, updatePanel, focusControl);
        }

        /// <summary>
        /// ReturnedParameters is used to transmit information between the page and the pop up window
        /// </summary>
        [Serializable]
        public class ReturnedParameters
        {
            /// <summary>
            /// Every value is a string; flags hold "true" or "false" text and are compared
            /// case-insensitively elsewhere.
            /// </summary>
            public string hdDestFarmID { get; set; }
            public string hdOvrwrtDest { get; set; }
            public string hdDestSiteURL { get; set; }            
            public string hdDestBackup { get; set; }
            public string hdDestLoc { get; set; }
            public string hdRelativeDest { get; set; }
            public string hdDesGuid { get; set; }
            public string hdSecurity { get; set; }
            public string hdDestinationUser { get; set; }
            public string hdDestIsRootWeb { get; set; }
            public string hdDestSiteGuid { get; set; }
            public string hdDestWebGuid { get; set; }

            /// <summary>
            /// Compared in InitializeChildParameters with this farm's version number and the source
            /// site's experience version.
            /// </summary>
            public string DestinationVersionNumber { get; set; }
            public string DestinationExperienceVersion { get; set; }

            /// <summary>
            /// Used by RestoreUI, which fills the fields one by one from saved parameters.
            /// </summary>
            public ReturnedParameters()
            {

            }

            public ReturnedParameters(string p)
            {
                string[] parameters = p.Split(new string[] { "@@,@@" }, StringSplitOptions.None);
                hdDestFarmID = parameters[0];
                hdOvrwrtDest = parameters[1];
                hdDestSiteURL = parameters[2];
                hdDestBackup = parameters[3];
                hdDestLoc = parameters[4];
                hdRelativeDest = parameters[5];
                hdDesGuid = parameters[6];
                hdSecurity = parameters[7];
                hdDestinationUser = parameters[8];
                hdDestIsRootWeb = parameters[9];
                hdDestSiteGuid = parameters[10];
                hdDestWebGuid = parameters[11];
                this.DestinationVersionNumber = parameters[12];
                this.DestinationExperienceVersion = parameters[13];
            }
        }

    }
}
