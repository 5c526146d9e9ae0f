/*
 * Builds an advanced site search form, turns the criteria into a space-separated token string, and
 * either opens the search-results report with that string or stores it as scheduled-job
 * parameters. Page_Load rebuilds the optional taxonomy grid on every request, fills the dropdowns
 * and sets the root scope only on first load, and attaches button and scheduler handlers on every
 * request. OnLoadComplete then fills the permission list. A search runs ValidateForm,
 * EncodeCriteria and Search in that order. Scheduling wraps the same encoded string in parameter
 * XML, and Jobscheduler_AfterLoad feeds it back through DecodeCriteria so an edited schedule shows
 * its saved criteria.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Belvovan.Core.OuterModel.CommonProcessing;
using xcAdmin.Logic;
using Belvovan.Lib;
using galsaRio.Logic;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using galsaRio.Search;
using Belvovan.SPObjects;

namespace xcAdmin
{
    /// <summary>
    /// Search page on top of xcReportPage. The form controls below are the criteria inputs, and the
    /// search and reset buttons belong to the master page.
    /// </summary>
    public class xcSearch : xcReportPage
    {
        /// <summary>
        /// Partial-render panel around the criteria. ResetCriteria refreshes it, and
        /// btnSearch_Click shows validation messages through it.
        /// </summary>
        protected UpdatePanel upCriteria;
        /// <summary>
        /// People picker found inside ctrlPeopleEditor under the ID "pplEditor" on every load. It
        /// allows an empty value and a single selection, and its accounts become the USER token.
        /// </summary>
        IxcPeopleEditor objEditor;
        /// <summary>
        /// Loaded dynamically only when showCustomProperties is true and stays null otherwise, so
        /// every cast of it below sits behind a showCustomProperties check.
        /// </summary>
        protected UserControl taxonomyGrid;
        /// <summary>
        /// Per-request cache behind CustomProperties. ResetCriteria sets it to null so that the
        /// next access fetches the list again.
        /// </summary>
        private List<CustomPropertiesData> m_CustomProperties;
        protected xcPanel XcPanel1;
        protected xcLabel lblSName;
        protected xcTextBox txtNAME;
        protected xcLabel lblCreated;
        protected xcDropDownList drpCreatedOp;
        protected xcDatePicker dtCREATED;
        protected xcLabel lblURL;
        protected xcTextBox txtURL;
        protected xcLabel lblModified;
        protected xcDropDownList drpModifiedOp;
        protected xcDatePicker dtMODIFIED;
        protected xcLabel lblTemplate;
        protected xcDropDownList drpUsedOrNotTemplate;
        protected xcDropDownList drpTEMPLATE;
        protected xcLabel lblPages;
        protected xcDropDownList drpPagesOp;
        protected xcTextBox txtPAGES;
        protected xcLabel lblWebParts;
        protected xcDropDownList drpUsedOrNotWebParts;
        protected xcDropDownList drpWEBPARTS;
        protected xcLabel lblStorage;
        protected xcDropDownList drpSizeOp;
        protected xcTextBox txtSIZE;
        protected xcLabel lblMasterPage;
        protected xcDropDownList drpUsedOrNotMasterPage;
        protected xcDropDownList drpMASTERPAGE;
        protected xcLabel lblQuota;
        protected xcDropDownList drpQuotaOp;
        protected xcTextBox txtQUOTA;
        protected xcLabel lblTheme;
        protected xcDropDownList drpUsedOrNotTheme;
        protected xcDropDownList drpTHEME;
        protected xcLabel lblPQuota;
        protected xcDropDownList drpPQuotaOp;
        protected xcTextBox txtPQUOTA;
        protected xcLabel lblSecurity;
        protected xcRadioButton rbAny;
        protected xcRadioButton rbInherited;
        protected xcRadioButton rbUnique;
        protected xcLabel lblUser;
        protected xcPanel pnlPicker;
        protected PeopleEditorControl ctrlPeopleEditor;
        protected xcLabel lblPermission;
        protected xcDropDownList drpPERM;
        protected xcLabel lblCustomProperties;
        protected PlaceHolder CustomPropertiesPlaceHolder;

        /// <summary>
        /// Both buttons come from the master page. Their Click handlers are attached in Page_Load
        /// on every request.
        /// </summary>
        protected xcButton btnSearch { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }

        /// <summary>
        /// Lazily fetched with three empty Guids on first access in a request. The same entry
        /// objects are bound to the taxonomy grid and receive SelectedValues from DecodeCriteria
        /// and GetSelectedCustomProperties.
        /// </summary>
        public List<CustomPropertiesData> CustomProperties
        {
            get
            {
                if (m_CustomProperties == null)
                {
                    m_CustomProperties = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetCustomProperties(Guid.Empty, Guid.Empty, Guid.Empty);
                }
                return m_CustomProperties;
            }
            set
            {
                m_CustomProperties = value;
            }
        }

        public bool showCustomProperties
        {
            get
            {
                // Recomputed on every read, including a new GetStamp call. It is true only when
                // the version is at least SPV14, the stamp's isML check for "MetaData" passes, and
                // IsFoundationOnly is false.
                xcStandardLib.BelvovanValue stamp = Belvovan.Core.Logic.Details.CPLicenseActivator.GetStamp(SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true);
                return Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 && stamp.isML("MetaData") && !SPAccess.IsFoundationOnly();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            MenuCommon.PageLoad(this, false);

            // The grid is created and added on postbacks too, because ASP.NET does not recreate
            // dynamically added controls. Without it, the grid rows read by
            // GetSelectedCustomProperties would not exist.
            if (showCustomProperties)
            {
                lblCustomProperties.Visible = true;
                taxonomyGrid = (UserControls.xcTaxonomyGrid)LoadControl(CoreCommon.FSLayoutsBelvovan() + "UserControls/xcTaxonomyGrid.ascx");
                UserControls.xcTaxonomyGrid taxonomyGridControl = (UserControls.xcTaxonomyGrid)taxonomyGrid;
                CustomPropertiesPlaceHolder.Controls.Add(taxonomyGrid);
                taxonomyGridControl.IsMulti = true;
                // GetSelectedCustomProperties reads this DataSource back as a fallback when a grid
                // row's cell texts do not match a cached entry.
                taxonomyGridControl.Grid.DataSource = CustomProperties;
                taxonomyGridControl.Grid.ShowHeader = false;
            }


            // First-load setup. Dropdown items and the root scope persist across postbacks, so
            // they are built only once.
            if (!IsPostBack)
            {
                myMaster.HelpLink = Resources.Help.AdvancedSearch;
                myMaster.HelpLinkResults = Resources.Help.ResultsB;

                //Populate fields to be searched: the Root object
                TopType = Actions.GetRootType(this);
                // TopType and TopGuid must be set before PopulateDDs, which builds its SQL
                // parameters from them. Schedule_getParmsXML later stores them as RootType and
                // RootGuid.
                TopGuid = Actions.EnsureGuid(TopType, Actions.GetGuid(this));


                PopulateDDs();


                //apply the search on page when pressing Enter in corresponding textboxes
                xcTextBox[] tbs = new xcTextBox[] { txtNAME, txtURL, txtPAGES, txtPQUOTA, txtQUOTA, txtSIZE };
                // Pressing Enter in any of these six textboxes triggers btnSearch.
                foreach (xcTextBox tb in tbs)
                {
                    SearchCommon.SetClickOnEnter(tb, btnSearch);
                }

                // Restricts the tree and its quick search to site nodes.
                TreeBuilder1.trvTB.Mode = "SITE";
                TreeBuilder1.QuickSearch.SetMode("SITE");

                btnCancel.Visible = false;
                myMaster.SetTitle(this.Title);


                //Has current user permission on selected sites/files?
                lblPermission.Text = xcAdminResources.hasPermissions;

                myMaster.setPanelText("itemSchedule", xcAdminResources.Schedule);

                // The job code matches the REPORT name that Search puts into the viewer URL.
                myMaster.isSchedulingAvailable = true;

                myMaster.jobSchedule.ParentActionMode = "Report";
                myMaster.jobSchedule.sJobCode = "xcrSearchResults";

                //force width for the Multi party selection option control
                drpUsedOrNotMasterPage.Width = 102;
                drpUsedOrNotTheme.Width = 102;
                drpUsedOrNotWebParts.Width = 102;
                drpUsedOrNotTemplate.Width = 102;

                MenuCommon.SetFocusLater(txtNAME);
                SetCtrlsVisibility();

            }

            // Attached on every request, because event wiring is not kept across postbacks.
            // Without it, clicks on the master buttons would not reach this page.
            btnSearch.Click += new EventHandler(btnSearch_Click);
            btnReset.Click += new EventHandler(btnReset_Click);

            //no message for valid date strings
            dtCREATED.ToolTip = "";
            // Cleared on every request so the date pickers show no tooltip.
            dtMODIFIED.ToolTip = "";



            //event when scheduling
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(Schedule_getParmsXML);

            //Handle some of the fields below when post-back is due to
            //delete button hitting
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(Jobscheduler_AfterLoad);

            //Schedule: Email Permission validation for BAs
            myMaster.scheduleControl.bBAPreventEmail = false;
            // bBAPreventEmail is reset to false on every request. It becomes true only when the
            // BAPreventScheduledEmail setting equals "true" (case-insensitive) and the user is a
            // BA admin.
            if (CoreCommon.xc2string(LibCommon.getAppSettings("BAPreventScheduledEmail")).ToLower() == "true" && isUserBAdmin)
            {
                myMaster.scheduleControl.bBAPreventEmail = true;
            }

            // Looked up on every request, because the field is not kept across postbacks.
            // ValidateForm also rejects more than one user, on top of the single-select setting.
            objEditor = (IxcPeopleEditor)ctrlPeopleEditor.FindControl("pplEditor");
            objEditor.SetAllowEmpty(true);
            objEditor.SetMultiSelect(false);

            // Deep link: on first load, a Criteria query value has its semicolons turned back into
            // spaces, which restores the token separators that Search converts to semicolons. The
            // search then runs at once and the results show on load.
            if (!IsPostBack && Request.QueryString["Criteria"] != null)
            {
                //Search it..
                Search(Request.QueryString["Criteria"].Replace(";", " "));
                //Load the results
                myMaster.showResultsOnLoad = true;
            }

        }

        /// <summary>
        /// With the client object model, hides the pages, size, quota and second quota inputs along
        /// with their operators and labels. It is called only from the first-load block.
        /// </summary>
        void SetCtrlsVisibility()
        {
            {
                if (Belvovan.SPAccessCore.SPAccessC.isClientOM)
                {
                    txtPAGES.Visible = false;
                    txtSIZE.Visible = false;
                    txtQUOTA.Visible = false;
                    txtPQUOTA.Visible = false;
                    lblPQuota.Visible = false;
                    drpPQuotaOp.Visible = false;
                    drpQuotaOp.Visible = false;
                    lblQuota.Visible = false;
                    lblStorage.Visible = false;
                    drpSizeOp.Visible = false;
                    lblPages.Visible = false;
                    drpPagesOp.Visible = false;
                }
            }
        }
        /// <summary>
        /// Fill protection fields when the Schedule window is dismissed.
        /// </summary>
        protected override void Jobscheduler_AfterLoad(object sender, EventArgs e)
        {
            //backup parameter data from schedule window

            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update")
            {
                // Runs only on first load in Update mode, when an existing schedule is opened. It
                // reads the parameter XML saved by Schedule_getParmsXML.
                string xmlParms = myMaster.jobSchedule.parmXML;
                PropertyDict oParms = new PropertyDict();
                Dictionary<string, object> dictionary = xcSchedule.turnXMLParametersIntoHashtable(xmlParms);
                // DecodeName reverses the EncodeName applied when saving, which restores the
                // spaces between tokens. The dictionary indexer throws if the XML has no
                // SearchCriteria item.
                string strCriteria = System.Xml.XmlConvert.DecodeName((string)dictionary["SearchCriteria"]);
                DecodeCriteria(strCriteria);
            }
        }


        //Needs to happen when saving the schedule, prior to making the call to the wcf.
        protected override void Schedule_getParmsXML(object sender, scheduleEventArgs e)
        {

            // ValidateForm fills sMessage, and those messages are copied into the scheduler's own
            // message array so that window can show them.
            ValidateForm();

            //save form elements in case the scheduler window is aborted (xcSchedule)
            sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);

            //Turn the parameters up for the search results job, into XML to send to Schedule.WCF...
            //The operation decides what to do with them by nature of xcSchedule, xcJobmain.di and 
            //the "PartyType" value.
            string strCriteria = EncodeCriteria();
            StringBuilder xmlString = new StringBuilder();
            // XmlConvert.EncodeName escapes characters that are not allowed in XML names, so a
            // space becomes "_x0020_". This keeps token separators and other characters intact
            // inside the value element.
            xmlString.Append("<Parameters><item><key>SearchCriteria</key><value>" + System.Xml.XmlConvert.EncodeName(strCriteria) + "</value></item>");
            // TopType and TopGuid are written unescaped. They give the job the same root scope the
            // page used for its dropdowns.
            xmlString.Append("<item><key>RootType</key><value>" + TopType + "</value></item>");
            xmlString.Append("<item><key>RootGuid</key><value>" + TopGuid + "</value></item>");
            xmlString.Append("</Parameters>");
            myMaster.jobSchedule.parmXML = xmlString.ToString();
            // The current tree selection is serialized next to the parameters so the job runs on
            // the same sites.
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());


            // Reports success to the scheduler after both XML strings are in place.
            e.isGood = true;
        }


        /// <summary>
        /// PopulatePerm runs here, after every control's Load event and therefore after Page_Load.
        /// It runs only on first load, because the permission items persist across postbacks.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            if (!IsPostBack)
            {
                PopulatePerm();
            }
        }



        /// <summary>
        /// Overriden as we have date validation
        /// </summary>
        /// <returns></returns>
        protected override bool ValidateForm()
        {
            // Messages go into fixed slots of sMessage: 0 for the created date, 1 for the modified
            // date and 6 for the single-user rule. The numeric check gets the four textboxes,
            // their label texts and the value 2.
            bool bRet = true;
            WebControl focusCtrl = null;

            if (dtCREATED.SelectedDate != null)
            {
                bRet = Belvovan.CommonCore.Validation.Validations.ValidateDateWithCulture(dtCREATED.SelectedDate.Value.ToShortDateString(), lblCreated.Text, culture, out sMessage[0]);
            }
            if (dtMODIFIED.SelectedDate != null)
            {
                // Uses &=, so the modified date is checked even when the created date already
                // failed.
                bRet &= Belvovan.CommonCore.Validation.Validations.ValidateDateWithCulture(dtMODIFIED.SelectedDate.Value.ToShortDateString(), lblModified.Text, culture, out sMessage[1]);
            }

            xcTextBox[] ctrls = new xcTextBox[] { txtPAGES, txtPQUOTA, txtQUOTA, txtSIZE };
            string[] descs = new string[] { lblPages.Text, lblPQuota.Text, lblQuota.Text, lblStorage.Text };

            // && skips the numeric check once a date has failed, so at most the date messages are
            // reported in that case.
            bRet = bRet && Belvovan.AdminBridge.Logic.Bridge.Validation.ValidateNumericFields(ctrls, descs, sMessage, 2, ref focusCtrl);
            // Commas become semicolons, so any separator means more than one account. For example,
            // "dom\a,dom\b" becomes "dom\a;dom\b", contains ';', and fails.
            if (objEditor.GetUsers(false).Replace(",", ";").Contains(";"))
            {
                bRet = false;
                sMessage[6] = xcAdminResources.SingleUserAllowed;
            }
            return bRet;
        }
        //After the page's tree nodes are found, deal with permissions
        public void PopulatePerm()
        {
            //want this to be based on friendly names, NOT guids
            //we want the combination of the permissions in a common list...
            PTTreeNode ptTreeNode = SelectionCommonA.getCommonScope(myMaster.Selection.SelectionList);

            // The permission list is built for the closest scope that all selected nodes share.
            string strGuid = ptTreeNode.guid.ToString();
            string strType = ptTreeNode.type.ToString();

            // Column 0 of the first table supplies the item text and column 1 the value. An empty
            // table leaves drpPERM with no items.
            DataSet ds = CPReportsCommon.PopulatePermissions("", strGuid, strType, SessionId,
                                                true, false, myMaster.Selection.SelectionList, false);
            DataTable dt = ds.Tables[0];


            int i, iRows = dt.Rows.Count;

            for (i = 0; i < iRows; i++)
            {
                DataRow dr = dt.Rows[i];
                //this will be a MULTIROLE, which will not map to a ROLE
                //because doing so creates the possibility of duplicate names within the left-side control.
                drpPERM.Items.Add(new RadComboBoxItem((string)dr[0], (string)dr[1]));

                // The first row is preselected. EncodeCriteria only encodes an index above 0, so
                // this first row acts as the no-filter choice, and ResetCriteria returns to it.
                if (i == 0)
                {
                    drpPERM.SelectedValue = (string)dr[1];
                }
            }

        }
        //fill up the dropdowns from the db
        public void PopulateDDs()
        {
            //same for all dropdowns, but we may have to adapt this IF we want
            //to show sub sites' content as well.
            Dictionary<string, object> sqlparams = CPReportsCommon.GetRootParams(TopType, TopGuid);

            // The connection is closed in the finally block even if one of the populate calls
            // throws.
            WebDataManager wdm = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
            // Parallel arrays: index i pairs an SQL key, a command and a dropdown. Web parts use
            // an empty key and a command chosen by isClientOM.
            string[] sqlkeys = new string[] { "Template", "MasterPage", "Theme", "" };
            string[] cmdkeys = new string[] { "GET_DD_DATA", "GET_DD_DATA", "GET_DD_DATA", Belvovan.SPAccessCore.SPAccessC.isClientOM ? "GET_DD_WEBPARTS_ALL" : "GET_DD_WEBPARTS" };
            xcDropDownList[] dds = new xcDropDownList[] { drpTEMPLATE, drpMASTERPAGE, drpTHEME, drpWEBPARTS };
            try
            {
                for (int i = 0; i < dds.Length; i++)
                {
                    CPReportsCommon.PopulateDDFromDB(cmdkeys[i], wdm, sqlkeys[i], sqlparams, dds[i]);
                }
            }
            finally
            {
                wdm.CloseAll();
            }
            //we need a separate mechanism to populate this one
            //we only get two items, just use a "fixed" approach

            xcDropDownList[] ddsop = new xcDropDownList[] { drpUsedOrNotTemplate, drpUsedOrNotWebParts, drpUsedOrNotMasterPage, drpUsedOrNotTheme };
            // Each used/not-used selector gets exactly two items whose values, "@like" and
            // "@notlike", are prefixed to or passed with the chosen value in EncodeCriteria.
            for (int i = 0; i < ddsop.Length; i++)
            {
                RadComboBoxItem ddused = new RadComboBoxItem(xcAdminResources.SearchUsed, "@like");
                RadComboBoxItem ddnotused = new RadComboBoxItem(xcAdminResources.SearchNotUsed, "@notlike");
                ddsop[i].Items.Add(ddused);
                ddsop[i].Items.Add(ddnotused);
            }
        }

        /// <summary>
        /// Returns only the custom properties whose row picker has at least one selected Guid. It
        /// writes those Guids into the cached CustomProperties entries and returns an empty list
        /// when custom properties are hidden.
        /// </summary>
        private List<CustomPropertiesData> GetSelectedCustomProperties()
        {
            List<CustomPropertiesData> listProps = new List<CustomPropertiesData>();

            if (showCustomProperties)
            {
                foreach (GridDataItem item in ((UserControls.xcTaxonomyGrid)taxonomyGrid).Grid.Items)
                {
                    // Matches a grid row to a cached entry by comparing column name, term store
                    // and term set with the row's cell texts.
                    var existping = CustomProperties.Where(p => p.ColumnInternalName.ToString() == item["ColumnInternalName"].Text && 					p.TermStoreGuid.ToString() == item["TermStoreGuid"].Text && 
						p.TermSetGuid.ToString() == item["TermSetGuid"].Text).FirstOrDefault();

                    // Fallback when the cell texts do not match: the bound list's entry at the
                    // row's ItemIndex supplies the three keys, which are then looked up in
                    // CustomProperties.
                    if (existping == null && ((UserControls.xcTaxonomyGrid)taxonomyGrid).Grid.DataSource != null && ((UserControls.xcTaxonomyGrid)taxonomyGrid).Grid.DataSource is List<CustomPropertiesData>)
                    {
                        List<CustomPropertiesData> CreatedCustomProperties = ((UserControls.xcTaxonomyGrid)taxonomyGrid).Grid.DataSource as List<CustomPropertiesData>;

                        existping = CustomProperties.Where(p => p.ColumnInternalName.ToString() == CreatedCustomProperties[item.ItemIndex].ColumnInternalName && p.TermStoreGuid.ToString() == CreatedCustomProperties[item.ItemIndex].TermStoreGuid.ToString() && p.TermSetGuid.ToString() == CreatedCustomProperties[item.ItemIndex].TermSetGuid.ToString()).FirstOrDefault();
                    }

                    // Rows that match no entry are skipped, as are pickers with nothing selected.
                    if (existping != null)
                    {
                        UserControls.xcTaxonomyPicker xpicker = item.FindControl("TaxonomyPicker") as UserControls.xcTaxonomyPicker;
                        if ((xpicker != null) && (xpicker.SelectedGuids.Count > 0))
                        {
                            existping.SelectedValues = xpicker.SelectedGuids;
                            listProps.Add(existping);
                        }
                    }

                }
            }

            return listProps;
        }
        /// <summary>
        /// Builds tokens in a fixed order: name, URL, the four numeric fields, dates, template,
        /// theme, web parts, permission, master page, user, security and custom properties. Each
        /// token ends with a space, and the trailing spaces are trimmed at the end.
        /// </summary>
        public string EncodeCriteria()
        {
            //coded in an alike way to the old search we used 4.1 (which can potentially be reused),
            //because the tokens that come in the XML are used in Search.Do
            //first specific 3-piece encodings:

            decimal d;
            // The second quota value is rounded to two decimals and written back into the textbox,
            // so the form shows what was sent. Decimal rounding is to even, so 2.345 becomes 2.34.
            if (txtPQUOTA.Text.Trim() != "" && decimal.TryParse(txtPQUOTA.Text, out d))
            {
                txtPQUOTA.Text = Math.Round(d, 2).ToString();
            }

            StringBuilder result = new StringBuilder(150);
            // NAME and URL are encoded without an operator dropdown.
            result.Append(SearchCommon.Encode3PieceValue(null, txtNAME));
            result.Append(SearchCommon.Encode3PieceValue(null, txtURL));

            //otherwise the decimals come otu wrong
            result.Append(SearchCommon.Encode3PieceValue(drpPagesOp, txtPAGES));
            result.Append(SearchCommon.Encode3PieceValue(drpQuotaOp, txtQUOTA));
            result.Append(SearchCommon.Encode3PieceValue(drpSizeOp, txtSIZE));
            result.Append(SearchCommon.Encode3PieceValue(drpPQuotaOp, txtPQUOTA));

            //date fields
            if (dtCREATED.SelectedDate != null)
            {
                // Date tokens are added only when a date is picked, so an empty picker sends
                // nothing.
                result.Append(SearchCommon.Encode3PieceValue(drpCreatedOp, dtCREATED));
            }
            if (dtMODIFIED.SelectedDate != null)
            {
                result.Append(SearchCommon.Encode3PieceValue(drpModifiedOp, dtMODIFIED));
            }

            //now 2-piece encodings: attribute type and comma separated values.
            //Special treatment for template, it might also be "NONE", thus use op

            string strDivider = SearchCommon.sDivider.ToString();

            // Adds nothing when no item is selected or the value is "NONE". ID.Substring(3)
            // removes the three-letter prefix, turning drpTEMPLATE into "TEMPLATE", followed by
            // the divider, "S", the divider and the used/not-used value joined directly to the
            // template value.
            if ((drpTEMPLATE.SelectedIndex >= 0) && (drpTEMPLATE.SelectedItem.Value != "NONE"))
            {
                result.Append(drpTEMPLATE.ID.Substring(3) + SearchCommon.sDivider.ToString() + "S" + strDivider + drpUsedOrNotTemplate.SelectedItem.Value + drpTEMPLATE.SelectedItem.Value + " ");
            }


            // Theme and web parts take their used/not-used value as the operator.
            result.Append(SearchCommon.EncodeDDValue(drpTHEME, drpUsedOrNotTheme.SelectedItem.Value));
            result.Append(SearchCommon.EncodeDDValue(drpWEBPARTS, drpUsedOrNotWebParts.SelectedItem.Value));

            //permission special treatment, don't send arbitrary inexistent ones
            string strPerm = "";

            // With no item selected, free text typed into the box is used, with spaces turned into
            // '+' so it stays one space-delimited token. For example, "Full Control" becomes
            // "Full+Control".
            if (drpPERM.SelectedIndex == -1)
            {
                if (drpPERM.Text != "")
                {
                    strPerm = drpPERM.ID.Substring(3) + strDivider + drpPERM.Text.Replace(" ", "+") + " ";
                }

            }
            else if ((drpPERM.SelectedIndex > 0) && (drpPERM.SelectedItem.Value != ("NONE")))
            {
                // Index 0, the preselected first permission row, is deliberately not encoded.
                strPerm = drpPERM.ID.Substring(3) + strDivider + drpPERM.SelectedItem.Value + " ";
            }
            result.Append(strPerm);

            //masterpage
            result.Append(SearchCommon.EncodeDDValue(drpMASTERPAGE, drpUsedOrNotMasterPage.SelectedItem.Value));




            //for users, make sure string ends with ";" (e.g., "domain\user1;domain\user2;")
            objEditor = (IxcPeopleEditor)ctrlPeopleEditor.FindControl("pplEditor");
            // The USER token is added only when at least one account is chosen.
            string strUsers = objEditor.GetUsers(true, true);
            if (strUsers != "")
            {
                result.Append("USER" + strDivider + strUsers + " ");
            }


            //security
            if (rbInherited.Checked)
            {
                result.Append("SECURITY" + strDivider + "I ");
            }
            else if (rbUnique.Checked)
            {
                result.Append("SECURITY" + strDivider + "U ");
            }

            if (showCustomProperties)
            {
                result.Append(SearchCommon.EncodeCustomProperties(GetSelectedCustomProperties()));
            }

            // An empty result shows the no-criteria message. btnSearch_Click then stops on the
            // empty string.
            if (result.ToString().Trim() == "")
            {
                MenuCommon.DisplayMessages(new string[] { xcAdminResources.NoSearchCriteria }, btnSearch, myMaster.updButtons, btnSearch);
            }

            // Convert.ToChar(32) is a space, so only the trailing separator is removed.
            return result.ToString().TrimEnd(Convert.ToChar(32));
        }

        /// <summary>
        /// Reverses EncodeCriteria onto the controls. Tokens are split on spaces and then on '|',
        /// and only tokens with 2 or 3 pieces are used. An empty string yields one empty token,
        /// which is skipped.
        /// </summary>
        public void DecodeCriteria(string criteria)
        {

            string[] Criterias = criteria.Split(new char[] { ' ' });
            foreach (string Criterion in Criterias)
            {
                string[] Pieces = Criterion.Split(new char[] { '|' });
                string attrType = string.Empty;
                string attrOp = string.Empty;
                string attrValue = string.Empty;
                // Two pieces are type and value; three pieces are type, operator and value.
                if (Pieces.Length == 2) // written in saveoridle.cs + getparmsxml
                {
                    attrType = Pieces[0];
                    attrValue = Pieces[1];
                }
                else if (Pieces.Length == 3)
                {
                    attrType = Pieces[0];
                    attrOp = Pieces[1];
                    attrValue = Pieces[2];
                }
                else
                {
                    continue;
                }

                if (attrType == "NAME")
                {
                    txtNAME.Text = attrValue;
                }
                else if (attrType == "URL")
                {
                    txtURL.Text = attrValue;
                }
                else if (attrType == "PAGES")
                {
                    txtPAGES.Text = attrValue;
                    drpPagesOp.SelectedValue = attrOp;
                }
                else if (attrType == "QUOTA")
                {
                    txtQUOTA.Text = attrValue;
                    drpQuotaOp.SelectedValue = attrOp;
                }
                else if (attrType == "SIZE")
                {
                    txtSIZE.Text = attrValue;
                    drpSizeOp.SelectedValue = attrOp;
                }
                else if (attrType == "PQUOTA")
                {
                    txtPQUOTA.Text = attrValue;
                    drpPQuotaOp.SelectedValue = attrOp;
                }
                else if (attrType == "CREATED")
                {
                    // DateTime.Parse uses the current culture and throws on text it cannot parse,
                    // which stops decoding the rest of the tokens.
                    dtCREATED.SelectedDate = DateTime.Parse(attrValue);
                    drpCreatedOp.SelectedValue = attrOp;
                }
                else if (attrType == "MODIFIED")
                {
                    dtMODIFIED.SelectedDate = DateTime.Parse(attrValue);
                    drpModifiedOp.SelectedValue = attrOp;
                }
                else if (attrType == "TEMPLATE")
                {
                    drpTEMPLATE.SelectedValue = attrValue;
                }
                else if (attrType == "THEME")
                {
                    drpTHEME.SelectedValue = attrValue;
                }
                else if (attrType == "WEBPARTS")
                {
                    drpWEBPARTS.SelectedValue = attrValue;
                }
                else if (attrType == "MASTERPAGE")
                {
                    drpMASTERPAGE.SelectedValue = attrValue;
                }
                else if (attrType == "USER")
                {
                    ctrlPeopleEditor.pplEditor.SetCommaSeparatedAccounts(attrValue);

                }
                else if (attrType == "SECURITY")
                {
                    // Only "I" selects inherited. Any other value selects unique, and rbAny is
                    // left unchanged.
                    if (attrValue == "I")
                    {
                        rbInherited.Checked = true;
                    }
                    else
                    {
                        rbUnique.Checked = true;
                    }
                }
                else if (attrType == "PERM")
                {
                    drpPERM.SelectedValue = attrValue;
                }
                else if (attrType == "CUSTPROPS" && showCustomProperties)
                {
                    // The value holds groups separated by '!', each written as column=guid,guid.
                    // Groups without exactly one '=' are ignored, and a malformed Guid throws.
                    string[] CustPropGroup = attrValue.Split('!');
                    foreach (string CustPropValue in CustPropGroup)
                    {
                        string[] pair = CustPropValue.Split('=');
                        if( pair.Count() == 2)
                        {
                            CustomProperties.ForEach(property =>
                            {
                                if (property.ColumnInternalName == pair[0])
                                {
                                    property.SelectedValues = pair[1].Split(',').Select(q => new Guid(q)).ToList();
                                }
                            });
                        }

                    }

                    // Rebinding redraws the grid from the updated SelectedValues.
                    if (showCustomProperties)
                    {
                        ((UserControls.xcTaxonomyGrid)taxonomyGrid).Grid.Rebind();
                    }
                }
            }
        }

        /// <summary>
        /// Clears all criteria controls, the people picker and the custom property selections, then
        /// refreshes the criteria panel.
        /// </summary>
        public void ResetCriteria()
        {
            xcTextBox[] tbs = new xcTextBox[] { txtNAME, txtURL, txtPAGES, txtQUOTA, txtSIZE, txtPQUOTA };
            xcDropDownList[] dds = new xcDropDownList[] { drpTEMPLATE, drpTHEME, drpWEBPARTS, drpPERM, drpMASTERPAGE };
            xcDatePicker[] dps = new xcDatePicker[] { dtCREATED, dtMODIFIED };

            foreach (xcTextBox tb in tbs)
            {
                tb.Text = "";
            }

            foreach (xcDropDownList dd in dds)
            {
                // Every value dropdown is cleared to no selection, including drpPERM, which is
                // reset just below.
                dd.SelectedIndex = -1;
            }

            foreach (xcDatePicker dp in dps)
            {
                dp.Clear();
            }

            // drpPERM goes back to its first row, which EncodeCriteria treats as no permission
            // filter.
            drpPERM.SelectedIndex = 0;

            rbAny.Checked = true;
            rbInherited.Checked = false;
            rbUnique.Checked = false;


            objEditor.UpdateUsers(new ArrayList());
            if(showCustomProperties)
            {
                // Dropping the cache makes the next CustomProperties read fetch the list again,
                // without the earlier SelectedValues.
                m_CustomProperties = null;
                ((UserControls.xcTaxonomyGrid)taxonomyGrid).Grid.Rebind();
            }

            upCriteria.Update();
        }

        /// <summary>
        /// Opens the results report in the viewer with the criteria in the query string, appends
        /// the tree selection, and refreshes the people picker with the searched accounts.
        /// </summary>
        public void Search(string criteria)
        {
            // xcTelerikReportVwr.aspx?REPORT=xcrSearchResults? +SessionId+&SearchCriteria=BUGGONE=ID@3@;=PERM@ASP@eq@Contributor@s@and@ASP@eq@Full+Control@s@
            //Physically open this report in a new window with the right parameters
            string strReport = "xcTelerikReportVwr.aspx";

            // Double spaces are removed, remaining spaces become ';' and backslashes become
            // "@line@" before URL encoding. For example, "SECURITY|I USER|dom\bob" becomes
            // "SECURITY|I;USER|dom@line@bob".
            string strURL = String.Format("{0}?REPORT=xcrSearchResults&SessionId={1}&SearchCriteria={2}&HeaderColor=@@HeaderColor@@&HeaderFontColor=@@HeaderFontColor@@&GroupColor=@@GroupColor@@", strReport, SessionId,
                Server.UrlEncode(criteria.Replace("  ", "").Replace("  ", " ").Replace(" ", ";").Replace("\\", "@line@")));
            strURL = CoreCommon.ReplaceURLConfig(strURL);
            // ReplaceURLConfig may return an HTML-escaped URL. Unescaping &amp;, &lt; and &gt;
            // restores real query separators before the selection is appended.
            strURL = strURL.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">");
            // The selected objects are added to the URL so the report covers the same sites.
            strURL = MenuCommon.PassObjectInURL(myMaster.Selection.SelectionList, strURL);
            myMaster.ToggleReport(strURL, true);
            // Puts the searched accounts back into the picker. btnSearch_Click clears the picker
            // right after this call returns.
            List<CPUserEntity> _users = objEditor.GetCPEntities(true, true);
            if(_users.Count>0)
            objEditor.UpdateUsers(_users);
        }

        /// <summary>
        /// Shows the messages and always returns false.
        /// </summary>
        protected bool ProcessErrors(string[] sMessage, xcButton btnSearch, UpdatePanel upCriteria, WebControl ctrl)
        {
            MenuCommon.DisplayMessages(sMessage, btnSearch, upCriteria, ctrl);
            return false;
        }

        /// <summary>
        /// Validates, encodes and searches. If validation fails, it shows the messages and hides
        /// any open report. An empty criteria string stops here without searching.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {

            WebControl focusCtrl = null;

            if (!ValidateForm())
            {
                MenuCommon.DisplayMessages(sMessage, btnSearch, upCriteria, focusCtrl);
                myMaster.ToggleReport("", false);
                return;
            }

            string strCriteria = EncodeCriteria();

            if (strCriteria == "")
            {
                return;
            }
            //search!
            Search(strCriteria);

            // Empties the picker once the search URL has been built.
            objEditor.UpdateUsers(new ArrayList());
        }

        //reset the search criteria, visually and also in the Filters 
        /// <summary>
        /// Reset the search controls and criteria members
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {

            // Operators and selectors go to their first item. ResetCriteria then sets the value
            // dropdowns to no selection and returns drpPERM to index 0.
            drpCreatedOp.SelectedIndex = 0;
            drpMASTERPAGE.SelectedIndex = 0;
            drpModifiedOp.SelectedIndex = 0;
            drpPagesOp.SelectedIndex = 0;

            drpPERM.SelectedIndex = 0;
            drpPQuotaOp.SelectedIndex = 0;
            drpQuotaOp.SelectedIndex = 0;

            drpSizeOp.SelectedIndex = 0;
            drpTEMPLATE.SelectedIndex = 0;
            drpTHEME.SelectedIndex = 0;


            drpUsedOrNotMasterPage.SelectedIndex = 0;
            drpUsedOrNotTemplate.SelectedIndex = 0;
            drpUsedOrNotTheme.SelectedIndex = 0;
            drpUsedOrNotWebParts.SelectedIndex = 0;

            drpWEBPARTS.SelectedIndex = 0;

            ResetCriteria();
            // Hides the report view after the criteria are cleared.
            myMaster.ToggleReport("", false);
        }


    }
}
