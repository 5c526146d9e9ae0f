/*
 * Code-behind for a page that deletes the chosen sites, either now or as a scheduled job,
 * optionally backing them up first to a folder with a chosen security level and compression.
 * Page_Init builds the controller from the master page's controller, and Page_Load attaches the
 * handlers for the master's buttons, schedule control and selection tree. The selection handlers
 * keep only WEB nodes. btnRun_Click either deletes at once or, for a FARM selection, registers a
 * confirmation script; RadAjaxManager1_AjaxRequest deletes when its argument is "Yes". For
 * scheduling, jobSchedule_getParmsXML serializes the options into a SiteDelete object, and
 * jobSchedule_AfterLoad restores them when an existing job is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using cpPresenter.IView;
using cpPresenter.Presenter;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Resources;
using Telerik.Web.UI;
using xcAdmin.Logic;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using System.Data;
using System.IO;
using System.Xml;
using System.Security.Principal;


namespace xcAdmin
{
    /// <summary>
    /// Backup options are read from the page controls each time they are needed; only delSiteData
    /// carries them between the schedule handlers.
    /// </summary>
    public class xcDeleteSite : xcPage, IDeleteSiteView, xcIView
    {
        /// <summary>
        /// Created in Page_Init, so it exists before Page_Load calls InitView on it.
        /// </summary>
        private xcDeleteSiteController controller;
        protected UpdatePanel UpdatePanel2;
        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected xcCheckBox xcCbBackUp;
        protected xcLabel xclblBackup;
        protected xcLabel lblIncludeSec;
        protected xcDropDownList ddlIncSec;
        protected xcLabel lblCompr;
        protected xcCheckBox cbCompr;
        protected xcLabel lblPath;
        protected xcTextBox xcTxtPath;
        protected xcLabel xcLabelArchive;
        protected xcHyperLink lnkHelpDS;
        /// <summary>
        /// When generic validation fails, jobSchedule_getParmsXML copies these three slots into the
        /// schedule's message array from index 0, so that array must hold at least three entries.
        /// </summary>
        private string[] sMessage = new string[3];
        /// <summary>
        /// Gives the key UpdateSelection uses to remove duplicates: the GUID that matches the
        /// node's type, or guid for any other type. For example, two WEB nodes with the same
        /// WEBGUID count as one, even if their other GUIDs differ.
        /// </summary>
        private Func<PTTreeNode, object> theMatcher =
            node =>
            node.type == "FARM" ? (object)node.FARMGUID :
            node.type == "WAP" ? (object)node.WAPGUID :
            node.type == "SITE" ? (object)node.SITEGUID :
            node.type == "WEB" ? (object)node.WEBGUID :
            (object)node.guid;

#region Properties
        protected xcAdminActions myMaster { get { return this.Master; } }
        protected xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected xcButton btnRun { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }
#endregion
#region Public Properties
        /// <summary>
        /// Hides the base Master with a typed cast, so the page only works under an xcAdminActions
        /// master page.
        /// </summary>
        public xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }
        /// <summary>
        /// Kept in the Properties collection under "DelSiteData". The getter casts the stored
        /// value, so an object of another type there would throw.
        /// </summary>
        public SiteDelete delSiteData
        {
            get { return (SiteDelete)Properties["DelSiteData"]; }
            set { Properties["DelSiteData"] = value; }
        }
#endregion

#region Event Handlers

        protected void Page_Init(object sender, EventArgs e)
        {
            controller = new xcDeleteSiteController(this, Master.ctrlr);
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            controller.InitView(Page.IsPostBack);

            // Lets Reset post back even while the path field fails validation.
            btnReset.CausesValidation = false;
                // ASP.NET does not keep event subscriptions across requests, so they are attached
                // again on every load. That happens before postback events, which fire after
                // Page_Load.
                btnRun.Click += new System.EventHandler(btnRun_Click);
                btnReset.Click += new System.EventHandler(this.btnReset_Click);
                btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
                myMaster.jobSchedule.AfterLoad += new xcAdmin.ScheduleMaint.AfterLoadDelegate(this.jobSchedule_AfterLoad);
                myMaster.jobSchedule.getParmsXML += new xcAdmin.ScheduleMaint.getParmsDelegate(this.jobSchedule_getParmsXML);
                myMaster.Selection.SelectionChanged += new xcAdmin.Selection1.SelectionChangedDelegate(this.Selection_SelectionChanged);
                myMaster.Selection.AfterLoad += new xcAdmin.Selection1.AfterLoadDelegate(this.Selection_AfterLoad);
            // With the client object model the parameter panel is hidden and backup is switched
            // off, so the delete runs without a backup.
            if (Belvovan.SPAccessCore.SPAccessC.isClientOM)
            {
                myMaster.showParameters = false;
                xcCbBackUp.Checked = false;
            }
        }
        private void Selection_AfterLoad(object sender, EventArgs e)
        {
            // Makes sure the list exists before UpdateSelection calls AddRange on it.
            if (controller.DeleteSiteSelection == null || controller.DeleteSiteSelection.Count == 0)
            {
                controller.DeleteSiteSelection = new List<PTTreeNode>();

            }
            // Only the first request is handled here; changes made on postbacks come through
            // Selection_SelectionChanged.
            if (!(Page.IsPostBack))
            {
                UpdateSelection();
            }
        }
        protected void Selection_SelectionChanged(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                UpdateSelection();
            }
        }
        /// <summary>
        /// Merges the master's selection into the controller's list, removes duplicates and drops
        /// every node that is not WEB. If any were dropped, it refreshes the tree and shows a
        /// status message. Example: SITE A, WEB B and WEB B2 with the same WEBGUID become WEB B
        /// only, and the tree is refreshed with that one node. The list is then rebuilt from
        /// Master.SelectionList as it stands after the refresh.
        /// </summary>
        private void UpdateSelection()
        {
            //Add the selection that is passed from master page
            controller.DeleteSiteSelection.AddRange(Master.SelectionList);

            controller.DeleteSiteSelection = controller.DeleteSiteSelection.Distinct(theMatcher).ToList();
            // ToArray materializes the matches, so the list is not changed while it is being
            // enumerated in the loop below.
            PTTreeNode[] badNodes = controller.DeleteSiteSelection.Where(node => node.type != "WEB").ToArray();
            if (badNodes != null && badNodes.Count() > 0)
            {
                foreach (PTTreeNode n in badNodes)
                {
                    // Removal is by reference, which works because badNodes was taken from this
                    // same list.
                    controller.DeleteSiteSelection.Remove(n);
                }
                // Refresh receives a copy, not the controller's own list.
                List<PTTreeNode> pref = new List<PTTreeNode>(controller.DeleteSiteSelection);
                Master.Selection.Refresh(pref);
                BadSelectionResolvedMessage();
            }

            controller.DeleteSiteSelection = new List<PTTreeNode>();
            controller.DeleteSiteSelection.AddRange(Master.SelectionList);
        }
        /// <summary>
        /// Shows the irrelevant-selection message in the browser. On a postback the script goes out
        /// as a client script block; on the first load it is a startup script, so it runs once the
        /// page's elements exist. The "SetStatus" key lets only one such script register per
        /// request.
        /// </summary>
        void  BadSelectionResolvedMessage()
        {

            string sStatus = "SetStatusEx('" + xcAdminResources.Irrelevant + "');";
            if (Page.IsPostBack)
            {
                ScriptManager.RegisterClientScriptBlock(Page, typeof(Control), "SetStatus", sStatus, true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(Page, typeof(Page), "SetStatus", sStatus, true);
            }
        }
        /// <summary>
        /// On the first request it sets defaults and a confirm prompt on Run; returning false from
        /// onclick stops the postback. It also allows one-off scheduling under the job code
        /// "DeleteSite" and starts a fresh SiteDelete. Title, help link and the archive link are
        /// set on every request.
        /// </summary>
        public void InitControls()
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                SetInitialValues();
                btnRun.Attributes.Add("onclick", "return confirmDelete('" + xcAdminResources.AreyousuretoDELETEselectedsites + "');");
                myMaster.Selection.EnableCheckboxes = false;
                myMaster.isSchedulingAvailable = true;
                myMaster.jobSchedule.sJobCode = "DeleteSite";
                this.delSiteData = new SiteDelete();
                myMaster.jobSchedule.bAllowRecurring = false; 
            }

            myMaster.SetTitle(xcAdminResources.DeleteSite);
            myMaster.HelpLink = Help.DeleteSite;
            string connectionString = LibCommon.getAppSettings("ArchiveAuditLogConnectionString");
            // The archive label and its help link appear only when the
            // ArchiveAuditLogConnectionString setting has a value.
            if (String.IsNullOrEmpty(connectionString))
            {
                xcLabelArchive.Visible = false;
                lnkHelpDS.Visible = false;
            }
            else
            {
                xcLabelArchive.Visible = true;
                lnkHelpDS.Visible = true;
            }

        }
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Runs only when an existing job is opened for update on the first request. It
            // restores the selection and the options from the saved parameter XML, and maps
            // SecurityLevel.All to "0" and anything else to "1".
            if (!(IsPostBack) && myMaster.jobSchedule.FormMaintMode == "Update")
            {
                myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);
                string parmStr = myMaster.jobSchedule.parmXML;
                delSiteData = CoreCommon.DeserializeXMLToObject<SiteDelete>(parmStr);
                xcCbBackUp.Checked = delSiteData.DoBackup;
                xcTxtPath.Text = delSiteData.path;
                cbCompr.Checked = delSiteData.compress;
                if (delSiteData.BackupSecurityLvl == SiteDelete.SecurityLevel.All)
                {
                    ddlIncSec.SelectedValue = "0";
                }
                else
                {
                    ddlIncSec.SelectedValue = "1";
                }
            }
        }
        /// <summary>
        /// Called when a schedule is saved; setting e.isGood to false stops the save. The order is
        /// generic validation, then the option checks, then serialization.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (!myMaster.GenericallyValidated)
            {
                sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }

            if (!GetAndValidateParmValues())
            {
                xcAdmin.Logic.MenuCommon.DisplayMessages(
                    new string[] { xcAdminResources.MakeSureLocationDoesExistAndInCorrectFormat },
                    btnRun, myMaster.updButtons, xcTxtPath);
                    e.isGood = false;
                    return;

            }

            // delSiteData was filled by GetAndValidateParmValues just above, so the XML holds the
            // current control values.
            string parmStr = galsaRio.Logic.CoreCommon.SerializeObjectToXML(this.delSiteData, typeof(SiteDelete));
            myMaster.jobSchedule.parmXML = parmStr;

            // The selection is stored as separate XML next to the options.
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Copies the control values into delSiteData. When backup is on, the path must be
        /// non-empty and an existing directory as seen by the web server process. If that check
        /// fails it returns false before the security level, user and selection are set. With
        /// backup off, the path is not checked.
        /// </summary>
        private bool GetAndValidateParmValues()
        {
            delSiteData.compress = cbCompr.Checked;
            delSiteData.DoBackup = xcCbBackUp.Checked;
            delSiteData.path = xcTxtPath.Text;
            if (delSiteData.DoBackup)
            {
                if (string.IsNullOrEmpty(delSiteData.path) || ! Directory.Exists(delSiteData.path))
                {
                    return false;
                }
            }

            // "0" is All (see FillSecurityDDL); any other value means None.
            if (ddlIncSec.SelectedValue == "0")
            {
                delSiteData.BackupSecurityLvl = SiteDelete.SecurityLevel.All;
            }
            else
            {
                delSiteData.BackupSecurityLvl = SiteDelete.SecurityLevel.None;
            }
            
            
            delSiteData.user = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            delSiteData.selection = myMaster.Selection.SelectionList;            
            return true;
        }
        #endregion

        /// <summary>
        /// Used on the first load and by Reset. It puts the trees into USERMGMNT mode with minimum
        /// rank 4 and no mixed node types, applies the defaults and loads the user's saved backup
        /// path. It then calls the checkbox handler directly; that handler ignores its arguments,
        /// so the enabled state of the backup fields matches the checkbox.
        /// </summary>
        protected void SetInitialValues()
        {
            myMaster.pnlPicker.Visible = false;
            myMaster.jobSchedule.ParentActionMode = "Action";
            myMaster.enforcePolicy = true;
            myMaster.Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
            myMaster.Selection.TreeBuilder.QuickSearch.trv.minimumRank = 4;
            myMaster.Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";
            myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
            myMaster.Selection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
            FillSecurityDDL();
            SetDefault();
            btnCancel.Visible = false;
            btnRun.Visible = true;
            /// Saved setting
            XmlDocument node = CommonC.GetPersonalInfo(Belvovan.SPAccessCore.SPAccessC.GetUserName(), "DELETESITELOCATION");
            // The saved document is the one btnRun_Click writes: a Location element with a Path
            // attribute.
            if (node != null)
            {
                xcTxtPath.Text = node.DocumentElement.Attributes["Path"].Value;
            }
            xcCbBackUp_OnCheckedChanged(null, null);
            myMaster.SetStatus("");
        }

        /// <summary>
        /// Backup on, all security included, compression on.
        /// </summary>
        protected void SetDefault()
        {
            xcCbBackUp.Checked = true;
            ddlIncSec.SelectedValue = "0";
            cbCompr.Checked = true;
        }
        /// <summary>
        /// The values "0" and "1" are what the other methods compare against; SetData relies
        /// instead on this item order.
        /// </summary>
        protected void FillSecurityDDL()
        {
            ddlIncSec.Items.Clear();
            RadComboBoxItem item = new RadComboBoxItem(xcAdminResources.SPSecAll, "0");
            ddlIncSec.Items.Add(item);
            item = new RadComboBoxItem(xcAdminResources.SPSecNone, "1");
            ddlIncSec.Items.Add(item);

        }
        /// <summary>
        /// bValidate is true unless backup is on and the trimmed path is blank; for example, a path
        /// of "  " gives the NotaValidPath message. The copy location is checked for the current
        /// Windows identity, then again with elevated privileges, and any exception ends in the
        /// catch, which shows its message. A failed permission check returns without a message. A
        /// FARM selection only opens a confirmation page; any other type is deleted at once. The
        /// trimmed path is then saved for this user, even when backup is off.
        /// </summary>
        protected void btnRun_Click(object sender, System.EventArgs e)
        {
            if (!myMaster.GenericallyValidated)
                return;
            // Only the first selected node decides between the farm path and a direct delete.
            string nodeType = myMaster.getSelection()[0].type;
            bool bValidate = true;

            try
            {
                if (xcCbBackUp.Checked)
                {

                    bValidate = !String.IsNullOrEmpty(xcTxtPath.Text.Trim());
                    string Userid = WindowsIdentity.GetCurrent().Name;
                    CPCopyMove.ValidateSecurityCopyLocation(Userid, xcTxtPath.Text.Trim(), true);
                    xcSecurity.RunWithElevatedPrivileges(delegate { CPCopyMove.ValidateSecurityCopyLocation(WindowsIdentity.GetCurrent().Name, xcTxtPath.Text.Trim(), true); });
                }
                if (!CPCopyMove.ValidatePermission(myMaster.getSelection()))
                    return;
                if (bValidate)
                {
                    if (nodeType != "FARM")
                    {
                        Delete();
                      }
                    else
                    {
                        string homeSiteURL = CoreCommon.GetHomeFarmUrl();
                        // The confirmation URL is the home farm URL plus the layouts path, with
                        // xcConfirmation.aspx and the farm warning as its msg parameter.
                        ScriptManager.RegisterStartupScript(Master.FindControl("updButtonsMaster"), typeof(string), "alertScript", "Confirm('" + homeSiteURL + CoreCommon.FSLayoutsBelvovan() + "xcConfirmation.aspx?msg=" + xcAdminResources.DeleteFarmWarning + "');", true);

                    }
                    /// persist the settings
                    XmlDocument doc = new XmlDocument();
                    XmlElement elems;
                    elems = doc.CreateElement("Location");
                    elems.SetAttribute("Path", xcTxtPath.Text.Trim());
                    doc.AppendChild(elems);
                    // Saved under "DELETESITELOCATION", the key SetInitialValues reads back.
                    CommonC.SetPersonalInfo(doc, Belvovan.SPAccessCore.SPAccessC.GetUserName(), "", null, "DELETESITELOCATION");

                }
                else
                {
                    MenuCommon.DisplayMessages(new string[]{xcAdminResources.NotaValidPath}, this.btnRun, myMaster.updButtons, this.xcTxtPath);
                }


            }
            catch (Exception ex)
            {
                MenuCommon.DisplayMessages(new string[] { ex.Message },
                                    this.btnRun, myMaster.updButtons, this.btnRun);
            }
        }

        /// <summary>
        /// Restores the initial state, forces UpdatePanel2 to render the changes and hides the
        /// report viewer.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            SetInitialValues();
            UpdatePanel2.Update();
            string rptViewerHTMLLoc = CoreCommon.FSLayoutsBelvovan() + "xcReportVwr.aspx";
             myMaster.ToggleReport(rptViewerHTMLLoc, false);
        }
        /// <summary>
        /// Asks ProgressMonitor to cancel the task with the master's current TaskID; only the
        /// status text changes here.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            ProgressMonitor monitor = new ProgressMonitor();
            monitor.Cancel(myMaster.TaskID);
            myMaster.SetStatus(xcAdminResources.Cancelling);
        }

        /// <summary>
        /// Returns true at the first root site. If a FARM node comes first, it registers a
        /// confirmation script, refreshes UpdatePanel2 and returns false.
        /// </summary>
        private bool RootSiteSelected()
        {
            foreach (PTTreeNode node in myMaster.getSelection())
            {
                if (MenuCommon.isRootSite(node))
                {
                        return true;
                }
                else if (node.type == "FARM")
                {
                    ScriptManager.RegisterStartupScript(Master.FindControl("updButtonsMaster"), typeof(string), "alertScript", "radconfirm('Are you sure?');return false;", true);
                    UpdatePanel2.Update();
                    return false;
                }
                
            }
            return false;
        }

        /// <summary>
        /// Builds a new SiteDelete from the controls with DoBackup set to true; Delete calls it
        /// only when backup is checked. The security level comes from the item index, so an index
        /// other than 0 or 1 leaves the object's default.
        /// </summary>
        private SiteDelete SetData()
        {
            SiteDelete objDlSiteData = new SiteDelete();
            objDlSiteData.DoBackup = true;
            objDlSiteData.compress = cbCompr.Checked;
            if (ddlIncSec.SelectedIndex == 0)
            {
                objDlSiteData.BackupSecurityLvl = SiteDelete.SecurityLevel.All;
            }
            else if (ddlIncSec.SelectedIndex == 1)
            {
                objDlSiteData.BackupSecurityLvl = SiteDelete.SecurityLevel.None;
            }
            objDlSiteData.path = xcTxtPath.Text;
            objDlSiteData.selection = myMaster.getSelection();
            return objDlSiteData;
        }
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The match is exact and case-sensitive; any other argument does nothing.
            if (e.Argument == "Yes")
            {
                Delete();
            }
        }
        /// <summary>
        /// The security, compression and path controls are usable only while backup is checked.
        /// </summary>
        protected void xcCbBackUp_OnCheckedChanged(object sender, EventArgs e)
        {
            if (xcCbBackUp.Checked)
            {
                ddlIncSec.Enabled = true;
                cbCompr.Enabled = true;
                xcTxtPath.Enabled = true;
            }
            else
            {
                ddlIncSec.Enabled = false;
                cbCompr.Enabled = false;
                xcTxtPath.Enabled = false;
            }
        }
        /// <summary>
        /// A new task ID is taken first, so DeleteSite and any later Cancel use this run's ID.
        /// Without backup, the SiteDelete carries only the selection. Run is hidden before the call
        /// and stays hidden if it throws, and the error text then becomes the status.
        /// </summary>
        protected void Delete()
        {
            myMaster.GetNewTaskID();
            xcAdmin.Logic.Actions a = new xcAdmin.Logic.Actions(this.Context);
            SiteDelete objDsLog;
            if (xcCbBackUp.Checked)
            {
                objDsLog = SetData();
            }
            else
            {
                objDsLog = new SiteDelete();
                objDsLog.selection = myMaster.getSelection();
            }
            try
            {
                btnRun.Visible = false;
                a.DeleteSite(myMaster.TaskID, Belvovan.SPAccessCore.SPAccessC.GetUserName(), objDsLog, xcAdmin.Logic.Actions.GetGuid(this), xcAdmin.Logic.Actions.GetRootType(this));
                myMaster.showRunResults();
                // The status combines the action status for this SiteDelete with the
                // report-generation text.
                myMaster.SetStatus(MenuCommon.GetActionStatus(objDsLog) + " " + xcAdminResources.REPORTGEN);

            }
            catch (Exception ax)
            {
                myMaster.SetStatus(CoreCommon.GetExceptionString(ax));
            }
        }
    }
}
