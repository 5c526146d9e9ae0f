/*
 * Drives a two-step page for requesting a new SharePoint subsite or site collection. On every
 * request Page_Init builds tiles from the provisioning templates the controller returns, splitting
 * them into subsite ("SS") and site collection ("SC") lists by the first two characters of
 * TemplateType. Clicking a tile stores the template id and request mode in Properties, prepares
 * the entry view and switches to it, and all four buttons are routed through btn_Click. Submitting
 * validates the form, swaps the session account values for the configured provisioning account
 * while the request is placed, and shows either the confirmation or the first error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text.RegularExpressions;

using Belvovan.Lib;

using cpPresenter.Presenter;
using cpPresenter.IView;

using Telerik.Web.UI;

using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class CPSiteProvisioning: xcPage, IProvisionMgrView
    {
        #region Properties
        /// <summary>
        /// Controller created in Page_Init with this page as its view; CreateTiles relies on it
        /// already being set.
        /// </summary>
        private xcProvisionMgrCtrlr ctrlr;

        protected xcAdminAction myMaster
        {
            get { return Master; }
        }

        /// <summary>
        /// Id of the template picked from a tile, kept in the Properties bag until submit; reading
        /// it when nothing is stored seeds and returns an empty string.
        /// </summary>
        private string ProvisionTemplateId
        {
            get
            {
                if (this.Properties["ProvisionTemplateId"] == null)
                {
                    this.Properties["ProvisionTemplateId"] = string.Empty;
                }

                return this.Properties["ProvisionTemplateId"].ToString();
            }

            set
            {
                this.Properties["ProvisionTemplateId"] = value;
            }
        }

        /// <summary>
        /// Either "SC" (site collection) or "SS" (subsite), set by setupRequestScreen;
        /// ValidateRequiredFields demands the admin fields only when it is "SC". Empty until a tile
        /// is clicked.
        /// </summary>
        private string RequestMode
        {
            get
            {
                if (this.Properties["RequestMode"] == null)
                {
                    this.Properties["RequestMode"] = string.Empty;
                }

                return this.Properties["RequestMode"].ToString();
            }

            set
            {
                this.Properties["RequestMode"] = value;
            }
        }
        #endregion

        private void DisplayError(string message)
        {

        }

        private void DisplayError(Exception ex)
        {
            List<string> errMessage = new List<string>();
            errMessage.Add("<b>Control Point Errors</b>");
            errMessage.Add(ex.Message);
        }


        /// <summary>
        /// Tiles are added dynamically, so they are rebuilt here on every request, early enough
        /// that the clicked tile exists again when its TileClick postback event is raised. The
        /// controller must be constructed before CreateTiles, which loads templates through it.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.InitializeApplicationOnBegin();

            this.ctrlr = new xcProvisionMgrCtrlr(this);

            CreateTiles();
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            xcAdmin.Logic.MenuCommon.PageLoad(this, true);

            try
            {
                // Handlers are attached in code on every load because such wiring is not kept
                // between requests; all four buttons share btn_Click, which tells them apart by
                // control ID.
                this.btnBack.Click += new EventHandler(btn_Click);
                this.btnClearScreen.Click += new EventHandler(btn_Click);
                this.btnCloseWindow.Click += new EventHandler(btn_Click);
                this.btnSubmit.Click += new EventHandler(btn_Click);
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }

            xcTemplate t = new xcTemplate (" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");
            this.UpdateProgress1.ProgressTemplate = t;
        }
        
        /// <summary>
        /// Tile Name carries the template id (see CreateTile), so it is passed straight through;
        /// this list opens the entry view in "SS" mode.
        /// </summary>
        protected void rtlSubSites_TileClick(object sender, Telerik.Web.UI.TileListEventArgs e)
        {
            setupRequestScreen(e.Tile.Name, false);
            
            this.mvProvisionRequest.SetActiveView(this.vwProvisionEntry);
            updTemplateMgr.Update();
        }

        /// <summary>
        /// Same as the subsite handler but in "SC" mode, which shows the admin rows.
        /// </summary>
        protected void rtlSiteCollections_TileClick(object sender, Telerik.Web.UI.TileListEventArgs e)
        {
            setupRequestScreen(e.Tile.Name, true);

            this.mvProvisionRequest.SetActiveView(this.vwProvisionEntry);
            updTemplateMgr.Update();
        }

        /// <summary>
        /// Order matters: the id and mode are stored first, then the form is cleared, and because
        /// clearing also empties the requester name, the name is filled in again afterwards.
        /// </summary>
        protected void setupRequestScreen(string TemplateId, bool siteCollectionRequest)
        {
            ProvisionTemplateId = TemplateId;
            RequestMode = siteCollectionRequest ? "SC" : "SS";

            ResetEntryScreen();

            this.btnSubmit.Visible = true;
            this.btnClearScreen.Visible = true;
            this.lblTetantUrl.Text = "";

            string url = SPAccessC.GetPrimarySiteCollectionUrl();
            int pos = url.IndexOf(".sharepoint.com/");
            url = url.Substring (0, pos + 16);
            this.lblTetantUrl.Text = url;

            this.RequesterNameValue.Text = SPAccessC.GetUserName();
            this.ProvLevelLabel.Text = siteCollectionRequest ? "Create Site Collection" : "Create Site";

            this.PrimAdminNameRow.Visible = siteCollectionRequest;
            this.PrimAdminEmailRow.Visible = siteCollectionRequest;
            this.SecAdminNameRow.Visible = siteCollectionRequest;
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            string argument = e.Argument;
        }


        #region IProvisionMgrView Members

        /// <summary>
        /// Member of IProvisionMgrView; sets the browser title, blanks the master page title and
        /// hides its help link.
        /// </summary>
        public void InitControls()
        {
            Title = "Site Provisioning Request";
            Master.SetTitle("");
            this.Master.SetHelpVisible(false);
        }

        protected void btn_Click(object sender, EventArgs e)
        {
            // Button IDs are compared lower-cased, so the case labels must be written in lower
            // case.
            string buttonId = (sender as xcButton).ID.ToLower();
            switch (buttonId)
            {
                case "btnclosewindow":
                    // Registers a script that closes the browser window once the postback response
                    // is applied.
                    ScriptManager.RegisterStartupScript(
                   this.btnSubmit, typeof(System.Web.UI.WebControls.Button),
                   "closePage",
                   "window.close();", true);
                    updTemplateMgr.Update();
                    break;

                case "btnback":
                    this.mvProvisionRequest.SetActiveView(this.vwProvisionTemplates);
                    updTemplateMgr.Update();
                    break;

                case "btnclearscreen":
                    // ResetEntryScreen blanks the requester name too, so it is restored from the
                    // signed-in user.
                    ResetEntryScreen();
                    this.RequesterNameValue.Text = SPAccessC.GetUserName();
                    updEdit.Update();
                    break;

                case "btnsubmit":
                    this.lblWarning.Text = "";
                    this.lblConfirmation.Text = "";
                    // An empty error string means success. On success the form is cleared and
                    // Submit and Clear are hidden, so this screen cannot place a second request;
                    // on failure the typed values stay for correction.
                    ProvisioningResults pr = this.ProcessRequest();
                    if (string.IsNullOrEmpty(pr.error))
                    {
                        ResetEntryScreen();
                        this.lblTetantUrl.Text = "";
                        this.lblConfirmation.Text = pr.success;
                        this.btnSubmit.Visible = false;
                        this.btnClearScreen.Visible = false;
                    }
                    else
                    {
                        this.lblWarning.Text = pr.error;
                    }

                    updEdit.Update();
                    break;

            }


        }

        /// <summary>
        /// Clears every input and both message labels; the tenant URL prefix and button visibility
        /// are left to the callers.
        /// </summary>
        private void ResetEntryScreen()
        {
            this.lblWarning.Text = "";
            this.lblConfirmation.Text = "";
            this.txtPrimAdminName.Text = "";
            this.txtPrimAdminEmail.Text = "";
            this.txtSecAdminName.Text = "";
            this.txtScopeName.Text = "";
            this.txtDescription.Text = "";
            this.txtWAPUrl.Text = "";
            this.txtRequesterEmail.Text = "";
            this.RequesterNameValue.Text = "";
        }


        /// <summary>
        /// Groups[0] of each list is cleared before refilling, so rebuilding on every Init does not
        /// duplicate tiles; a list with no template of its type is hidden.
        /// </summary>
        protected void CreateTiles()
        {
            this.rtlSubSites.Groups[0].Tiles.Clear();
            this.rtlSiteCollections.Groups[0].Tiles.Clear();

            DataTable templates = ctrlr.LoadProvisionTemplates();
            this.rtlSubSites.Visible = CreateTilesByType(templates, "SS", this.rtlSubSites.Groups[0]);
            this.rtlSiteCollections.Visible = CreateTilesByType(templates, "SC", this.rtlSiteCollections.Groups[0]);
        }

        /// <summary>
        /// Keeps the rows whose TemplateType starts with tileType, so "SC..." rows go to the site
        /// collection list, and adds one tile per row with EndUserName as its text and
        /// xcProvisionTemplateID as its id. Returns false for an empty table or when nothing
        /// matches.
        /// </summary>
        protected bool CreateTilesByType(DataTable dt, string tileType, TileGroup group)
        {
            bool foundOne = false;

            if (dt.Rows.Count > 0)
            {
                var templates = from dr in dt.AsEnumerable()
                                .Where(dr => (dr.Field<string>("TemplateType")).Substring(0, 2) == tileType)
                                select new
                                {
                                    TemplateType = dr.Field<string>("TemplateType").Substring(0, 2),
                                    TemplateName = dr.Field<string>("EndUserName"),
                                    TemplateId = dr.Field<int>("xcProvisionTemplateID").ToString()
                                };
                if (templates != null && (templates.Count() > 0))
                {
                    foundOne = true;
                    foreach (var template in templates)
                    {
                        CreateTile(template.TemplateId, template.TemplateName, group, template.TemplateType);
                    }
                }
            }

            return foundOne;
        }

        /// <summary>
        /// The ID gets a "tile_" prefix to form a control ID, while Name holds the bare template id
        /// that the click handlers read back.
        /// </summary>
        protected void CreateTile(string tileId, string tileText, TileGroup group, string type)
        {
            RadTextTile tile = new RadTextTile();
            tile.ID = "tile_" + tileId;
            tile.Name = tileId;
            tile.Text = tileText;
            tile.Shape = TileShape.Wide;

            group.Tiles.Add(tile);
        }


        /// <summary>
        /// Checks fields in a fixed order and returns the first failing message, or an empty string
        /// when all pass. Name, description and the typed URL part are always required; the primary
        /// admin name and email only in "SC" mode; the requester email always, and it must pass
        /// IsEmailAddressValid.
        /// </summary>
        protected String ValidateRequiredFields(string poName, string poDescription, string poUrl,
                                                string poPrimaryAdmin, string poPrimaryAdminEmail, string poSecondaryAdmin,
                                                string poRequestor, string poRequestorEmail)
        {
            if (string.IsNullOrEmpty(poName.Trim()))
                return "* Please enter a valid name";
            if (string.IsNullOrEmpty(poDescription.Trim()))
                return "* Please enter a valid Description";
            if (string.IsNullOrEmpty(poUrl.Trim()))
                return "* Please enter a valid url";
            if (RequestMode == "SC")
            {
                if (string.IsNullOrEmpty(poPrimaryAdmin.Trim()))
                    return "* Please enter a valid primary admin name";
                if (string.IsNullOrEmpty(poPrimaryAdminEmail.Trim()))
                    return "* Please enter a valid primary admin's email address";
                if (!IsEmailAddressValid(poPrimaryAdminEmail.Trim()))
                    return "* Please enter a valid primary admin's email address";
            }
            if (string.IsNullOrEmpty(poRequestorEmail.Trim()))
                return "* Please enter a valid requester email address";
            if (!IsEmailAddressValid(poRequestorEmail.Trim()))
                return "* Please enter a valid requester email address";

            return "";
        }

        protected bool IsEmailAddressValid(string email)
        {
            string pattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            if (Regex.IsMatch(email, pattern))
            {
                if (Regex.Replace(email, pattern, String.Empty).Length == 0)
                    return true;

                return false;
            }

            return false;
        }

        /// <summary>
        /// Runs under the provisioning account: the session account values are saved, replaced from
        /// the first row of GetProvisioningSetup(0), and restored by the outer finally whatever
        /// happens. Validation and request failures become results.error through the inner catch.
        /// Exceptions thrown before that try, such as while loading the template, reach the caller
        /// after the session values are restored.
        /// </summary>
        protected ProvisioningResults ProcessRequest()
        {
            string savAcct = (string)System.Web.HttpContext.Current.Session["AUTHHOSTED"];
            string savPwd = (string)System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"];
            try
            {

            DataTable dtSetup = ProvisionActions.GetProvisioningSetup(0);
            if (dtSetup.Rows.Count > 0)
            {
                DataRow drSetup = dtSetup.Rows[0];
                System.Web.HttpContext.Current.Session["AUTHHOSTED"] = drSetup["AccountName"].ToString();
                System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"] = drSetup["AccountPwd"].ToString();
                CPUserValues cpValues = RelaxedS.SetCPUserValues(drSetup["AccountName"].ToString());
                if (cpValues != null)
                    cpValues.Pwd = drSetup["AccountPwd"].ToString();

            }

            int tmplid = CoreCommon.xc2Int(ProvisionTemplateId);
            DataTable dtTemplate = new DataTable();
            dtTemplate = ctrlr.GetProvisionTemplate(ProvisionTemplateId);
            // Only the two-character type prefix is sent, matching the "SS"/"SC" codes used for
            // the tiles.
            string TemplateType = dtTemplate.Rows[0]["TemplateType"].ToString().Substring(0, 2); 

            string templateid = ProvisionTemplateId;

            string ScopeName = this.txtScopeName.Text;
            string Description = this.txtDescription.Text;
            // The full URL is the tenant prefix plus the typed part, but only the typed part is
            // validated.
            string Url = this.lblTetantUrl.Text + this.txtWAPUrl.Text;
            string PrimaryAdmin = this.txtPrimAdminName.Text;
            string PrimaryAdminEmail = this.txtPrimAdminEmail.Text;
            string SecondaryAdmin = this.txtSecAdminName.Text;
            string Requestor = this.RequesterNameValue.Text;
            string RequestorEmail = this.txtRequesterEmail.Text;

            ProvisioningResults results = new ProvisioningResults();
            try
            {
                string validationResults = ValidateRequiredFields(ScopeName, Description, this.txtWAPUrl.Text, PrimaryAdmin, PrimaryAdminEmail, SecondaryAdmin, Requestor, RequestorEmail);
                if (string.IsNullOrEmpty(validationResults))
                {
                    results = Belvovan.AdminBridge.Logic.Operations.CPProvisioning.MakeProvisioningRequest(ScopeName, Description, Url, TemplateType, templateid,
                                                                                        PrimaryAdmin, PrimaryAdminEmail, SecondaryAdmin,
                                                                                        Requestor, RequestorEmail);
                }
                else
                {
                    results.error = validationResults;
                }
            }
            catch (Exception ex)
            {
                // The exception becomes a user-facing message and is logged with its stack trace
                // instead of being rethrown.
                results.error = "Error occurred when placing the provisioning request. " + ex.Message + ". Please contact your SharePoint administrator for further details.";
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error occurred when placing end user provisioning request: " + ex.Message + " Trace: " + ex.StackTrace, Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch);                
            }

            return results;
            }
            finally
            {
                System.Web.HttpContext.Current.Session["AUTHHOSTED"] = savAcct;
                System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"] = savPwd;
            }
        }

 
        public object GetControlValues(string controlname)
        {
            object retval = "";

            switch (controlname)
            {
                case "SomeControl":
                    break;

                case "lstAssignedPolicies":
                    retval = new List<string>();
                    break;

            }


            return retval;
        }

        public Dictionary<string, string> GetPageErrorMessages()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Casts the base master page to xcAdminAction; any other master type makes this throw
        /// InvalidCastException.
        /// </summary>
        public xcAdminAction Master
        {
            get
            {
                return (xcAdminAction)base.Master;
            }
        }
        #endregion

    }
}
