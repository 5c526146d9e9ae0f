/*
 * Page for setting a column value on items in the chosen lists, where the value is a taxonomy
 * term, text or a number. It follows a view-and-controller split. The page finds its controls in
 * Page_Init and wires events in Page_Load. It then passes control to
 * xcSetColumnMetadataController, which calls back through the ISetColumnMetadataView members to
 * fill the content-type and column drop-downs and to apply column settings. Run, dry run and
 * schedule each validate the form and ask the controller for a SetMetadataDataHolder. That holder
 * is serialized to XML as the job parameters. On update, the saved holder is read back through
 * SetControls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using cpPresenter.IView;
using cpPresenter.Presenter;
using Telerik.Web.UI;
using Belvovan.CommonCore;
using galsaRio.Logic;
using Belvovan.SPAccessCore;

namespace xcAdmin
{
    public class xcSetColumnMetadataO365 : xcPage, ISetColumnMetadataView
    {
        protected xcRadioButton rbMetadata;
        protected xcRadioButton rbText;
        protected xcRadioButton rbNumeric;
        protected xcTextBox filterType;
        protected xcButton btnGetTypes;
        protected xcDropDownList typeDropDown;
        protected xcDropDownList columnDropDown;
        protected xcCheckBox cbOverwrite;
        protected xcCheckBox cbAppend;
        protected xcTextBox valueText;
        /// <summary>
        /// Not kept in ViewState, so it is true only for the rest of the request in which the
        /// dry-run button was clicked. jobSchedule_getParmsXML passes it to the controller.
        /// </summary>
        private bool dryRunClicked;
        private xcSetColumnMetadataController controller;
        protected UserControls.xcCPTaxonomyPicker taxonomyControl;
        protected PlaceHolder taxPickerPlaceHolder;
        protected UpdatePanel UpdatePanel1;
        protected xcTitleBox tbType;
        protected UpdatePanel UpdatePanel2;
        protected xcTitleBox tbSelectColumn;
        protected UpdatePanel UpdatePanel3;
        protected xcTitleBox tbValue;

        /// <summary>
        /// Evaluated from the resource when the page object is created, which happens on each
        /// request.
        /// </summary>
        private String sRealTitle = xcAdminResources.SetColumnMetadata;

        #region properties

        /// <summary>
        /// Stored in ViewState so the chosen column's ID survives postbacks. The first read of an
        /// empty slot stores and returns Guid.Empty.
        /// </summary>
        public Guid FieldId
        {
            get
            {
                if (ViewState["FieldId"] == null)
                    ViewState["FieldId"] = Guid.Empty;
                return (Guid)ViewState["FieldId"];
            }
            set { ViewState["FieldId"] = value; }
        }

        public Microsoft.SharePoint.Taxonomy.TaxonomyWebTaggingControl taxTerm { get { return null; } }

        #endregion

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

        /// <summary>
        /// The input controls sit inside the title boxes, so they are looked up here by ID. This
        /// must happen before Page_Load, which attaches handlers to them and would fail on null
        /// fields.
        /// </summary>
        protected new void Page_Init()
        {
            controller = new xcSetColumnMetadataController(this, myMaster.ctrlr);
            rbMetadata = (xcRadioButton)tbType.FindControl("rbMetadata");
            rbText = (xcRadioButton)tbType.FindControl("rbText");
            rbNumeric = (xcRadioButton)tbType.FindControl("rbNumeric");
            filterType = (xcTextBox)tbSelectColumn.FindControl("filterType");
            btnGetTypes = (xcButton)tbSelectColumn.FindControl("btnGetTypes");
            typeDropDown = (xcDropDownList)tbSelectColumn.FindControl("typeDropDown");
            columnDropDown = (xcDropDownList)tbSelectColumn.FindControl("columnDropDown");
            cbOverwrite = (xcCheckBox)tbValue.FindControl("cbOverwrite");
            cbAppend = (xcCheckBox)tbValue.FindControl("cbAppend");
            valueText = (xcTextBox)tbValue.FindControl("valueText");
            taxonomyControl = (UserControls.xcCPTaxonomyPicker)tbValue.FindControl("taxControlWrapperOnline");
        }

        /// <summary>
        /// Handlers are attached again on every request because a new page object is built each
        /// time. Only after that does the controller get the postback flag.
        /// </summary>
        protected new void Page_Load(object sender, EventArgs e)
        {
            Title = sRealTitle;
            myMaster.SetTitle(sRealTitle);

            //Setup dryrun actions
            btnDryRun.Click += new EventHandler(btnDryRun_Click);
            myMaster.isDryRunVisible = true;

            //hook up events
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            rbMetadata.CheckedChanged += new EventHandler(radioButtonClicked);
            rbText.CheckedChanged += new EventHandler(radioButtonClicked);
            rbNumeric.CheckedChanged += new EventHandler(radioButtonClicked);
            columnDropDown.SelectedIndexChanged += new RadComboBoxSelectedIndexChangedEventHandler(this.onColumnSelected);
            btnReset.Click += new EventHandler(resetPanels);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(SelectionChanged);
            controller.InitView(this.IsPostBack);
        }

        #region protected methods

        /// <summary>
        /// Builds parameters with the dry-run flag set to true. If the controller returns null,
        /// nothing is run. Otherwise the parameters go to the schedule, and the job runs at once
        /// only when PopulateScheduleObject(false) succeeds.
        /// </summary>
        protected void btnDryRun_Click(object sender, EventArgs e)
        {
            var data = controller.populateData(myMaster.TaskID, cbAppend.Checked, cbOverwrite.Checked, true,
                typeDropDown.Text, columnDropDown.Text, rbMetadata.Checked, rbText.Checked, valueText.Text, taxonomyControl.Text, FieldId);
            dryRunClicked = true;
            if (data == null) return;

            myMaster.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(SetMetadataDataHolder));
            if (myMaster.jobSchedule.PopulateScheduleObject(false))
            {
                CoreCommon.InitializeOneTimeJob(myMaster.jobSchedule.scheduleData, SPAccessC.GetUserName());
                myMaster.RunGeneric(myMaster.jobSchedule.scheduleData);
            }
        }

        /// <summary>
        /// A new selection can offer different content types, so the controller resets them.
        /// </summary>
        protected void SelectionChanged(object sender, EventArgs e)
        {
            controller.resetTypes();
        }

        protected void onTypeSelected(object sender, EventArgs e)
        {
            controller.fillColumnDropDown();
        }

        /// <summary>
        /// After the controller applies the column's properties, the append box is re-evaluated and
        /// the value panel is refreshed.
        /// </summary>
        protected void onColumnSelected(object sender, EventArgs e)
        {
            controller.SetColumnProperties();
            cbAppend.Enabled = appendCheckboxEnabled();
            UpdatePanel3.Update();
        }

        /// <summary>
        /// Runs only on the first request. In Update mode the saved parameter XML is turned back
        /// into a holder and copied into the controls.
        /// </summary>
        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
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
            new ProgressMonitor().Cancel(myMaster.TaskID);
            myMaster.SetStatus(xcAdminResources.Cancelling);
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, setting isGood to false. The
        /// checks are: a valid term when in metadata mode; a numeric value when in numeric mode; a
        /// column name that is not blank and not the Select placeholder; and a non-null holder from
        /// the controller.
        /// </summary>
        protected void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            if (rbMetadata.Checked && !taxonomyControl.Validate(out string message))
            {
                AlertMsgs.Add("Invalid Term Selection: " + message);
                e.isGood = false;
                return;
            }

            // A blank value is accepted. Otherwise the trimmed text must parse as a double in the
            // current culture, so "12.5" passes and "abc" fails.
            if (rbNumeric.Checked && !string.IsNullOrEmpty(valueText.Text) && !double.TryParse(valueText.Text.Trim(), out _))
            {
                AlertMsgs.Add(xcAdminResources.MustBeNumericOrBlank);
                e.isGood = false;
                return;
            }

            String colName = columnDropDown.Text.Trim();
            if (String.IsNullOrEmpty(colName) || colName == xcAdminResources.Select)
            {
                AlertMsgs.Add(xcAdminResources.ColumnNameNotValid);
                e.isGood = false;
                return;
            }

            SetMetadataDataHolder data = controller.populateData(myMaster.TaskID, cbAppend.Checked, cbOverwrite.Checked, dryRunClicked,
                typeDropDown.Text, columnDropDown.Text, rbMetadata.Checked, rbText.Checked, valueText.Text, taxonomyControl.Text, FieldId);
            if (data == null)
            {
                e.isGood = false;
                return;
            }

            myMaster.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(SetMetadataDataHolder));
            myMaster.jobSchedule.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;
        }

        /// <summary>
        /// Switching to metadata shows the term picker and clears it. Switching to text or numeric
        /// shows the text box and clears it, so a value typed for one kind never carries over to
        /// another. The column list is then refilled for the new choice.
        /// </summary>
        protected void radioButtonClicked(object sender, EventArgs e)
        {
            if (rbMetadata.Checked)
            {
                taxonomyControl.Visible = true;
                taxonomyControl.Text = "";
                valueText.Visible = false;
            }
            else
            {
                taxonomyControl.Visible = false;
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
        /// Append makes sense only for a multi-value term column when overwrite is off. In every
        /// other case the box is also unchecked, so a disabled box never stays checked.
        /// </summary>
        private bool appendCheckboxEnabled()
        {
            if (rbMetadata.Checked && !cbOverwrite.Checked && taxonomyControl.IsMulti)
            {
                return true;
            }

            cbAppend.Checked = false;
            return false;
        }

        protected void resetPanels(object sender, EventArgs e)
        {
            ResetControls();
        }

        protected void getTypes(object sender, EventArgs e)
        {
            controller.getTypes(filterType.Text);
        }

        /// <summary>
        /// If typing is allowed, the name is simply written into the box. Otherwise the list is
        /// refilled and the item with that exact text is selected. If none matches, the exception
        /// is swallowed and the list is left with no selection.
        /// </summary>
        private void SetSelectedColumn(String name)
        {
            if (columnDropDown.AllowCustomText)
            {
                columnDropDown.Text = name;
            }
            else if (columnDropDown.SelectedValue != name)
            {
                try
                {
                    controller.fillColumnDropDown();
                    columnDropDown.ClearSelection();
                    columnDropDown.Items.FindItem(item => item.Text == name).Selected = true;

                    columnDropDown.Text = name;
                }
                catch
                {
                    //do not throw, client is going to do it themselves, whatever they do
                }
            }
        }

        /// <summary>
        /// Types are loaded with the current filter only when the list is empty. The selection then
        /// follows the same match-or-leave-cleared rule as SetSelectedColumn.
        /// </summary>
        private void SetSelectedType(String name)
        {
            if (typeDropDown.AllowCustomText)
            {
                typeDropDown.Text = name;
            }
            else if (typeDropDown.SelectedValue != name)
            {
                if (typeDropDown.Items.Count == 0)
                    controller.getTypes(filterType.Text);

                try
                {
                    typeDropDown.ClearSelection();
                    typeDropDown.Items.FindItem(item => item.Text == name).Selected = true;

                    typeDropDown.Text = name;
                }
                catch
                {
                    //do not throw, client is going to do it themselves, whatever they do
                }
            }
        }

        #endregion
        /// <summary>
        /// Forwards the master's selection, so the controller sees the same items the user picked.
        /// </summary>
        public List<PTTreeNode> SelectionList { get { return myMaster.SelectionList; } }

        #region ISetColumnMetadataView members
        /// <summary>
        /// The holder's flags are checked as string first, then numeric, and anything else is
        /// treated as metadata. The type is restored before the column, so any column refill
        /// SetSelectedColumn runs happens with the type already in place.
        /// </summary>
        public void SetControls(SetMetadataDataHolder data)
        {
            cbOverwrite.Checked = data.Overwrite;
            cbAppend.Checked = data.Append;
            if (data.IsString)
            {
                rbText.Checked = true;
                rbMetadata.Checked = rbNumeric.Checked = false;
                valueText.Text = data.StringVal;
                taxonomyControl.Visible = false;
                valueText.Visible = true;
                cbAppend.Enabled = false;
            }
            else if (data.IsNumeric)
            {
                rbNumeric.Checked = true;
                rbText.Checked = rbMetadata.Checked = false;
                valueText.Text = data.NumericVal.ToString();
                taxonomyControl.Visible = false;
                valueText.Visible = true;
                cbAppend.Enabled = false;
            }
            else
            {
                rbMetadata.Checked = true;
                rbNumeric.Checked = rbText.Checked = false;
                taxonomyControl.Text = data.TermPickerText;
                valueText.Visible = false;
                taxonomyControl.Visible = true;
                cbAppend.Enabled = !cbOverwrite.Checked;
            }

            SetSelectedType(data.ContentTypeName);
            SetSelectedColumn(data.FieldName);
        }

        /// <summary>
        /// Does nothing on postbacks. On the first request it limits the tree to single list items,
        /// with no checkboxes and no mixing of lists and sites. It also sets the job code and ties
        /// run-generic and cancel to whether the master can run asynchronously.
        /// </summary>
        public void InitControls(Boolean isPostBack)
        {
            if (!isPostBack)
            {
                valueText.Visible = false;
                //Setup options for tree control
                myMaster.Selection.ChooseItems = true;
                myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
                myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = false;
                myMaster.Selection.EnableCheckboxes = false;

                //setup other settings
                xcAdmin.Logic.MenuCommon.PageLoad(this, false);
                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
                myMaster.isSchedulingAvailable = true;
                myMaster.jobSchedule.sJobCode = "SetColumnMetadataO365";
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.runGeneric = myMaster.canRunAsync;    //For Async operation
                myMaster.canCancel = myMaster.canRunAsync;     //For Async operation

                myMaster.HelpLink = Resources.Help.SetColumnMetadata;

                btnCancel.Visible = false;      //For Async operation
            }
        }

        /// <summary>
        /// Puts the form back to its first state: metadata mode with the picker shown, empty
        /// inputs, no type list with typing allowed, both check boxes cleared, and the report
        /// hidden.
        /// </summary>
        public void ResetControls()
        {
            myMaster.btnDryRun.Visible = true;
            filterType.Text = "";
            valueText.Text = "";
            taxonomyControl.Text = "";
            typeDropDown.Items.Clear();
            typeDropDown.Text = "";
            typeDropDown.AllowCustomText = true;
            controller.resetTypes();
            rbText.Checked = false;
            rbNumeric.Checked = false;
            rbMetadata.Checked = true;
            valueText.Visible = false;
            taxonomyControl.Visible = true;
            cbAppend.Checked = false;
            cbOverwrite.Checked = false;
            controller.fillColumnDropDown();
            btnCancel.Visible = false;      //For Async operation
            btnRun.Visible = true;     //For Async operation
            myMaster.ToggleReport("", false);
        }

        /// <summary>
        /// Both drop-downs are refreshed through UpdatePanel2, so changing either one updates that
        /// panel.
        /// </summary>
        public void ColumnAllowTyping(Boolean canType)
        {
            columnDropDown.AllowCustomText = canType;
            UpdatePanel2.Update();
        }

        public void TypeAllowTyping(Boolean canType)
        {
            typeDropDown.AllowCustomText = canType;
            UpdatePanel2.Update();
        }

        public void ClearColumns()
        {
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

        /// <summary>
        /// The Select placeholder is added first and sorted along with the columns, then found by
        /// text and selected. The user must therefore pick a real column, and
        /// jobSchedule_getParmsXML rejects the placeholder. Duplicate names are kept.
        /// </summary>
        public new void SetColumns(List<String> names)
        {
            columnDropDown.Items.Clear();
            columnDropDown.Items.Add(new RadComboBoxItem(xcAdminResources.Select));
            foreach (String curColumn in names)
            {
                columnDropDown.Items.Add(new RadComboBoxItem(curColumn));
            }
            columnDropDown.SortItems();

            RadComboBoxItem selectItem = columnDropDown.Items.FindItemByText(xcAdminResources.Select);
            if (selectItem != null)
            {
                selectItem.Selected = true;
            }
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Sorts the caller's list in place, then selects the first type by text. An empty list
        /// leaves the drop-down with no items and its text unchanged.
        /// </summary>
        public void SetTypes(List<String> names)
        {
            typeDropDown.Items.Clear();
            names.Sort();
            foreach (String curType in names)
            {
                typeDropDown.Items.Add(new RadComboBoxItem(curType));
            }
            if (names.Count > 0)
            {
                typeDropDown.Text = names[0];
            }

            UpdatePanel2.Update();
        }

        /// <summary>
        /// Numeric is also the answer when no radio button is checked.
        /// </summary>
        public string GetColumnType()
        {
            if (rbMetadata.Checked)
            {
                return ("METADATA");
            }
            if (rbText.Checked)
            {
                return ("TEXT");
            }
            return ("NUMERIC");
        }

        /// <summary>
        /// Prefers the selected item and falls back to typed text when nothing is selected.
        /// </summary>
        public string GetColumnName()
        {
            if (columnDropDown.SelectedItem != null)
            {
                return (columnDropDown.SelectedItem.Text);
            }
            return (columnDropDown.Text);
        }

        /// <summary>
        /// The reverse of GetColumnName: typed text wins, and the selected item is used only when
        /// the text is empty.
        /// </summary>
        public string GetContentType()
        {
            String ret = typeDropDown.Text;
            if (String.IsNullOrEmpty(ret))
            {
                if (typeDropDown.SelectedItem != null)
                {
                    ret = typeDropDown.SelectedItem.Text;
                }
            }
            return (ret);
        }

        /// <summary>
        /// A null value is ignored. The field ID is always stored, but the term-set settings are
        /// applied to the picker only in metadata mode, and then the picker is reset so they take
        /// effect.
        /// </summary>
        public void SetFieldAttributes(ManagedMetadataColumnValues columnSett)
        {
            if (columnSett != null)
            {
                FieldId = columnSett.FieldId;
                if (rbMetadata.Checked)
                {
                    taxonomyControl.TermSetId = columnSett.TermSetId;
                    taxonomyControl.AllowFillIn = columnSett.AllowFillIn;
                    taxonomyControl.IsMulti = columnSett.AllowMulti;
                    taxonomyControl.TermId = columnSett.AnchorID;
                    taxonomyControl.Reset();
                }
                UpdatePanel3.Update();
            }
        }
        #endregion
    }
}
