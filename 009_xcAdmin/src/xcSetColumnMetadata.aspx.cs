/*
 * A view for a controller that collects a content type, a column and a value for the objects
 * picked in the master page's selection tree. The value is a managed-metadata term, text or a
 * number, with overwrite and append flags. Page_Init finds the inner controls and creates the
 * controller, Page_Load wires events and calls InitView, and the controller then drives the page
 * through the public view methods. The choices are packed into a SetMetadataDataHolder and
 * serialized to XML: either when the schedule asks for parameters, or directly by the dry-run
 * button, which runs a one-time job at once. In Update mode, saved XML is read back into the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Web.UI;
using System.Web.UI; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using galsaRio.Logic;
using xcAdmin.Logic;
using xcAdmin.UserControls;

using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.AdminBridge;

using Belvovan.SPAccessCore;

using cpPresenter.IView;
using cpPresenter.Presenter;

namespace xcAdmin
{
    public partial class xcSetColumnMetadata : xcPage, ISetColumnMetadataView, xcIView
    { 
        #region Page Declarations
        protected xcRadioButton rbMetadata;
        protected xcRadioButton rbText;
        protected xcRadioButton rbNumeric;
        protected xcTextBox filterType;
        protected xcButton btnGetTypes;
        protected xcDropDownList typeDropDown;
        protected xcDropDownList columnDropDown;
        protected xcCPTaxonomyPicker taxCPControlWrapper;
        protected xcCheckBox cbOverwrite;
        protected xcCheckBox cbAppend;
        protected xcTextBox valueText;
        protected PlaceHolder taxPickerPlaceHolder; 
        #endregion 

        #region local declarations
        /// <summary>
        /// One resource string is used for both the browser title and the master page's title.
        /// </summary>
        String sRealTitle = xcAdminResources.SetColumnMetadata;
        /// <summary>
        /// A plain field, not view state, so it is false at the start of every request. It is true
        /// only when the dry-run handler ran in the same request.
        /// </summary>
        private Boolean dryRunClicked = false;
        
        private xcSetColumnMetadataController controller;

        /// <summary>
        /// Defaults to Guid.Empty in view state until SetFieldAttributes stores the chosen column's
        /// id. It is passed into every populateData call.
        /// </summary>
        public Guid FieldId
        {
            get { if (ViewState["FieldId"] == null)
                { ViewState["FieldId"] = Guid.Empty; }
                return (Guid)ViewState["FieldId"]; }
            set { ViewState["FieldId"] = value; }
        }
        /// <summary>
        /// Every job button and the schedule control live on the master page, reached through this
        /// cast.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get { return (xcAdminActions)this.Master; }
        }
        protected xcButton btnCancel
        {
            get { return myMaster.btnCancel; }
        }
        protected xcButton btnRun
        {
            get { return myMaster.btnRun; }
        } 
        protected xcButton btnReset
        {
            get { return myMaster.btnReset; }
        }
        protected xcButton btnDryRun
        {
            get { return myMaster.btnDryRun; }
        }
        #endregion

        #region initializations 
        /// <summary>
        /// The inner controls sit inside title-box containers and are looked up with FindControl on
        /// each one. This has to happen before Page_Load attaches handlers to them.
        /// </summary>
        protected void Page_Init()
        {
            controller = new xcSetColumnMetadataController(this, myMaster.ctrlr);

            this.rbMetadata = (xcRadioButton)this.tbType.FindControl("rbMetadata");
            this.rbText = (xcRadioButton)this.tbType.FindControl("rbText");
            this.rbNumeric = (xcRadioButton)this.tbType.FindControl("rbNumeric");

            this.filterType = (xcTextBox)this.tbSelectColumn.FindControl("filterType");
            this.btnGetTypes = (xcButton)this.tbSelectColumn.FindControl("btnGetTypes");

            this.typeDropDown = (xcDropDownList)this.tbSelectColumn.FindControl("typeDropDown");
            this.columnDropDown = (xcDropDownList)this.tbSelectColumn.FindControl("columnDropDown");

            this.taxCPControlWrapper = (xcCPTaxonomyPicker)this.tbValue.FindControl("taxonomyPicker");
            this.cbOverwrite = (xcCheckBox)this.tbValue.FindControl("cbOverwrite");
            this.cbAppend = (xcCheckBox)this.tbValue.FindControl("cbAppend");
            this.valueText = (xcTextBox)this.tbValue.FindControl("valueText");
            taxPickerPlaceHolder = (PlaceHolder)this.tbValue.FindControl("taxPickerPlaceHolder");
        }

        
        protected void Page_Load(object sender, EventArgs e)
        {
            Title = sRealTitle;
            myMaster.SetTitle(sRealTitle);

            // Handlers are attached again on every request because event wiring is not kept
            // between postbacks.
            this.btnDryRun.Click += new EventHandler(btnDryRun_Click);

            myMaster.isDryRunVisible = true;
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            rbMetadata.CheckedChanged += new EventHandler(radioButtonClicked);
            rbText.CheckedChanged += new EventHandler(radioButtonClicked);
            rbNumeric.CheckedChanged += new EventHandler(radioButtonClicked);
            columnDropDown.SelectedIndexChanged += new RadComboBoxSelectedIndexChangedEventHandler(onColumnSelected); 
            myMaster.btnReset.Click += new EventHandler(resetPanels);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(SelectionChanged);
            // Called last, after every handler is attached, so that view callbacks made during
            // initialization act on wired controls.
            this.controller.InitView(IsPostBack);
        }

        void btnDryRun_Click(object sender, EventArgs e)
        {
            // The dry-run flag is passed as true here. A null result means the controller rejected
            // the input, and nothing runs.
            SetMetadataDataHolder data = this.controller.populateData(myMaster.TaskID, cbAppend.Checked, cbOverwrite.Checked, true,
                typeDropDown.Text, columnDropDown.Text, rbMetadata.Checked, rbText.Checked, valueText.Text, taxCPControlWrapper.Text, FieldId);
            dryRunClicked = true;
            if (data == null)
                return;
            
            myMaster.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(SetMetadataDataHolder));
            // The job is initialized under the current user name and run only if the schedule
            // object could be populated.
            if (myMaster.jobSchedule.PopulateScheduleObject(false))
            {
                CoreCommon.InitializeOneTimeJob(myMaster.jobSchedule.scheduleData, SPAccessC.GetUserName());
                myMaster.RunGeneric(myMaster.jobSchedule.scheduleData);
            }
        }
        #endregion

        protected void SelectionChanged( System.Object sender, System.EventArgs e )
        {
            // A new selection can change the available content types, so the controller resets
            // them.
            controller.resetTypes();
        }

        protected void onTypeSelected(System.Object sender, System.EventArgs e ) 
        {
            controller.fillColumnDropDown();
        }

        protected void onColumnSelected(System.Object sender, System.EventArgs e) 
        {
            // The chosen column can change the picker's multi-value setting, so append is
            // recomputed. The picker is also cleared of any term chosen for the previous column.
            controller.SetColumnProperties();
            cbAppend.Enabled = appendCheckboxEnabled(); 
            UpdatePanel3.Update();
            taxCPControlWrapper.Reset(); 
        }

        protected void jobSchedule_AfterLoad(System.Object sender, System.EventArgs e)
        {
            // Only on the first request. The column list is filled before the saved values are
            // applied, so SetSelectedColumn can find the stored column.
            if (!IsPostBack) //retrieve parameters and set them @ populate form
            {
                controller.fillColumnDropDown();

                if (myMaster.jobSchedule.FormMaintMode == "Update")
                {
                    SetMetadataDataHolder data = CoreCommon.DeserializeXMLToObject<SetMetadataDataHolder>(myMaster.jobSchedule.parmXML);
                    SetControls(data); 
                }
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            ProgressMonitor monitor = new ProgressMonitor();
            // Cancellation is requested by the master's TaskID. The status text changes right
            // away, whatever state the job is in.
            monitor.Cancel(myMaster.TaskID );
            myMaster.SetStatus(xcAdminResources.Cancelling); 
        }

        protected void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            // The checks run in order, and the first failure adds an alert, sets isGood to false
            // and returns.
            string strError;

            if (rbMetadata.Checked && !taxCPControlWrapper.Validate(out strError))
            {
                base.AlertMsgs.Add("Invalid Term Selection: " + strError);
                e.isGood = false;
                return;
            }

            Double dVal;

            // A blank value passes. In numeric mode, "abc" fails the parse and is rejected.
            if (rbNumeric.Checked && !String.IsNullOrEmpty(valueText.Text) && !Double.TryParse(valueText.Text.Trim(), out dVal))
            {
                base.AlertMsgs.Add(xcAdminResources.MustBeNumericOrBlank );
                e.isGood = false;
                return;
            }
            String sCol = columnDropDown.Text.Trim();

            // The "Select" placeholder added by SetColumns counts as no column.
            if (String.IsNullOrEmpty(sCol) || sCol == xcAdminResources.Select)
            {
                base.AlertMsgs.Add(xcAdminResources.ColumnNameNotValid);
                e.isGood = false;
                return;

            }

            //add setColumnmetadata specific parameters
            SetMetadataDataHolder data = this.controller.populateData(myMaster.TaskID, cbAppend.Checked, cbOverwrite.Checked, this.dryRunClicked,
                typeDropDown.Text, columnDropDown.Text, rbMetadata.Checked, rbText.Checked, valueText.Text, taxCPControlWrapper.Text, FieldId);
            // As in the dry run, a null holder means the controller refused the input.
            if (data == null)
            {
                e.isGood = false;
                return;
            }
            myMaster.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(SetMetadataDataHolder ));
            // Both the parameters and the current selection are stored on the schedule as XML.
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;
        }

        /// <summary>
        /// In metadata mode the term picker is shown and the text box hidden. In text or number
        /// mode it is the reverse, and the text box is emptied. Either way the picker is reset and
        /// the column list is refilled for the new value type.
        /// </summary>
        protected void radioButtonClicked(object sender, EventArgs e)
        {
            if (rbMetadata.Checked)
            {
                taxCPControlWrapper.Visible = true;
                taxCPControlWrapper.Reset();
                valueText.Visible = false;
            }
            else
            {
                taxCPControlWrapper.Visible = false;
                taxCPControlWrapper.Reset();
                valueText.Visible = true;
                valueText.Text = "";    
            }
            cbAppend.Enabled = appendCheckboxEnabled();
            UpdatePanel3.Update();
            controller.fillColumnDropDown();
        }

        protected void cbOverwrite_OnCheckedChanged(object sender, EventArgs e)
        {
            cbAppend.Enabled = appendCheckboxEnabled();
            UpdatePanel3.Update();
        }

        /// <summary>
        /// Append is possible only in metadata mode, without overwrite, for a multi-value picker.
        /// Every false result also unchecks append. For example, ticking overwrite both disables
        /// and clears it.
        /// </summary>
        private bool appendCheckboxEnabled()
        {
            if (rbMetadata.Checked && !cbOverwrite.Checked && taxCPControlWrapper.IsMulti)
                return true; 

            cbAppend.Checked = false;
            return false;
        }

        protected void resetPanels(Object sender, EventArgs e)
        {
            ResetControls();
        }

        protected void getTypes(Object sender, EventArgs e)
        {
            controller.getTypes(this.filterType.Text); 
        }

        //helper method to make sure selection should come from combo or text
        private void SetSelectedColumn(string name)
        {
            // When free typing is allowed, the name is simply written in. Otherwise the list is
            // refilled, and the item whose text matches is selected. Any failure, such as no
            // matching item, is swallowed, leaving the selection cleared.
            if (columnDropDown.AllowCustomText)
                columnDropDown.Text = name;
            else
            {
                if (columnDropDown.SelectedValue != name)
                {
                    try
                    {
                        controller.fillColumnDropDown();
                        columnDropDown.ClearSelection();
                        columnDropDown.Items.FindItem(item => item.Text == name).Selected = true;
                        columnDropDown.Text = name;
                    }
                    catch { }
                }
            }
        }

        //helper method to make sure selection should come from combo or text        
        private void SetSelectedType(string name)
        {
            if (typeDropDown.AllowCustomText)
                typeDropDown.Text = name;
            else
            {
                if (typeDropDown.SelectedValue != name)
                {
                    // Types are fetched with the current filter text only when the list is empty,
                    // before the stored name is looked for.
                    if (typeDropDown.Items.Count == 0)
                        controller.getTypes(this.filterType.Text); 
                    try
                    {
                        typeDropDown.ClearSelection();
                        typeDropDown.Items.FindItem(item => item.Text == name).Selected = true;
                        typeDropDown.Text = name;
                    }
                    catch { }
                }
            }
        }

        #region IView Members  

        public List<PTTreeNode> SelectionList
        {
            get { return myMaster.SelectionList; }
        }

        /// <summary>
        /// IsString is tested before IsNumeric, and anything else is treated as metadata. In
        /// metadata mode, append is enabled whenever overwrite is off, without consulting IsMulti.
        /// </summary>
        public void SetControls(SetMetadataDataHolder data)
        {     
            this.cbOverwrite.Checked = data.Overwrite;
            this.cbAppend.Checked = data.Append ;

            if (data.IsString)
            {
                this.rbText.Checked = true;
                rbMetadata.Checked = rbNumeric.Checked = false;
                this.valueText.Text = data.StringVal;
                taxCPControlWrapper.Visible = false;
                this.valueText.Visible = true;
                this.cbAppend.Enabled = false;
            }
            else if (data.IsNumeric)
            {
                this.rbNumeric.Checked = true;
                rbText.Checked = rbMetadata.Checked = false;
                this.valueText.Text = data.NumericVal.ToString();
                taxCPControlWrapper.Visible = false;
                this.valueText.Visible = true;
                this.cbAppend.Enabled = false;
            }
            else
            {
                this.rbMetadata.Checked = true;
                rbNumeric.Checked = rbText.Checked = false;
                taxCPControlWrapper.Text = data.TermPickerText;
                this.valueText.Visible = false;

                taxCPControlWrapper.Visible = true;
                this.cbAppend.Enabled = !cbOverwrite.Checked;
            }
            
            // The type is restored before the column, so the column list that SetSelectedColumn
            // refills is built after the type is set.
            SetSelectedType(data.ContentTypeName);
            SetSelectedColumn(data.FieldName);
        }

        public void InitControls(Boolean isPostBack)
        {
            // Configures the master only on the first request. The tree allows mixed types but
            // neither lists nor sites in its combined form, and it opens in LIST mode. Run-generic
            // and cancel follow canRunAsync.
            if (!isPostBack)
            {
                valueText.Visible = false;

                myMaster.Selection.ChooseItems = true;
                myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = true;
                myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = false;
                myMaster.Selection.EnableCheckboxes = false;

                MenuCommon.PageLoad(this, false);
                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";

                myMaster.isSchedulingAvailable = true;

                myMaster.jobSchedule.sJobCode = "SetColumnMetadata";
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;

                myMaster.HelpLink = Resources.Help.SetColumnMetadata;

                btnCancel.Visible = false;
            }
        } 

        /// <summary>
        /// Returns to the default metadata mode with empty values. Types are cleared and the
        /// columns refilled, and the report area is hidden.
        /// </summary>
        public void ResetControls()
        {
            btnDryRun.Visible = true;
            filterType.Text = "";
            valueText.Text = "";
            taxCPControlWrapper.Text = "";
            typeDropDown.Items.Clear();
            typeDropDown.Text = "";
            typeDropDown.AllowCustomText = true;
            controller.resetTypes();
            rbText.Checked = false;
            rbNumeric.Checked = false;
            rbMetadata.Checked = true;
            this.valueText.Visible = false;
            taxCPControlWrapper.Visible = true;
            cbAppend.Checked = false;
            cbOverwrite.Checked = false;
            controller.fillColumnDropDown();
            btnCancel.Visible = false;
            btnRun.Visible = true;
            myMaster.ToggleReport("", false);
            taxCPControlWrapper.Reset(); 
        } 

        /// <summary>
        /// UpdatePanel2 is refreshed so that a partial postback carries the change to the client.
        /// </summary>
        public void ColumnAllowTyping(bool canType)
        {
            this.columnDropDown.AllowCustomText = canType;
            UpdatePanel2.Update();
        }

        public void TypeAllowTyping(bool canType)
        {
            typeDropDown.AllowCustomText = canType;
            UpdatePanel2.Update();
        }

        public void ClearColumns()
        {
            // Empties both the items and the typed text, so GetColumnName returns "" until
            // something new is chosen.
            columnDropDown.Items.Clear();
            columnDropDown.Text = "";
            UpdatePanel2.Update();
        }

        public void ClearTypes()
        {
            typeDropDown.Items.Clear();
            typeDropDown.Text = "";
            UpdatePanel2.Update();
        }

        private void UpdatePanels()
        {
            UpdatePanel1.Update();
            UpdatePanel2.Update();
            UpdatePanel3.Update();
        }  

        public void SetColumns(List<String> names)
        {
            // The "Select" placeholder is sorted along with the names and then found again by
            // text. Example: Title and Author become a sorted list with Select in its alphabetical
            // place, and Select is preselected.
            columnDropDown.Items.Clear();
            columnDropDown.Items.Add(new RadComboBoxItem(xcAdminResources.Select));
            foreach (String s in names)
            {
                columnDropDown.Items.Add(new RadComboBoxItem(s));
            }
            columnDropDown.SortItems();
            var selected = columnDropDown.Items.FindItemByText(xcAdminResources.Select);
            if (selected != null)    //should always be true
            {
                selected.Selected = true;
            }
            UpdatePanel2.Update();
        }

        public void SetTypes(List<String> names)
        {
            typeDropDown.Items.Clear();
            // Sorts the caller's list in place. The first sorted name becomes the shown text, so
            // ["Page","Document"] shows "Document".
            names.Sort();
            foreach (String s in names)
            {
                typeDropDown.Items.Add(new RadComboBoxItem(s));
            }
            if (names.Count > 0)
            {
                typeDropDown.Text = names[0];
            }
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Falls back to NUMERIC whenever neither of the first two buttons is checked.
        /// </summary>
        public string GetColumnType()
        {
            if (rbMetadata.Checked)
                return "METADATA";
            if (rbText.Checked)
                return "TEXT";
            return "NUMERIC";
        }

        public string GetColumnName()
        {
            // The selected item wins over typed text. GetContentType uses the opposite priority.
            if (this.columnDropDown.SelectedItem != null)
            {
                return this.columnDropDown.SelectedItem.Text;
            }
            return this.columnDropDown.Text;
        }

        public string GetContentType()
        {
            String sToRet = this.typeDropDown.Text;

            // Typed text wins, and the selected item's text is used only when the text is empty.
            if (String.IsNullOrEmpty(sToRet) && typeDropDown.SelectedItem != null)
                sToRet = typeDropDown.SelectedItem.Text;

            return sToRet;
        }

        public void SetFieldAttributes(ManagedMetadataColumnValues columnSett)
        {
            // A null is ignored. Otherwise FieldId is always stored, but the picker's term set,
            // fill-in, multi-value and anchor settings change only in metadata mode.
            if (columnSett == null)
                return;

            this.FieldId = columnSett.FieldId;
            if (rbMetadata.Checked)
            {
                taxCPControlWrapper.TermSetId = columnSett.TermSetId;
                taxCPControlWrapper.AllowFillIn = columnSett.AllowFillIn;
                taxCPControlWrapper.IsMulti = columnSett.AllowMulti;
                taxCPControlWrapper.TermId = columnSett.AnchorID;
            }
            UpdatePanel3.Update();
        }
        #endregion
    }
}
