/*
 * Runs the admin page for provisioning templates, with a grid view that lists them and an edit
 * view that creates or updates one. In the edit view the admin picks a base template by template
 * type and category, attaches property contracts and assigns governance policies. Most data work
 * goes to the controller built in Page_Init, which calls back into the page through the view
 * interface (InitControls, GetControlValues, GetPageErrorMessages). A cache key made on the first
 * load is kept in view state and in a cookie. The browse window opened by btnCustTemplate_Click
 * hands a chosen custom site back under that key, and InitializeChildParameters reads and then
 * removes it. Contract XML saved by the properties window reaches ctrlr.TemplateContracts through
 * the Ajax request handler, and the three property checkboxes mirror that dictionary.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;

using cp = cpPresenter.Presenter;
using cpi = cpPresenter.IView;
using xc = galsaRio.Logic;

using Belvovan.Lib;
using Belvovan.CommonCore;
using System.Web.Services;
using Belvovan.SPAccessAdmin;
using Telerik.Web.UI;
using xcAdmin.Logic;
using Belvovan.SPAccessCore;
using System.Web.Script.Serialization;
using galsaRio.Logic;
namespace xcAdmin
{
    public partial class xcProvisioningMaint : xcPage, cpi.IProvisionMgrView
    {
        /// <summary>
        /// Controller for this page, built with the page as its view. Every handler reads or
        /// changes its shared state: TheSPTemplates, TheCustomTemplates, TemplateContracts,
        /// GovPolicies and CurrentProvisionTemplateId.
        /// </summary>
        cp.xcProvisionMgrCtrlr ctrlr;

        /// <summary>
        /// Set to the newest key on each first load. The page's own handlers read their key from
        /// view state through PageCacheID instead.
        /// </summary>
        public static string cacheID;
        /// <summary>
        /// Gives CoreCommon.isMVC as the lower-case text "true" or "false", because bool.ToString
        /// returns "True" or "False" before ToLower.
        /// </summary>
        public string useMVC { get { return CoreCommon.isMVC.ToString().ToLower(); } }

        /// <summary>
        /// Builds menus and application state first, then the controller, so both exist before
        /// Page_Load and any control event runs.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.InitializeApplicationOnBegin();
            ctrlr = new cp.xcProvisionMgrCtrlr(this);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first GET makes a new key. Postbacks keep the key held in view state, so
            // the browse window and this page go on using the same cache entry.
            if (!Page.IsPostBack)
            {
                MenuCommon.PageLoad(this, true);
                // A GUID with its dashes removed, giving 32 hex characters that are used as a
                // cache key.
                string newCacheID = Guid.NewGuid().ToString().Replace("-", string.Empty);
                cacheID = newCacheID;
                // Kept in view state for the server handlers through PageCacheID. It is also sent
                // as an HttpOnly cookie because the static ChildPageParameters method has no view
                // state and can only find the key from the request cookie.
                ViewState["xcProvCacheID"] = newCacheID;
                Response.Cookies.Add(new HttpCookie("xcProvCacheID", newCacheID) { HttpOnly = true });
            }

            // Runs on every request. The postback flag lets the controller tell first-time setup
            // apart from later round trips.
            ctrlr.InitializeView(Page.IsPostBack);
            // The CSS class is added again on each request because ListItem attributes are not
            // kept in view state.
            if (radListNavigation.SelectedItem !=null)
                radListNavigation.SelectedItem.Attributes.Add("class", "selectedradio");
            // The progress template is rebuilt on every request from the localized "Processing"
            // text.
            UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");
        }

        /// <summary>
        /// Returns an empty string when view state holds no key, because Convert.ToString of null
        /// gives "".
        /// </summary>
        private string PageCacheID
        {
            get { return Convert.ToString(ViewState["xcProvCacheID"]); }
        }

        /// <summary>
        /// View-interface callback that sets the localized page title and passes it, with the help
        /// topic, to the master page.
        /// </summary>
        public void InitControls()
        {
            Title = xcAdminResources.ProvisioningProfileManagerResource;
            Master.SetTitle(this.Title);
            Master.SetHelp(Resources.Help.xcProvisioningMaint);
        }

        [WebMethod]
        public static String ChildPageParameters()
        {
            // Static page method called from script; it returns the value the browse window stored
            // under this user's cache key, or an empty string when nothing is cached yet.
            string userCacheID = MenuCommon.RequestCookieValue("xcProvCacheID");
            if (HttpContext.Current.Cache[userCacheID] != null)
            {
                return HttpContext.Current.Cache[userCacheID].ToString();
            }
            return "";
        }

        /// <summary>
        /// Does nothing until the browse window has stored its result under this page's key. After
        /// that it registers the chosen site, reloads the custom list and consumes the entry.
        /// </summary>
        protected void InitializeChildParameters(object sender, EventArgs e)
        {
            string pageCacheID = PageCacheID;
            if (Cache[pageCacheID] != null)
            {
                xcTemplateSiteParams retparams = null;
                string retvalue = galsaRio.Logic.CoreCommon.xc2string(Cache[pageCacheID]);
                try
                {
                    // The cached text is parsed as XML into xcTemplateSiteParams. Any exception
                    // leaves retparams null, which skips the creation step, but the lists are
                    // still reloaded and the entry is still removed.
                    retparams = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcTemplateSiteParams>(retvalue);
                }
                catch
                {
                    retparams = null;
                }

                if (retparams != null)
                {
                    // The checks run in order under elevated rights, and each runs only when the
                    // previous one returned an empty string. The first non-empty message goes to
                    // AlertMsgs, and then no config item is created.
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        string sErr = ProvisionActions.isWebPublishingEnabled(retparams.sSiteGuid, retparams.sWebGuid);
                        if (string.IsNullOrEmpty(sErr))
                            sErr = ProvisionActions.CheckCustomSiteExists(retparams.sWebName);
                        if (string.IsNullOrEmpty(sErr))
                            ProvisionActions.CreateConfigCustomTemplateListItem(retparams.sWebName, retparams.sSiteGuid, retparams.sWebGuid, retparams.sSiteUrl, retparams.sExpVersion);
                        else AlertMsgs.Add(sErr);
                    });
                }
                // Custom templates are reloaded after a possible new item, then filtered by the
                // current type and selected category. This needs radListNavigation to have a
                // selected item.
                ctrlr.TheCustomTemplates = ctrlr.LoadCustomTemplates();
                DataTable theFilteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheCustomTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedItem.Value);
                lstSPTemplates.DataSource = theFilteredList;
                lstSPTemplates.DataBind();
                lstSPTemplates.SelectedIndex = 0;
                // Removing the entry stops later postbacks from creating the same custom template
                // item again.
                Cache.Remove(pageCacheID);
                updEdit.Update();
            }
        }

        /// <summary>
        /// The category whose text is "Custom" filters the custom template table, and every other
        /// category filters the built-in table. The first row is then selected and the update panel
        /// refreshed.
        /// </summary>
        protected void radListNavigation_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataTable filteredList = new DataTable();
            if (radListNavigation.SelectedItem.Text == "Custom")
            {
                filteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheCustomTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedItem.Value);
            }
            else
            {
                filteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedItem.Value);
            }

            lstSPTemplates.DataSource = filteredList;
            lstSPTemplates.DataBind();
            lstSPTemplates.SelectedIndex = 0;
            ShowCustTemplateButton(radListNavigation.SelectedItem.Value);
            updEdit.Update();
        }

        /// <summary>
        /// Only the info label follows the tab. For example "Custom" shows lblcusttempinfo, while
        /// btnAddCustTemplate is hidden for every tab.
        /// </summary>
        protected void ShowCustTemplateButton(string TemplateTab)
        {
            bool bShow = (TemplateTab == "Custom");
            btnAddCustTemplate.Visible = false;
            lblcusttempinfo.Visible = bShow;
        }

        /// <summary>
        /// Fills the edit view for one template. An id below 1, such as the "-1" set by
        /// grdProvTemp_ItemCommand, takes the create branch with defaults; any other id loads that
        /// template's stored row, policies and contracts.
        /// </summary>
        protected void setupEditScreen(string ProvisionTemplateId)
        {
            //Reset screen...
            txtTempName.Text = "";
            txtDescription.Text = "";
            txtEndUserName.Text = "";

            //Load Master Pages list...
            drpMasterPage.Visible = galsaRio.Logic.SNames.IsTrue("SHOWMASTERPAGE");
            lblMasterPage.Visible = galsaRio.Logic.SNames.IsTrue("SHOWMASTERPAGE");
            if (galsaRio.Logic.SNames.IsTrue("SHOWMASTERPAGE"))
            {
                drpMasterPage.DataSource = ctrlr.GetMasterPages();
                drpMasterPage.DataTextField = "ItemText";
                drpMasterPage.DataValueField = "ItemValue";
                drpMasterPage.DataBind();
            }

            //Load Template Type list.
            drpTemplateType.DataSource = ctrlr.GetTemplateTypes(false);
            drpTemplateType.DataTextField = "DataTextField";
            drpTemplateType.DataValueField = "DataValueField";
            drpTemplateType.DataBind();

            //Set Category Names...
            radListNavigation.DataTextField = "DataCategoryField";
            radListNavigation.DataValueField = "DataCategoryField";

            //Set SharePoint Templates..
            lstSPTemplates.DataTextField = "DataTextField";
            lstSPTemplates.DataValueField = "DataValueField";

            // Contracts start empty for every edit. Only the update branch replaces them with the
            // template's stored contracts.
            ctrlr.TemplateContracts = new Dictionary<string, string>();
            int iProvisionTemplateId = galsaRio.Logic.CoreCommon.xc2Int(ProvisionTemplateId);

            ctrlr.GovPolicies = ctrlr.LoadGovPolicies();

            DataTable filteredList = new DataTable();
            // The additional settings panel and both policy lists are used only outside client
            // object model mode. Every policy step below has the same guard.
            pnlAdditionalSettings.Visible = !SPAccessC.isClientOM;
            if (iProvisionTemplateId < 1)
            {
                lblTemplateAction.Text = GetLocalResourceObject("lblTemplateActionCreate.Text").ToString();
                btnOK.Text = GetLocalResourceObject("btnCreateResource.Text").ToString();

                if (!SPAccessC.isClientOM)
                {
                    lstAvailablePolicies.DataSource = ctrlr.GovPolicies;
                    lstAssignedPolicies.DataSource = new DataTable();
                }
                // Picks the default type from the platform version: above SPV14 it selects "SS15",
                // otherwise "SS14".
                drpTemplateType.SelectedValue = Belvovan.SPAccessAdmin.SPACompatible.VersionNumber() > SPVersion.SPV14 ? "SS15" : "SS14";
                DataTable lstCategory = ctrlr.LoadCategoryNames(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue);
                radListNavigation.DataSource = lstCategory;
                radListNavigation.DataBind();

                // The first category is selected, and its value filters the built-in templates for
                // the base-template list.
                radListNavigation.SelectedIndex = 0;
                //Populate the SPTemplate list...
                filteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedValue);
                lstSPTemplates.DataSource = filteredList;
                lstSPTemplates.DataBind();
                lstSPTemplates.SelectedIndex = 0;




            }
            else
            {
                lblTemplateAction.Text = GetLocalResourceObject("lblTemplateActionUpdate.Text").ToString();
                btnOK.Text = GetLocalResourceObject("btnUpdateResource.Text").ToString();
                //Retrieve the Provision Template
                if (!SPAccessC.isClientOM)
                {
                    // The controller returns two tables: index 0 holds policies still available
                    // and index 1 holds those already assigned to this template.
                    List<DataTable> userPolicy = ctrlr.GetTemplatePolicyTables(iProvisionTemplateId);
                    lstAvailablePolicies.DataSource = userPolicy[0];
                    lstAssignedPolicies.DataSource = userPolicy[1];

                }

                // The first row of the template lookup supplies the name, descriptions, type and
                // base template shown below.
                DataRow drProvisionTemplate = ctrlr.GetProvisionTemplate(ProvisionTemplateId).Rows[0];

                //Set the values
                txtTempName.Text = drProvisionTemplate["Name"].ToString();
                txtDescription.Text = drProvisionTemplate["Description"].ToString();
                txtEndUserName.Text = drProvisionTemplate["EndUserName"].ToString();
                //Load list of SPTemplates and NavCategories based on TemplateType.
                drpTemplateType.SelectedValue = drProvisionTemplate["TemplateType"].ToString();

                // The category is found from the stored base template, so the radio list opens on
                // the tab that contains it. "Custom" switches the source to the custom template
                // table.
                String sCategoryName = ctrlr.GetCategoryNamesForBasTemplate(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue, drProvisionTemplate["BaseTemplate"].ToString());
                DataTable lstCategory = ctrlr.LoadCategoryNames(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue);
                radListNavigation.DataSource = lstCategory;
                radListNavigation.DataBind();
                radListNavigation.SelectedValue = sCategoryName;
                if (sCategoryName == "Custom")
                {
                    filteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheCustomTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedItem.Value);
                }
                else
                {
                    filteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedItem.Value);
                }
                lstSPTemplates.DataSource = filteredList;
                lstSPTemplates.DataBind();
                // The stored base template is reselected by value once the filtered list is bound.
                lstSPTemplates.SelectedValue = drProvisionTemplate["BaseTemplate"].ToString();
                ctrlr.TemplateContracts = ctrlr.GetTemplateDataContracts(ProvisionTemplateId);
            }
            if (!SPAccessC.isClientOM)
            {
                setSettingsLinksForTemplate();
                // The first two characters of the type value choose which contract links show. For
                // example "SS15" gives "SS", which hides the site-collection pair and drops any
                // SetCollection contract. The type value must be at least two characters long.
                setVisibleSettingsLinksByType(drpTemplateType.SelectedValue.Substring(0, 2));

                //Retrieve assigned gov policies and set source for allavailable and assigned gov policies

                lstAvailablePolicies.DataTextField = "Name";
                lstAvailablePolicies.DataValueField = "xcGovernancePolicyID";
                lstAvailablePolicies.DataBind();


                lstAssignedPolicies.DataTextField = "Name";
                lstAssignedPolicies.DataValueField = "xcGovernancePolicyID";
                lstAssignedPolicies.DataBind();





            }
            ShowCustTemplateButton(radListNavigation.SelectedItem.Value);
            if (radListNavigation.SelectedItem !=null)
                radListNavigation.SelectedItem.Attributes.Add("class", "selectedradio");
        }

        /// <summary>
        /// The "SELECT" entry leaves the lists unchanged and only refreshes the panel. Any real
        /// type reloads categories, selects the first one and filters the built-in templates by
        /// that category's text.
        /// </summary>
        protected void drpTemplateType_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            if (drpTemplateType.SelectedValue != "SELECT")
            {
                DataTable lstCategory = ctrlr.LoadCategoryNames(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue);
                radListNavigation.DataSource = lstCategory;
                radListNavigation.DataBind();

                radListNavigation.SelectedIndex = 0;
                if (radListNavigation.SelectedItem !=null)
                    radListNavigation.SelectedItem.Attributes.Add("class", "selectedradio");
                ShowCustTemplateButton(radListNavigation.SelectedItem.Value);
                DataTable filteredList = ctrlr.FilterTemplateByCategory(ctrlr.TheSPTemplates, drpTemplateType.SelectedValue, radListNavigation.SelectedItem.Text);
                lstSPTemplates.DataSource = filteredList;
                lstSPTemplates.DataBind();
                lstSPTemplates.SelectedIndex = 0;
                setVisibleSettingsLinksByType(drpTemplateType.SelectedValue.Substring(0, 2));
                
            }

            updEdit.Update();
        }

        /// <summary>
        /// Opens the browse page in "picktemplate" mode through a client Confirm call. CID carries
        /// this page's cache key, which the browse window later stores its result under.
        /// </summary>
        protected void btnCustTemplate_Click(object sender, EventArgs e)
        {
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                string action = "picktemplate";
                string sScript = "Confirm('@url?Action=@action&SSURL=@ssurl&CID=@cacheID&FarmID=@farmid&farmURL=@farmurl&GP=');";
                string farmURL = CoreCommon.GetHomeFarmUrl();
                string ssURL = CoreCommon.GetHomeFarmUrl();
                // The site URL is lower-cased and trimmed and loses any trailing '/' before the
                // layouts path and xcBrowse.aspx are appended.
                string myURL = SPAccessA.GetCurrentSite().Url.ToLower().Trim().TrimEnd(new char[] { '/' });
                myURL = myURL + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
                // "@url" is replaced first and leaves "@ssurl" and "@farmurl" untouched, since in
                // those a different character follows '@'. Both farm placeholders get the home
                // farm URL and id.
                string sTemplate= sScript.Replace("@url", myURL).Replace("@action", action).Replace("@ssurl", ssURL).Replace("@cacheID", PageCacheID).Replace("@farmid", SPAccessC.GetFarmId().ToString()).Replace("@farmurl", farmURL);
                ScriptManager.RegisterStartupScript(btnAddCustTemplate, typeof(xcButton), "launchScript1", sTemplate, true);
                updTemplateMgr.Update();});
        }

        /// <summary>
        /// Maps a control ID, lower-cased, to its contract key, and both the checkbox and the
        /// button of a pair map to the same key. For example "btnSetSiteProp" gives "SetSite"; any
        /// other ID gives "".
        /// </summary>
        protected string getContractName(string action)
        {
            string contractName = "";
            switch (action.ToLower())
            {
                case "chksetscprop":
                case "btnsetscprop":
                    contractName = "SetCollection";
                    break;
                case "chksetsiteprop":
                case "btnsetsiteprop":
                    contractName = "SetSite";
                    break;
                case "chksetlistprop":
                case "btnsetlistprop":
                    contractName = "SetListProperties";
                    break;
            }
            return contractName;
        }

        /// <summary>
        /// Asks the controller for the properties form URL for the contract and opens it on the
        /// client. The form's result comes back later through RadAjaxManager1_AjaxRequest with a
        /// "Save" argument.
        /// </summary>
        protected void editContract(string contractName)
        {
            string sMyUrl = ctrlr.GetPropertiesForm(contractName);

            string script = "OpenPropertiesWindow('" + sMyUrl + "');";
            ScriptManager.RegisterClientScriptBlock(btnOK, typeof(xcButton), "SetProperties", script, true);
            updEdit.Update();
        }

        /// <summary>
        /// Does nothing when the dictionary is empty or lacks the key. Otherwise it removes the
        /// contract and re-syncs the checkboxes.
        /// </summary>
        protected void deleteContract(string contractName)
        {
            if (ctrlr.TemplateContracts.Count == 0)
                return;
            if (ctrlr.TemplateContracts.ContainsKey(contractName))
            {
                ctrlr.TemplateContracts.Remove(contractName);
                setSettingsLinksForTemplate();
                updEdit.Update();
            }
        }

        /// <summary>
        /// Rebuilds the three checkboxes from the dictionary keys. An empty dictionary unchecks all
        /// three, and keys other than the three names are ignored.
        /// </summary>
        protected void setSettingsLinksForTemplate()
        {
            bool hasSetCollection = false;
            bool hasSetSite = false;
            bool hasSetListProperties = false;
            if (ctrlr.TemplateContracts.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvp in ctrlr.TemplateContracts)
                {
                    switch (kvp.Key)
                    {
                        case "SetCollection":
                            hasSetCollection = true;
                            break;
                        case "SetSite":
                            hasSetSite = true;
                            break;
                        case "SetListProperties":
                            hasSetListProperties = true;
                            break;
                    }
                }
            }
            chkSetSCProp.Checked = hasSetCollection;
            chkSetSiteProp.Checked = hasSetSite;
            chkSetListProp.Checked = hasSetListProperties;
        }

        /// <summary>
        /// Only type "SC" shows the site-collection pair. Any other type also removes a
        /// SetCollection contract, so it is not saved with a template that has no site collection.
        /// </summary>
        protected void setVisibleSettingsLinksByType(string type)
        {
            chkSetSCProp.Visible = (type == "SC");
            btnSetSCProp.Visible = (type == "SC");
            if (type != "SC" && ctrlr.TemplateContracts.ContainsKey("SetCollection"))
            {
                ctrlr.TemplateContracts.Remove("SetCollection");
            }
        }

        /// <summary>
        /// View-interface callback giving fixed keys mapped to localized validation texts from the
        /// page resources.
        /// </summary>
        public Dictionary<string, string> GetPageErrorMessages()
        {
            Dictionary<string, string> msgs = new Dictionary<string, string>() {
                {"EnterTemplateNameError",GetLocalResourceObject("EnterTemplateNameError").ToString()},
                {"EnterTemplateDescriptionError",GetLocalResourceObject("EnterTemplateDescriptionError").ToString()},
                {"EnterEndUserDescriptionError",GetLocalResourceObject("EnterEndUserDescriptionError").ToString()},
                {"SelectTemplateTypeError",GetLocalResourceObject("SelectTemplateTypeError").ToString()},
                {"SelectBaseSharePointTemplateError",GetLocalResourceObject("SelectBaseSharePointTemplateError").ToString()},
                {"DuplicateTemplateNameError",GetLocalResourceObject("DuplicateTemplateNameError").ToString()}
            };
            return msgs;
        }

        /// <summary>
        /// View-interface callback giving the controller form values by control name. Text boxes
        /// come back trimmed, the policy list comes back as a List&lt;string&gt; of policy ids, and
        /// an unknown name gives "".
        /// </summary>
        public object GetControlValues(string controlname)
        {
            object retvalue = "";

            switch (controlname)
            {
                case "txtTempName":
                    retvalue = this.txtTempName.Text.Trim();
                    break;
                case "txtDescription":
                    retvalue = this.txtDescription.Text.Trim();
                    break;
                case "txtEndUserName":
                    retvalue = this.txtEndUserName.Text.Trim();
                    break;
                case "drpTemplateType":
                    retvalue = this.drpTemplateType.SelectedValue.ToString();
                    break;
                case "lstSPTemplates":
                    retvalue = this.lstSPTemplates.SelectedValue.ToString();
                    break;
                case "lstAssignedPolicies":
                    List<string> selectedPolicies = new List<string>();
                    // In client object model mode the policy list stays empty, matching the hidden
                    // settings panel.
                    if (!SPAccessC.isClientOM)
                    {

                        foreach (RadListBoxItem tpps in this.lstAssignedPolicies.Items)
                            selectedPolicies.Add(tpps.Value);
                    }
                    retvalue = selectedPolicies;
                    break;
            }
            return retvalue;
        }

        #region button events

        /// <summary>
        /// CurrentProvisionTemplateId is "-1" for a new template. On success the page returns to
        /// the grid and rebinds it. A false result shows the controller's messages, and an
        /// exception shows its message, both in the edit panel.
        /// </summary>
        protected void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                bool updated = ctrlr.UpdateProvisionTemplate(ctrlr.CurrentProvisionTemplateId);
                if (updated)
                {
                    mvProvisionTemplates.SetActiveView(vwTemplateGrid);
                    grdProvTemp.Rebind();
                    updTemplateMgr.Update();
                }
                else
                {
                    string errorMessage = ctrlr.GetErrorMessages();
                    MenuCommon.ShowMessage(btnOK, "", errorMessage, updEdit, MsgImageType.Error);
                }
            }
            catch (Exception ex)
            {
                MenuCommon.ShowMessage(btnOK, "", "Unable to update Menu. Reason: " + ex.Message, updEdit, MsgImageType.Error);
            }
        }

        /// <summary>
        /// Maps the clicked button's ID to a contract and opens that contract's properties window.
        /// </summary>
        protected void btnProperties_Click(object sender, EventArgs e)
        {
            xcButton b = (xcButton)sender;
            string contractName = getContractName(b.ID);
            editContract(contractName);
        }

        /// <summary>
        /// Checking a box opens the properties window for its contract, and unchecking removes that
        /// contract from TemplateContracts.
        /// </summary>
        protected void chkProperties_CheckedChanged(object sender, EventArgs e)
        {
            xcCheckBox c = (xcCheckBox)sender;
            string contractName = getContractName(c.ID);
            if (c.Checked)
            {
                editContract(contractName);
            }
            else
            {
                deleteContract(contractName);
            }

        }

        /// <summary>
        /// Leaves the edit view without saving, so only saves made earlier reach the grid on
        /// rebind.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            mvProvisionTemplates.SetActiveView(vwTemplateGrid);
            grdProvTemp.Rebind();
            updTemplateMgr.Update();
        }


        #endregion

        #region grid events

        /// <summary>
        /// The grid asks for data on each Rebind and whenever paging or sorting needs it, so the
        /// templates are loaded fresh each time.
        /// </summary>
        protected void grdProvTemp_NeedDataSource(object source, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            grdProvTemp.DataSource = ctrlr.LoadProvisionTemplates();
        }

        protected void grdProvTemp_SortCommand(object source, GridSortCommandEventArgs e)
        {
            updTemplateMgr.Update();
        }

        protected void grdProvTemp_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            updgrd.Update();
            // A page size below 1 is cancelled, so the grid keeps its current size.
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }

        protected void grdProvTemp_PageIndexChanged(object source, GridPageChangedEventArgs e)

        {
            updgrd.Update();
        }

        protected void grdProvTemp_ItemCommand(object source, GridCommandEventArgs e)
        {
            // An expired session cancels every command and shows the timeout message.
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(pnlTemplates, xcAdminResources.SessionTimedOut, updTemplateMgr);
                e.Canceled = true;
                return;
            }
            // Reset before every command, so an insert starts from "-1" and takes the create
            // branch of setupEditScreen.
            ctrlr.CurrentProvisionTemplateId = "-1";
            switch (e.CommandName)
            {
                case RadGrid.InitInsertCommandName:
                case "EditSelected":
                    e.Canceled = true;
                    if (e.CommandName == "EditSelected")
                    {
                        // Edit uses the first selected row. The toolbar enables Edit only when
                        // exactly one row is selected.
                        var item = (GridDataItem)grdProvTemp.SelectedItems[0];
                        ctrlr.CurrentProvisionTemplateId = item["xcProvisionTemplateId"].Text;
                    }
                    setupEditScreen(ctrlr.CurrentProvisionTemplateId);
                    mvProvisionTemplates.SetActiveView(vwTemplateEdit);
                    updTemplateMgr.Update();
                    break;
                case "DeleteSelectedTemplate":
                    if (grdProvTemp.SelectedItems.Count > 0)
                    {
                        // Ids are collected first and then deleted one by one, followed by a
                        // single rebind.
                        var getsel = (from GridDataItem row in grdProvTemp.SelectedItems
                                      select row["xcProvisionTemplateId"].Text).ToList();

                        foreach (string ProvTemplateId in getsel)
                        {
                            ctrlr.DeleteProvisionTemplate(ProvTemplateId);
                        }
                        grdProvTemp.Rebind();
                        updTemplateMgr.Update();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Syncs a row's selection with its checkbox. The header box ends up checked only when
        /// every row box is checked; for example, with three rows and two checked it stays
        /// unchecked.
        /// </summary>
        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            ((sender as CheckBox).NamingContainer as GridDataItem).Selected = chk.Checked;
            bool checkHeader = true;
            int iSel = 0;
            foreach (GridDataItem item in grdProvTemp.MasterTableView.Items)
            {
                if (((item.FindControl("chkRowSelect") as CheckBox).Checked))
                    iSel = iSel + 1;
                else
                    checkHeader = false;
            }
            ((grdProvTemp.MasterTableView.GetItems(GridItemType.Header)[0] as GridHeaderItem).FindControl("chkHeaderSelect") as CheckBox).Checked = checkHeader;
            EnableDisableToolBar();
        }

        /// <summary>
        /// The header box sets every row's checkbox and selection to its own state, then refreshes
        /// the toolbar buttons.
        /// </summary>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox headerCheckBox = (sender as CheckBox);
            int iSel = 0;
            foreach (GridDataItem dataItem in grdProvTemp.MasterTableView.Items)
            {
                if (headerCheckBox.Checked)
                    iSel = iSel + 1;
                (dataItem.FindControl("chkRowSelect") as CheckBox).Checked = headerCheckBox.Checked;
                dataItem.Selected = headerCheckBox.Checked;
            }
            EnableDisableToolBar();
        }


        /// <summary>
        /// Edit is enabled only when exactly one row is selected, and Delete when at least one is.
        /// For example, two rows enable Delete only, and zero rows disable both.
        /// </summary>
        protected void EnableDisableToolBar()
        {
            Control toolbar = grdProvTemp.MasterTableView.GetItems(GridItemType.CommandItem)[0] as GridCommandItem;
            (toolbar.FindControl("btnEdit") as RadButton).Enabled = (grdProvTemp.SelectedItems.Count == 1);
            (toolbar.FindControl("btnDelete") as RadButton).Enabled = (grdProvTemp.SelectedItems.Count > 0);
        }

        /// <summary>
        /// The argument is comma-separated. "Save,key" loads contract XML from the cache under that
        /// key, parses it to find its job code, and stores the raw XML under that code, replacing
        /// any earlier entry. Any non-null argument re-syncs the checkboxes.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument != null)
            {

                String[] arg = e.Argument.Split(',');
                if (arg[0] == "Save")
                {
                    object result = null;
                    // The key is trimmed, so "Save, abc" looks up "abc".
                    string cacheKey = arg[1].Trim();
                    xcJobDataContract contract = null;
                    xcSecurity.RunWithElevatedPrivileges(() =>
                        result = xcCache.getStoredCacheObject(cacheKey, true));
                    if (result != null)
                    {
                        contract = CoreCommon.DeserializeXMLToObject<xcJobDataContract>(result.ToString());
                        if (ctrlr.TemplateContracts.ContainsKey(contract.sJobCode))
                        {
                            ctrlr.TemplateContracts[contract.sJobCode] = result.ToString();
                        }
                        else
                        {
                            ctrlr.TemplateContracts.Add(contract.sJobCode, result.ToString());
                        }
                    }
                }
                setSettingsLinksForTemplate();
                updEdit.Update();
            }
        }

        /// <summary>
        /// Typed access to the master page. The cast throws InvalidCastException if the page runs
        /// under a master of another type.
        /// </summary>
        public xcAdminAction Master
        {
            get { return (xcAdminAction)this.Page.Master; }
        }
        #endregion

    }
}
