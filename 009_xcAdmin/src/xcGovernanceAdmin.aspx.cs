/*
 * Serves an admin page whose tabs edit the governance setup: question definitions and per-type
 * dynamic questions kept in XML files handled by DataAccessWizardXml, and governance types and
 * dynamic data contracts kept in SQL tables reached through the "xcAdmin" connection. The first
 * request caches wizard metadata, the policy list, per-type contract column names, the wizard
 * control file list and the XML file paths in ViewState, and later postbacks read them back from
 * there. Each grid builds its rows in NeedDataSource, fills edit-form lists in ItemDataBound and
 * writes through its Insert, Update and Delete commands. The question, type and dynamic-question
 * commands then reload GovMetaData so the next bind sees the change. Contract XML is made by
 * serializing an empty contract object and merging in any values already stored for elements of
 * the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using Belvovan.Datalayer;
using galsaRio.Logic;
using xcAdmin.Logic;
using quaveRex.Logic.CommonProcessing;
using CommonProcessing = quaveRex.Logic.CommonProcessing;
using FileInfo = System.IO.FileInfo;
using DirectoryInfo = System.IO.DirectoryInfo;
using System.Data;
using Telerik.Web.UI;
using System.Xml.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Security.Application;
using Microsoft.SharePoint.Taxonomy;
using Encoder = Microsoft.Security.Application.Encoder;

namespace xcAdmin
{
    public partial class xcGovernanceAdmin : xcPage
    {
        /// <summary>
        /// Connection name passed to every OpenAdminConnection call and again to each query method,
        /// so changing it here moves all SQL work and path lookups to another connection.
        /// </summary>
        const string xcAdminConn = "xcAdmin";

        /// <summary>
        /// Holds the path of the question XML file in ViewState; the getter stores "" on first read
        /// so callers never get null. Page_Load sets it once from GetXmlDocPath, and the question
        /// grid's read, insert, update and delete all pass it to DataAccessWizardXml.
        /// </summary>
        private string XmlPathQuestions
        {
            get
            {
                if (this.ViewState["XmlPathQuestions"] == null)
                    this.ViewState["XmlPathQuestions"] = "";
                return (string)this.ViewState["XmlPathQuestions"];
            }
            set { this.ViewState["XmlPathQuestions"] = value; }
        }

        /// <summary>
        /// Same ViewState pattern as XmlPathQuestions, here for the governance types file path, set
        /// in Page_Load from GetXmlDocPath.
        /// </summary>
        private string XmlPathGovTypes
        {
            get
            {
                if (this.ViewState["XmlPathGovTypes"] == null)
                    this.ViewState["XmlPathGovTypes"] = "";
                return (string)this.ViewState["XmlPathGovTypes"];
            }
            set { this.ViewState["XmlPathGovTypes"] = value; }
        }

        /// <summary>
        /// Path of the dynamic questions XML file, kept in ViewState with an "" default; the
        /// type-question grid commands and btnAddToList_Click read and write that file through it.
        /// </summary>
        private string XmlPathDynamicQuestions
        {
            get
            {
                if (this.ViewState["XmlPathDynamicQuestions"] == null)
                    this.ViewState["XmlPathDynamicQuestions"] = "";
                return (string)this.ViewState["XmlPathDynamicQuestions"];
            }
            set { this.ViewState["XmlPathDynamicQuestions"] = value; }
        }


        /// <summary>
        /// Cached DataSet of governance types, questions and dynamic questions, carried in
        /// ViewState so postbacks do not reload it. Code looks its tables up by the names
        /// "xcGovernanceType", "xcQuestions" and "xcDynamicQuestions", so the tables from
        /// WizardXmlHelpers.GetWizardMetaData must carry those names. Before Page_Load fills it,
        /// the getter yields an empty DataSet whose table lookups return null.
        /// </summary>
        private DataSet GovMetaData
        {
            get
            {
                if (this.ViewState["GovMetaData"] == null)
                    this.ViewState["GovMetaData"] = new DataSet();
                return (DataSet)this.ViewState["GovMetaData"];
            }
            set { this.ViewState["GovMetaData"] = value; }
        }

        /// <summary>
        /// Policy ids and names from xcGovernancePolicy, loaded once on the first request and bound
        /// to the policy dropdown of the data contract edit form.
        /// </summary>
        private DataTable dtGovPolicies
        {
            get
            {
                if (this.ViewState["dtGovPolicies"] == null)
                    this.ViewState["dtGovPolicies"] = new DataTable();
                return (DataTable)this.ViewState["dtGovPolicies"];
            }
            set { this.ViewState["dtGovPolicies"] = value; }

        }

        /// <summary>
        /// Maps each governance type id to the element names of its data contract's serialized XML;
        /// these names become the choices of the contract column dropdown when a type question is
        /// edited. GetDataContracts replaces the whole map, and an id missing here triggers a
        /// rebuild in grdTypeQuestion_ItemDataBound.
        /// </summary>
        private Dictionary<string, List<string>> DataContractColumns
        {
            get
            {
                if (this.ViewState["DataContractColumns"] == null)
                    this.ViewState["DataContractColumns"] = new Dictionary<string, List<string>>();
                return (Dictionary<string, List<string>>)this.ViewState["DataContractColumns"];
            }
            set { this.ViewState["DataContractColumns"] = value; }
        }




        #region Page Load
        /// <summary>
        /// Data type choices for a question. Text and value are equal, so SelectedValue gives the
        /// same string that is stored as the question's DataType and later used to preselect the
        /// dropdown.
        /// </summary>
        private object[] Data_Types = new object[]
               { 
                   new ListItem("String","String"), new ListItem("Integer","Integer"), 
                   new ListItem("Date","Date"), new ListItem("Boolean","Boolean")
               };

        /// <summary>
        /// Choices for the contract of a dynamic data contract row. All three names have a case in
        /// GetSerializedDataObject, so any choice yields template XML on insert and on GenerateXML.
        /// </summary>
        private object[] DataContractList = new object[]
               { 
                   new ListItem("CollectionData","CollectionData"), 
                   new ListItem("ListPropertySettings","ListPropertySettings"), 
                   new ListItem("PermissionsAnalysisDataHolder","PermissionsAnalysisDataHolder")
               };

        /// <summary>
        /// Data contract choices for a governance type. GetSerializedDataObject has no case for
        /// "Parameters", so a type using it gets an empty column list in DataContractColumns.
        /// </summary>
        private List<string> CPDataContracts = new List<string> { "CollectionData", "ListPropertySettings", "Parameters" };
        /// <summary>
        /// Job type choices for a governance type, shown after a blank first entry in the edit
        /// form.
        /// </summary>
        private List<string> CPJobTypes = new List<string> { "Action", "Report" };
        /// <summary>
        /// Job sub code choices for a dynamic question. Only codes starting with "xc" narrow the
        /// topic and parent candidate lists in grdTypeQuestion_ItemDataBound; the "Set..." codes
        /// leave those lists spanning all job codes of the type.
        /// </summary>
        private List<string> CPJobSubCodes = new List<string> 
        { "SetCollection", "SetListProperties", "SetAudit", "xcrRightsBySiteUser", "xcrRightsByUserSite", "xcrCompRightsByUserSite", "xcrCompRightsBySiteUser" };


        /// <summary>
        /// Wizard question controls found on the first request, kept in ViewState. The getter has
        /// no default, so the value stays null until Page_Load runs with IsPostBack false; it feeds
        /// the control dropdown of the question edit form.
        /// </summary>
        System.IO.FileInfo[] fileInfo
        {
            get { return (FileInfo[])this.ViewState["fileInfo"]; }
            set { this.ViewState["fileInfo"] = value; }
        }
        /// <summary>
        /// Loads everything the tabs depend on, once, on the first request; postbacks skip this
        /// block and rely on the ViewState-backed properties, so the policy list and the control
        /// file list stay as first loaded for the life of the page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The same layout-relative folder is used to build preview control paths in
                // grdQuestions_ItemCommand, so both must stay in step.
                DirectoryInfo dirInfo = new DirectoryInfo(Server.MapPath(ResolveUrl(CoreCommon.FSLayoutsBelvovan() + "UserControls//Wizard//")));
                // Only files whose names start with "xcDQ" and end in ".ascx" are offered as
                // question controls, and only from the folder's direct contents, not its
                // subfolders.
                fileInfo = dirInfo.GetFiles("xcDQ*.ascx");

                GovMetaData = GetGovernanceMetaData();
                dtGovPolicies = GetGovPolicys();
                GetDataContracts();
                XmlPathQuestions = GetXmlDocPath("xcQuestions");
                XmlPathGovTypes = GetXmlDocPath("xcGovernanceTypes");
                XmlPathDynamicQuestions = GetXmlDocPath("xcDynamicQuestions");

            }
        }
        #endregion

        #region Tab Strip
        /// <summary>
        /// Picks the grid to refresh by the clicked tab's visible text. Renaming a tab in the
        /// markup without changing the matching case here leaves that tab unrefreshed, and unknown
        /// texts fall through with no action.
        /// </summary>
        protected void RadTabStrip1_TabClick(object sender, Telerik.Web.UI.RadTabStripEventArgs e)
        {
            switch (e.Tab.Text)
            {

                case "Manage Questions":
                    grdQuestions.Rebind();
                    break;
                case "Manage Policy Types":
                    grdGovTypes.Rebind();
                    break;
                case "Manage Policy Type Question":
                    // Rebinding the filter on every visit picks up types added on the policy types
                    // tab, since those commands reload GovMetaData. A copy is bound so the cached
                    // table itself is not handed to the control.
                    drpGovTypeFiler.DataSource = GovMetaData.Tables["xcGovernanceType"].Copy();
                    drpGovTypeFiler.DataTextField = "Name";
                    drpGovTypeFiler.DataValueField = "xcGovernanceTypeID";
                    drpGovTypeFiler.DataBind();
                    grdTypeQuestion.Rebind();
                    break;
                case "Manage Data Contracts":
                    grdDataContract.Rebind();
                    break;

            }
        }



        /// <summary>
        /// Dispatches on the button's CommandName. Only "NavBackQuestion" is handled, by hiding the
        /// preview panel; any other name does nothing.
        /// </summary>
        protected void btnQuestion_Click(object sender, EventArgs e)
        {

            string cmdName = ((Button)sender).CommandName;
            switch (cmdName)
            {
                case "NavBackQuestion":
                    {
                        pnlControl.Visible = false;
                        // UpdatePanel.Update makes the panel re-render during an asynchronous
                        // postback, so the browser receives the hidden state.
                        updShowControl.Update();
                    }
                    break;

            }
        }

        /// <summary>
        /// Governance types table from the wizard metadata; it is one of the three tables placed in
        /// GovMetaData.
        /// </summary>
        protected DataTable GetGovTypesXML()
        {
            return WizardXmlHelpers.GetWizardMetaData("xcGovernanceType");
        }

        /// <summary>
        /// Reads every policy id and name with an empty parameter set; Page_Load caches the result
        /// in dtGovPolicies.
        /// </summary>
        protected DataTable GetGovPolicys()
        {
            string sqlQuery = "Select xcGovernancePolicyID, Name From xcGovernancePolicy";

            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            DataTable Tbl = o_Data.GetDataTable("xcGovernancePolicy",xcAdminConn, sqlQuery, new Dictionary<string, object>());
            o_Data.CloseAll();

            return Tbl;

        }
        #endregion

        #region Manage Questions
        /// <summary>
        /// Reads the question list from the XML file on each bind instead of from GovMetaData, so
        /// the grid shows the file's current content after every command.
        /// </summary>
        protected void grdQuestions_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            List<xcQuestion> list = DataAccessWizardXml.GetxcQuestions(XmlPathQuestions);

            ((RadGrid)source).DataSource = list;
        }
        /// <summary>
        /// On "PreviewControl" from a data row, loads that question's user control into ucPreview
        /// so it renders with the question's text. Other commands and non-data items are ignored.
        /// </summary>
        protected void grdQuestions_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (e.Item is GridDataItem && e.CommandName == "PreviewControl")
            {
                // The grid's DataKeyNames must include QuestionText, ControlSrc and xcQuestionId,
                // because all three are read by row index from DataKeyValues.
                int itemIndex = Convert.ToInt32(e.Item.ItemIndex);
                string questionText = e.Item.OwnerTableView.DataKeyValues[itemIndex]["QuestionText"].ToString();
                string controlSrc = e.Item.OwnerTableView.DataKeyValues[itemIndex]["ControlSrc"].ToString();
                string questionId = e.Item.OwnerTableView.DataKeyValues[itemIndex]["xcQuestionId"].ToString();

                // ControlSrc is appended after an "xc" prefix unless the stored value already
                // starts with the "xc" of the file name.
                string ctlSrc = ResolveUrl(CoreCommon.FSLayoutsBelvovan() + "UserControls//Wizard//" + (controlSrc.StartsWith("xc") ? "" : "xc") + controlSrc);

                // LoadControl builds the control from the resolved virtual path and throws when no
                // control file exists there.
                var control = LoadControl(ctlSrc) as System.Web.UI.UserControl;

                // The question id becomes the control's ID and is then copied to the interface Id,
                // tying the preview to that question.
                control.ID = questionId;

                ucPreview.Controls.Add(control);
                // The loaded control must implement IxcDQControls; the direct cast throws
                // InvalidCastException otherwise.
                IxcDQControls c = (IxcDQControls)(object)control;

                c.Id = control.ID;
                c.QuestionText = questionText;
            }


        }

        /// <summary>
        /// For edit and insert forms, binds the data type and control dropdowns and, when an
        /// existing row is edited, preselects them from that row's current values.
        /// </summary>
        protected void grdQuestions_ItemDataBound(object sender, GridItemEventArgs e)
        {


            if ((e.Item is GridEditableItem) && (e.Item.IsInEditMode))
            {

                GridEditableItem gdEditItem = e.Item as GridEditableItem;

                Belvovan.Lib.xcDropDownList drpDataType = e.Item.FindControl("drpDataType") as xcDropDownList;
                Belvovan.Lib.xcDropDownList drpUserControls = e.Item.FindControl("drpUserControls") as xcDropDownList;

                // Binding runs on each ItemDataBound of an edit form, so both lists are rebuilt
                // whenever the form is bound.
                drpDataType.DataSource = Data_Types;
                drpDataType.DataBind();

                drpUserControls.DataSource = fileInfo;
                drpUserControls.DataBind();

                //Selection of Combobox
                if (!e.Item.OwnerTableView.IsItemInserted)
                {
                    // Preselection uses the row's column text; an insert form skips this and keeps
                    // each dropdown's default selection.
                    drpDataType.SelectedValue = gdEditItem["DataType"].Text;
                    drpUserControls.SelectedValue = gdEditItem["ControlSrc"].Text;
                }

            }
        }
        /// <summary>
        /// Deletes the question with this row's id from the XML file. On failure the message is
        /// shown as a literal in the grid and the delete is cancelled so the item stays;
        /// GovMetaData is reloaded in both cases.
        /// </summary>
        protected void grdQuestions_DeleteCommand(object source, GridCommandEventArgs e)
        {
            GridDataItem itm = (GridDataItem)e.Item;
            string questionId = itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["xcQuestionId"].ToString();

            CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                DataAccessWizardXml.DeletexcQuestion(XmlPathQuestions, questionId);
            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to delete Question. Reason: " + ex.Message));
                e.Canceled = true;

            }

            // Reloading keeps the questions table in GovMetaData, which feeds the type-question
            // lists, in line with the file.
            GovMetaData = GetGovernanceMetaData();

        }
        /// <summary>
        /// Rebuilds the whole question from the edit form plus the row's key and passes it to
        /// UpdatexcQuestion. The failure handling and the metadata reload follow the same pattern
        /// as delete.
        /// </summary>
        protected void grdQuestions_UpdateCommand(object source, GridCommandEventArgs e)
        {

            GridEditableItem item = e.Item as GridEditableItem;
            xcQuestion q = new xcQuestion();
            q.xcQuestionID = item.OwnerTableView.DataKeyValues[item.ItemIndex]["xcQuestionId"].ToString();
            q.QuestionText = ((Belvovan.Lib.xcTextBox)item.FindControl("txtQuestionText")).Text;
            q.DataType = ((Belvovan.Lib.xcDropDownList)item.FindControl("drpDataType")).SelectedValue;
            q.ControlSrc = ((Belvovan.Lib.xcDropDownList)item.FindControl("drpUserControls")).SelectedValue;
            q.ResourceCode = ((Belvovan.Lib.xcTextBox)item.FindControl("txtResourceCode")).Text;

            try
            {
                DataAccessWizardXml.UpdatexcQuestion(XmlPathQuestions, q);

            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to update Question. Reason: " + ex.Message));
                e.Canceled = true;
            }

            GovMetaData = GetGovernanceMetaData();
        }

        /// <summary>
        /// Builds a question from the insert form without setting xcQuestionID and passes it to
        /// AddxcQuestions.
        /// </summary>
        protected void grdQuestions_InsertCommand(object source, GridCommandEventArgs e)
        {
            GridEditFormInsertItem item = e.Item as GridEditFormInsertItem;
            xcQuestion q = new xcQuestion();
            // The encoded text is what gets stored, so an ampersand is saved as "&amp;" and later
            // shows that way in plain-text displays.
            q.QuestionText = Encoder.XmlEncode(((Belvovan.Lib.xcTextBox)item.FindControl("txtQuestionText")).Text);
            q.DataType = ((Belvovan.Lib.xcDropDownList)item.FindControl("drpDataType")).SelectedValue;
            q.ControlSrc = ((Belvovan.Lib.xcDropDownList)item.FindControl("drpUserControls")).SelectedValue;
            // ResourceCode is XML-encoded the same way as the question text.
            q.ResourceCode = Encoder.XmlEncode(((Belvovan.Lib.xcTextBox)item.FindControl("txtResourceCode")).Text);

            try
            {
                DataAccessWizardXml.AddxcQuestions(XmlPathQuestions, q);

            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to insert Question. Reason: " + ex.Message));
                e.Canceled = true;
            }

            GovMetaData = GetGovernanceMetaData();
        }

        #endregion

        #region Manage Governance Types
        /// <summary>
        /// Shows the types from GovMetaData as last reloaded, bound through a copy's DefaultView so
        /// the cached table stays detached from the grid.
        /// </summary>
        protected void grdGovTypes_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            ((RadGrid)source).DataSource = GovMetaData.Tables["xcGovernanceType"].Copy().DefaultView;

        }

        /// <summary>
        /// Fills the DataContract and JobType dropdowns of a type's edit form, each with a blank
        /// first item. When a row is edited, it selects that row's stored values, or the blank item
        /// when a value is empty or not in the list; insert forms get the blank item.
        /// </summary>
        protected void grdGovTypes_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if ((e.Item is GridEditableItem) && (e.Item.IsInEditMode))
            {
                GridEditableItem gdEditItem = e.Item as GridEditableItem;
                xcDropDownList drpDataContract = e.Item.FindControl("ddlDataContract") as xcDropDownList;
                xcDropDownList drpJobType = e.Item.FindControl("drpJobType") as xcDropDownList;
                drpDataContract.DataSource = CPDataContracts;
                drpDataContract.DataBind();
                // The blank item at index 0 is how "no value" is offered; selecting index 0 picks
                // it.
                drpDataContract.Items.Insert(0, new RadComboBoxItem(null,null));

                drpJobType.DataSource = CPJobTypes;
                drpJobType.DataBind();
                drpJobType.Items.Insert(0, new RadComboBoxItem(null,null));

                if (!e.Item.OwnerTableView.IsItemInserted)
                {
                    // Reads by position. With columns ordered xcGovernanceTypeID, Name,
                    // Description, MinRank, MaxRank, DataContract, JobType, index 5 is
                    // DataContract and 6 is JobType, so a change in the table's column order
                    // shifts these picks.
                    string sSelected = ((System.Data.DataRowView)gdEditItem.DataItem).Row.ItemArray[5].ToString();
                    string jSelected = ((System.Data.DataRowView)gdEditItem.DataItem).Row.ItemArray[6].ToString();
                    // An empty stored value, or one that is not in CPDataContracts, falls back to
                    // the blank item; for example, a stored "Other" selects index 0.
                    if ((sSelected != "") && (drpDataContract.FindItemByValue(sSelected) != null))
                    {
                        drpDataContract.FindItemByValue(sSelected).Selected = true;
                    }
                    else
                    {
                        drpDataContract.SelectedIndex = 0;
                    }

                    if ((jSelected != "") && (drpJobType.FindItemByValue(jSelected) != null))
                    {
                        drpJobType.FindItemByValue(jSelected).Selected = true;
                    }
                    else
                    {
                        drpJobType.SelectedIndex = 0;
                        return;
                    }
                }
                else
                {
                    drpDataContract.SelectedIndex = 0;
                    drpJobType.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Deletes the type row by its Guid key with a parameterized statement, then reloads
        /// GovMetaData whether or not the delete succeeded.
        /// </summary>
        protected void grdGovTypes_DeleteCommand(object source, GridCommandEventArgs e)
        {
            GridDataItem itm = (GridDataItem)e.Item;
            // The key must parse as a Guid. Parsing runs before the try, so a malformed key throws
            // out of the handler instead of cancelling the command.
            Guid GovernanceTypeId = new Guid(itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["xcGovernanceTypeID"].ToString());
            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                string sSql = "DELETE from xcGovernanceType Where xcGovernanceTypeID = @xcGovernanceTypeID ";

                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add("@xcGovernanceTypeID", GovernanceTypeId);
                o_Data.ExecuteSQLWParams(xcAdminConn, sSql,parms);
            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to delete Governance Type. Reason: " + ex.Message));
                e.Canceled = true;

            }

            GovMetaData = GetGovernanceMetaData();

        }
        protected void grdGovTypes_UpdateCommand(object source, GridCommandEventArgs e)
        {
            GridEditableItem gdEditItem = e.Item as GridEditableItem;
            Guid GovernanceTypeId = new Guid(gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["xcGovernanceTypeID"].ToString());
            GridEditManager editMan = gdEditItem.EditManager;
            xcDropDownList drpDataContract = gdEditItem.FindControl("ddlDataContract") as xcDropDownList;
            xcDropDownList drpJobType = gdEditItem.FindControl("drpJobType") as xcDropDownList;

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@xcGovernanceTypeID", GovernanceTypeId);
            parms.Add("@DataContract", drpDataContract.SelectedValue.ToString());
            parms.Add("@JobType", drpJobType.SelectedValue);

            // Dictionary.Add throws ArgumentException on a duplicate key, so an editable column
            // whose unique name is DataContract, JobType or xcGovernanceTypeID makes the handler
            // throw before the database is touched.
            foreach (GridColumn column in e.Item.OwnerTableView.RenderColumns)
            {
                IGridEditableColumn ed = column as IGridEditableColumn;
                if ((ed != null) && (ed.IsEditable == true))
                {
                    object columnEditor = editMan.GetColumnEditor(ed);
                    
                    string paramName = "@" + column.UniqueName;
                    string txt = columnEditor.ToString();
                    object val = null;

                    // Only text editors are read and values from any other editor type are
                    // skipped, so numeric fields such as MinRank travel as strings like "5".
                    var editor = columnEditor as GridTextColumnEditor;

                    if (editor != null)
                    {
                        string text = editor.Text;
                        val = editor.Text;
                        parms.Add(paramName, val);
                    }


                }
            }

                        
            // The connection is opened after the parameters are built and is closed in finally,
            // whether or not the statement succeeds.
            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                string sSql = "Update xcGovernanceType set Name = @Name, Description = @Description, MinRank = @MinRank,  " +
                              "MaxRank = @MaxRank, DataContract = @DataContract, JobType = @JobType Where xcGovernanceTypeID = @xcGovernanceTypeID ";

                o_Data.ExecuteSQLWParams(xcAdminConn, sSql, parms);
            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to update Governance Type. Reason: " + ex.Message));
                e.Canceled = true;

            }
            finally
            {
                o_Data.CloseAll();
            }

            // Reloads GovMetaData so the types grid, and the type filter on the type-question tab,
            // see the change.
            GovMetaData = GetGovernanceMetaData();

        }
        /// <summary>
        /// Gathers parameters the same way as the update handler, minus the key; the new row's id
        /// comes from NEWID() in the statement itself.
        /// </summary>
        protected void grdGovTypes_InsertCommand(object source, GridCommandEventArgs e)
        {
            GridEditableItem gdEditItem = e.Item as GridEditableItem;
            GridEditManager editMan = gdEditItem.EditManager;
            xcDropDownList drpDataContract = gdEditItem.FindControl("ddlDataContract") as xcDropDownList;
            xcDropDownList drpJobType = gdEditItem.FindControl("drpJobType") as xcDropDownList;

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@DataContract", drpDataContract.SelectedValue.ToString());
            parms.Add("@JobType", drpJobType.SelectedValue);
            
            foreach (GridColumn column in e.Item.OwnerTableView.RenderColumns)
            {
                IGridEditableColumn ed = column as IGridEditableColumn;
                if ((ed != null) && (ed.IsEditable == true))
                {
                    object columnEditor = editMan.GetColumnEditor(ed);
                    string paramName = "@" + column.UniqueName;
                    object val = null;
                    var editor = columnEditor as GridTextColumnEditor;

                    if (editor != null)
                    {

                        string text = editor.Text;
                        val = editor.Text;
                        parms.Add(paramName, val);
                    }

                }
            }

            // NEWID() makes SQL Server generate the Guid, so no id parameter is needed and the new
            // id is not returned to the page.
            string sSql = "Insert into xcGovernanceType (xcGovernanceTypeID,Name,Description,MinRank,MaxRank,DataContract,JobType) " +
                         "values (NEWID(),@Name,@Description,@MinRank,@MaxRank,@DataContract,@JobType)";

            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                o_Data.ExecuteSQLWParams(xcAdminConn, sSql, parms);
            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to insert  Governance Type. Reason: " + ex.Message));
                e.Canceled = true;

            }
            finally
            {
                o_Data.CloseAll();
            }

            GovMetaData = GetGovernanceMetaData();

        }



        /// <summary>
        /// Builds a fresh DataSet from the types, questions and dynamic questions tables, in that
        /// order. A DataTable can belong to only one DataSet, so Add throws if GetWizardMetaData
        /// returns a table that another set already holds.
        /// </summary>
        protected DataSet GetGovernanceMetaData()
        {
            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            DataSet ds = new DataSet();
            ds.Tables.Add(GetGovTypesXML());
            ds.Tables.Add(GetQuestionsXML());
            ds.Tables.Add(GetDynamicQuestionsXML());
            o_Data.CloseAll();
            return ds;

        }

        protected DataTable GetQuestionsXML()
        {
            return WizardXmlHelpers.GetWizardMetaData("xcQuestions");
        }
        /// <summary>
        /// Returns whatever path getDefaultPath reports for the given file name and closes the
        /// connection before returning; Page_Load calls it for the three XML files.
        /// </summary>
        protected string GetXmlDocPath(string fileName)
        {
            string Path = "";

            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            Path = o_Data.getDefaultPath(fileName);
            o_Data.CloseAll();

            return Path;

        }

        protected DataTable GetDynamicQuestionsXML()
        {
            return WizardXmlHelpers.GetWizardMetaData("xcDynamicQuestions");

        }

        /// <summary>
        /// Rebuilds DataContractColumns from a fresh read of the governance types. For each type id
        /// it stores the element names of that type's serialized contract, and only the first row
        /// seen for an id is kept.
        /// </summary>
        protected void GetDataContracts()
        {
            DataContractColumns = new Dictionary<string, List<string>>();
            // Sorting by id fixes the iteration order. OrderBy is stable, so rows that share an id
            // keep their table order, and the first of them is the one kept.
            DataRow[] drArray = WizardXmlHelpers.GetWizardMetaData("xcGovernanceType").AsEnumerable().OrderBy(gt => gt.Field<String>("xcGovernanceTypeID")).ToArray();

            if (drArray != null && drArray.Count() > 0)
            {
                foreach (var drItem in drArray)
                {
                    // The sort uses "xcGovernanceTypeID" and this lookup uses
                    // "xcGovernanceTypeId"; DataRow name lookup falls back to a case-insensitive
                    // match, so both reach the same column.
                    string govTypeId = drItem["xcGovernanceTypeId"].xc2string();
                    string contract = drItem["DataContract"].xc2string();
                    

                    if (!DataContractColumns.ContainsKey(govTypeId))
                    {
                        // For "CollectionData" this is the list of child element names of an empty
                        // CollectionData serialized to XML; an unknown contract name gives an
                        // empty list.
                        List<string> contractElements = GetContractElements(contract);
                        DataContractColumns.Add(govTypeId, contractElements);
                    }

                }
            }
        }

        /// <summary>
        /// Filters the cached dynamic questions. With a type id, it keeps rows of that type, then
        /// optionally only rows with the given job sub code, then all rows except the excluded
        /// question id; with an empty type id, it keeps all rows. For type "T", job
        /// "xcrRightsBySiteUser" and exclude "D1", the result holds the type T rows with that job
        /// code except D1.
        /// </summary>
        protected DataTable GetDynamicQuestionByType(string GovTypeId, string JobCode = "", string ExcludeQuestionId = "")
        {
            DataTable returnTbl = new DataTable();
            DataTable dqtbl = GovMetaData.Tables["xcDynamicQuestions"].Copy();

            DataRow[] dqtmp = (new List<DataRow>()).ToArray();
           
            if (GovTypeId != "")
            {
                dqtmp = dqtbl.AsEnumerable()
                .Where(dq => dq.Field<string>("xcGovernanceTypeID") == GovTypeId).ToArray();

                if (JobCode != "" && dqtmp != null && dqtmp.Count() > 0)
                {
                    dqtmp = dqtmp.AsEnumerable()
                         .Where(dq => dq.Field<string>("JobSubCode") == JobCode).ToArray();

                }

                if (ExcludeQuestionId != "" && dqtmp != null && dqtmp.Count() > 0)
                {
                    dqtmp = dqtmp.AsEnumerable()
                         .Where(dq => dq.Field<string>("xcDynamicQuestionId") != ExcludeQuestionId).ToArray();
                }
            }
            else
            {
                dqtmp = dqtbl.AsEnumerable()
                     .Select(dq => dq).ToArray();
            }

            // CopyToDataTable throws InvalidOperationException on an empty sequence, so it is
            // guarded here. When nothing matches, the method returns a new DataTable with no
            // columns, which callers only enumerate.
            if (dqtmp != null && dqtmp.Count() > 0)
            {
                returnTbl = dqtmp.CopyToDataTable();
            }
            
            return returnTbl;

        }

        /// <summary>
        /// Builds the candidates for the topic and parent pickers: the type's dynamic questions for
        /// the job code, minus the question being edited so it cannot point at itself, joined to
        /// the question texts. Each item shows "QuestionText - ControlSrc", for example "Site
        /// owner? - xcDQText.ascx".
        /// </summary>
        protected DataTable GetDynamicQuestionsList(string QuestionId, string GoveTypeId, string JobCode)
        {
            DataTable questionTbl = GovMetaData.Tables["xcQuestions"].Copy();

            DataTable dqtmp = GetDynamicQuestionByType(GoveTypeId, JobCode, QuestionId);

            DataTable returnTbl = new DataTable();
            returnTbl.Columns.Add("xcDynamicQuestionID", typeof(string));
            returnTbl.Columns.Add("QuestionTextAndControlSrc", typeof(string));
            returnTbl.Columns.Add("SortOrder", typeof(int));

            // The inner join drops dynamic questions whose xcQuestionID has no question row.
            // SortOrder is stored as text: Convert.ToInt32 turns null into 0 and throws
            // FormatException on text such as "a".
            var result = dqtmp.AsEnumerable()
                .Join(questionTbl.AsEnumerable(),
                          p => p.Field<string>("xcQuestionID"),
                          c => c.Field<string>("xcQuestionID"),
                          (p, c) => new { p, c })
                .Select(x => new
                {
                    xcDynamicQuestionID = x.p.Field<string>("xcDynamicQuestionID"),
                    QuestionTextAndControlSrc = x.c.Field<string>("QuestionText") + " - " + x.c.Field<string>("ControlSrc"),
                    SortOrder = Convert.ToInt32(x.p.Field<string>("SortOrder"))
                });

            if (result != null && result.Count() > 0)
            {
                foreach (var item in result)
                {
                    DataRow tbldr = returnTbl.NewRow();

                    tbldr["xcDynamicQuestionID"] = item.xcDynamicQuestionID;
                    tbldr["QuestionTextAndControlSrc"] = item.QuestionTextAndControlSrc;
                    tbldr["SortOrder"] = item.SortOrder;
                    returnTbl.Rows.Add(tbldr);
                }
            }

            // Setting the view's sort orders the rows a bound list shows, since binding a
            // DataTable goes through its DefaultView; the rows inside the table keep their
            // insertion order.
            returnTbl.DefaultView.Sort = "SortOrder ASC";

            return returnTbl;

        }

        /// <summary>
        /// Produces the type-question grid rows for the type chosen in drpGovTypeFiler. Each
        /// dynamic question is combined with its question's text, control and data type, and with
        /// the texts of its topic and parent questions. The full schema is created first, so the
        /// grid still gets its columns when no type is selected.
        /// </summary>
        protected DataTable GetDynamicQuestionsGrid()
        {
            string GovernanceTypeID;

            DataTable dtxcQuestions = WizardXmlHelpers.GetWizardMetaData("xcQuestions");

            DataTable tmpDynamicQuestions;

            DataTable returnTbl = new DataTable();
            returnTbl.Columns.Add("xcDynamicQuestionID", typeof(string));
            returnTbl.Columns.Add("xcGovernanceTypeID", typeof(string));
            returnTbl.Columns.Add("IsTopic", typeof(bool));
            returnTbl.Columns.Add("IsRequired", typeof(bool));
            returnTbl.Columns.Add("TopicQuestionId", typeof(string));
            returnTbl.Columns.Add("ParentQuestionId", typeof(string));
            returnTbl.Columns.Add("xcQuestionID", typeof(string));
            returnTbl.Columns.Add("SortOrder", typeof(int));
            returnTbl.Columns.Add("JobSubCode", typeof(string));
            returnTbl.Columns.Add("DataContractColumn", typeof(string));
            returnTbl.Columns.Add("ValidationCode", typeof(string));
            returnTbl.Columns.Add("EnableOnParentValue", typeof(string));
            returnTbl.Columns.Add("QuestionText", typeof(string));
            returnTbl.Columns.Add("ControlSrc", typeof(string));
            returnTbl.Columns.Add("DataType", typeof(string));
            returnTbl.Columns.Add("TopicQuestionText", typeof(string));
            returnTbl.Columns.Add("ParentQuestionText", typeof(string));

            // A SelectedIndex of -1 means no type is selected, and the empty table is returned.
            if (drpGovTypeFiler.SelectedIndex == -1)
            {
                return returnTbl;
            }
            else
            {
                GovernanceTypeID = drpGovTypeFiler.SelectedValue;
            }

            tmpDynamicQuestions = GetDynamicQuestionByType(GovernanceTypeID, "", "");

            var result = tmpDynamicQuestions.AsEnumerable()
                .Join(dtxcQuestions.AsEnumerable(),
                          dq => dq.Field<string>("xcQuestionID"),
                          q => q.Field<string>("xcQuestionID"),
                          (dq, q) => new
                          {
                              xcDynamicQuestionID = dq.Field<string>("xcDynamicQuestionID"),
                              xcGovernanceTypeID = dq.Field<string>("xcGovernanceTypeID"),
                              IsTopic = dq.Field<string>("IsTopic"),
                              IsRequired = dq.Field<string>("IsRequired"),
                              TopicQuestionId = dq.Field<string>("TopicQuestionId"),
                              ParentQuestionId = dq.Field<string>("ParentQuestionId"),
                              xcQuestionID = dq.Field<string>("xcQuestionID"),
                              SortOrder = dq.Field<string>("SortOrder"),
                              JobSubCode = dq.Field<string>("JobSubCode"),
                              DataContractColumn = dq.Field<string>("DataContractColumn"),
                              ValidationCode = dq.Field<string>("ValidationCode"),
                              EnableOnParentValue = dq.Field<string>("EnableOnParentValue"),
                              QuestionText = q.Field<string>("QuestionText"),
                              ControlSrc = q.Field<string>("ControlSrc"),
                              DataType = q.Field<string>("DataType")
                          });

            if (result != null && result.Count() > 0)
            {
                foreach (var row in result)
                {
                    string TopicQuestionId = "";
                    string TopicQuestionText = "";

                    // Looks up the topic by id among the same type's dynamic questions and takes
                    // its question text. If TopicQuestionId names a question that is missing,
                    // belongs to another type or has no question row, both the row's
                    // TopicQuestionId and its TopicQuestionText come out as "".
                    var top = tmpDynamicQuestions.AsEnumerable()
                        .Join(dtxcQuestions.AsEnumerable(),
                          tdq => tdq.Field<string>("xcQuestionID"),
                          tq => tq.Field<string>("xcQuestionID"),
                          (tdq, tq) => new
                          {
                              tdq,
                              tq
                          })
                             .Where(a => a.tdq.Field<string>("xcGovernanceTypeID") == GovernanceTypeID &&
                                    a.tdq.Field<string>("xcDynamicQuestionID") == row.TopicQuestionId
                             )
                           .Select(a => new
                              {
                                  TopicQuestionId = a.tdq.Field<string>("xcDynamicQuestionID"),
                                  TopicQuestionText = a.tq.Field<string>("QuestionText")
                              });

                    if (top != null)
                    {
                        // Distinct compares the anonymous values field by field. The loop keeps
                        // the last match, so several matches with different texts leave the last
                        // one.
                        foreach (var item in top.Distinct())  // only create one row
                        {
                            TopicQuestionId = item.TopicQuestionId;
                            TopicQuestionText = item.TopicQuestionText;
                        }

                    }

                    string ParentQuestionId = "";
                    string ParentQuestionText = "";

                    // The parent lookup follows the same pattern as the topic lookup, and an
                    // unmatched ParentQuestionId is likewise shown as "".
                    var par = tmpDynamicQuestions.AsEnumerable()
                            .Join(dtxcQuestions.AsEnumerable(),
                              pdq => pdq.Field<string>("xcQuestionID"),
                              pq => pq.Field<string>("xcQuestionID"),
                              (pdq, pq) => new
                              {
                                  pdq,
                                  pq
                              })
                                .Where(a => a.pdq.Field<string>("xcGovernanceTypeID") == GovernanceTypeID &&
                                       a.pdq.Field<string>("xcDynamicQuestionID") == row.ParentQuestionId
                                 )
                                   .Select(a => new
                                       {
                                           ParentQuestionId = a.pdq.Field<string>("xcDynamicQuestionID"),
                                           ParentQuestionText = a.pq.Field<string>("QuestionText")
                                       });

                    if (par != null)
                    {
                        foreach (var item in par.Distinct())  // only create one row
                        {
                            ParentQuestionId = item.ParentQuestionId;
                            ParentQuestionText = item.ParentQuestionText;
                        }

                    }



                    DataRow tbldr = returnTbl.NewRow();

                    tbldr["xcDynamicQuestionID"] = row.xcDynamicQuestionID;
                    tbldr["xcGovernanceTypeID"] = row.xcGovernanceTypeID;
                    // The flags are stored as text. Convert.ToBoolean accepts "true" or "false" in
                    // any case, returns false for null and throws FormatException for any other
                    // text.
                    tbldr["IsTopic"] = Convert.ToBoolean(row.IsTopic);
                    tbldr["IsRequired"] = Convert.ToBoolean(row.IsRequired);
                    tbldr["TopicQuestionId"] = TopicQuestionId;
                    tbldr["ParentQuestionId"] = ParentQuestionId;
                    tbldr["xcQuestionID"] = row.xcQuestionID;
                    // Same conversion as in GetDynamicQuestionsList: a null sort order becomes 0,
                    // and non-numeric text throws.
                    tbldr["SortOrder"] = Convert.ToInt32(row.SortOrder);
                    tbldr["JobSubCode"] = row.JobSubCode;
                    tbldr["DataContractColumn"] = row.DataContractColumn;
                    tbldr["ValidationCode"] = row.ValidationCode;
                    tbldr["EnableOnParentValue"] = row.EnableOnParentValue;
                    tbldr["ControlSrc"] = row.ControlSrc;
                    tbldr["DataType"] = row.DataType;
                    tbldr["QuestionText"] = row.QuestionText;
                    tbldr["TopicQuestionText"] = TopicQuestionText;
                    tbldr["ParentQuestionText"] = ParentQuestionText;
                    returnTbl.Rows.Add(tbldr);
                }
            }
            // Groups the rows by job sub code, then by sort order. For rows ("",2), ("SetAudit",1)
            // and ("",1), the grid shows ("",1), ("",2), ("SetAudit",1).
            returnTbl.DefaultView.Sort = "JobSubCode, SortOrder ASC";

            return returnTbl;

        }

        /// <summary>
        /// Rebinds the grid only when a type is selected.
        /// </summary>
        protected void drpGovTypeFiler_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (drpGovTypeFiler.SelectedIndex > -1)
            {
                grdTypeQuestion.Rebind();
            }

        }

        protected void grdTypeQuestion_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            ((RadGrid)source).DataSource = GetDynamicQuestionsGrid();

        }

        protected void grdTypeQuestion_ItemCreated(object sender, GridItemEventArgs e)
        {


        }

        /// <summary>
        /// Prepares the type-question edit form. It sets the checkboxes, then binds the question
        /// list, the topic and parent candidate lists, the contract column list for the filtered
        /// type and the job sub code list. Finally it selects the stored values when a row is
        /// edited, or the first entries when a row is inserted.
        /// </summary>
        protected void grdTypeQuestion_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if ((e.Item is GridEditableItem) && (e.Item.IsInEditMode))
            {
                GridEditableItem gdEditItem = e.Item as GridEditableItem;
                xcCheckBox chkIsRequired = e.Item.FindControl("chkIsRequired") as xcCheckBox;
                xcCheckBox chkIsTopic = e.Item.FindControl("chkIsTopic") as xcCheckBox;
                xcListBox lstQuestions = e.Item.FindControl("lstQuestions") as xcListBox;
                xcListBox lstTopicQuestion = e.Item.FindControl("lstTopicQuestion") as xcListBox;
                xcListBox lstParentQuestion = e.Item.FindControl("lstParentQuestion") as xcListBox;
                xcDropDownList drpContractColumn = e.Item.FindControl("drpContractColumn") as xcDropDownList;
                xcDropDownList drpJobSubCode = e.Item.FindControl("drpJobSubCode") as xcDropDownList;

                string dqSelected = "";
                string qSelected = "";
                string tqSelected = "";
                string pqSelected = "";
                string cnSelected = "";
                string jsSelected = "";
                bool isTopicSelected = false;
                bool isReqSelected = false;
                // Requires a type to be selected in drpGovTypeFiler, since SelectedItem is
                // dereferenced without a check.
                string currSelected = drpGovTypeFiler.SelectedItem.Value.ToString();
                if (!e.Item.OwnerTableView.IsItemInserted)
                {
                    dqSelected = gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["xcDynamicQuestionId"].ToString();
                    qSelected = gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["xcQuestionId"].ToString();
                    tqSelected = gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["TopicQuestionId"].ToString();
                    pqSelected = gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["ParentQuestionId"].ToString();
                    cnSelected = gdEditItem["DataContractColumn"].Text;
                    jsSelected = gdEditItem["JobSubCode"].Text;
                    // Convert.ToBoolean throws on an empty string, so an empty cell leaves the
                    // flag false.
                    if (!string.IsNullOrEmpty(gdEditItem["IsTopic"].Text))
                    {
                        isTopicSelected = Convert.ToBoolean(gdEditItem["IsTopic"].Text);
                    }
                    if (!string.IsNullOrEmpty(gdEditItem["IsRequired"].Text))
                    {
                        isReqSelected = Convert.ToBoolean(gdEditItem["IsRequired"].Text);
                    }


                }

                chkIsTopic.Checked = isTopicSelected;
                chkIsRequired.Checked = isReqSelected;

                lstQuestions.DataSource = GovMetaData.Tables["xcQuestions"].Copy();
                lstQuestions.DataTextField = "QuestionText";
                lstQuestions.DataValueField = "xcQuestionId";
                lstQuestions.DataBind();
                lstQuestions.Items.Insert(0, new RadListBoxItem(null,null));

               
                
                // The job code is passed only when it starts with "xc". For "xcrRightsBySiteUser"
                // the candidates are limited to that job code, while "SetAudit" or "" passes ""
                // and the candidates cover every job code of the type. On insert, dqSelected is
                // "", so no question is excluded.
                lstTopicQuestion.DataSource = GetDynamicQuestionsList(dqSelected, currSelected, jsSelected.StartsWith("xc") ? jsSelected : "" );
                lstTopicQuestion.DataTextField = "QuestionTextAndControlSrc";
                lstTopicQuestion.DataValueField = "xcDynamicQuestionId";
                lstTopicQuestion.DataBind();
                lstTopicQuestion.Items.Insert(0, new RadListBoxItem(null,null));

                lstParentQuestion.DataSource = GetDynamicQuestionsList(dqSelected, currSelected, jsSelected.StartsWith("xc") ? jsSelected : "");
                lstParentQuestion.DataTextField = "QuestionTextAndControlSrc";
                lstParentQuestion.DataValueField = "xcDynamicQuestionId";
                lstParentQuestion.DataBind();
                lstParentQuestion.Items.Insert(0, new RadListBoxItem(null,null));
              
                
                // DataContractColumns is filled in Page_Load on the first request, so it is
                // rebuilt when the selected type was added after that.
                if (!DataContractColumns.ContainsKey(currSelected))
                {
                    GetDataContracts();
                }
                // If the type is still absent after the rebuild, the indexer throws
                // KeyNotFoundException.
                List<string> drpList = DataContractColumns[currSelected];
                drpContractColumn.DataSource = drpList;
                drpContractColumn.DataBind();
                drpContractColumn.Items.Insert(0, new RadComboBoxItem(null,null));


                drpJobSubCode.DataSource = CPJobSubCodes;
                drpJobSubCode.DataBind();
                drpJobSubCode.Items.Insert(0, new RadComboBoxItem(null,null));

                if (!e.Item.OwnerTableView.IsItemInserted)
                {
                    // Each list selects its stored value when present, otherwise index 0, which
                    // for lists with a leading blank is the blank item.
                    if ((qSelected != null) && (lstQuestions.FindItemByValue(qSelected) != null))
                    {
                        lstQuestions.FindItemByValue(qSelected).Selected = true;
                    }
                    else
                    {
                        if (lstQuestions.Items.Count > 0) { lstQuestions.SelectedIndex = 0; }
                    }

                    if ((tqSelected != null) && (lstTopicQuestion.FindItemByValue(tqSelected) != null))
                    {
                        lstTopicQuestion.FindItemByValue(tqSelected).Selected = true;
                    }
                    else
                    {
                        if (lstTopicQuestion.Items.Count > 0) { lstTopicQuestion.SelectedIndex = 0; }
                    }

                    if ((pqSelected != null) && (lstParentQuestion.FindItemByValue(pqSelected) != null))
                    {
                        lstParentQuestion.FindItemByValue(pqSelected).Selected = true;
                    }
                    else
                    {
                        if (lstParentQuestion.Items.Count > 0) { lstParentQuestion.SelectedIndex = 0; }
                    }

                    if ((cnSelected != "") && (drpContractColumn.FindItemByValue(cnSelected) != null))
                    {
                        drpContractColumn.FindItemByValue(cnSelected).Selected = true;
                    }
                    else
                    {
                        if (drpContractColumn.Items.Count > 0) { drpContractColumn.SelectedIndex = 0; }
                    }

                    if ((jsSelected != "") && (drpJobSubCode.FindItemByValue(jsSelected) != null))
                    {
                        drpJobSubCode.FindItemByValue(jsSelected).Selected = true;
                        return;
                    }
                    if (drpJobSubCode.Items.Count > 0)
                    {
                        drpJobSubCode.SelectedIndex = 0;
                        return;
                    }
                }
                else
                {
                    // Insert forms start every list at index 0.
                    if (lstQuestions.Items.Count > 0) { lstQuestions.SelectedIndex = 0; }
                    if (lstTopicQuestion.Items.Count > 0) { lstTopicQuestion.SelectedIndex = 0; }
                    if (lstParentQuestion.Items.Count > 0) { lstParentQuestion.SelectedIndex = 0; }
                    if (drpContractColumn.Items.Count > 0) { drpContractColumn.SelectedIndex = 0; }
                    if (drpJobSubCode.Items.Count > 0) { drpJobSubCode.SelectedIndex = 0; }
                }
            }
        }

        /// <summary>
        /// Deletes the dynamic question with this row's key from the dynamic questions XML file. On
        /// failure it shows a message and cancels; GovMetaData is reloaded either way.
        /// </summary>
        protected void grdTypeQuestion_DeleteCommand(object source, GridCommandEventArgs e)
        {
            GridDataItem itm = (GridDataItem)e.Item;
            string qId = itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["xcDynamicQuestionId"].ToString();
            CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                DataAccessWizardXml.DeletexcDynamicQuestion(XmlPathDynamicQuestions, qId);
            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to delete Governance Type. Reason: " + ex.Message));
                e.Canceled = true;

            }

            GovMetaData = GetGovernanceMetaData();

        }
        /// <summary>
        /// Reads the edit form into a dynamic question keyed by the row's xcDynamicQuestionId and
        /// passes it to UpdatexcDynamicQuestion.
        /// </summary>
        protected void grdTypeQuestion_UpdateCommand(object source, GridCommandEventArgs e)
        {

            GridEditableItem item = e.Item as GridEditableItem;
            xcCheckBox chkIsRequired = e.Item.FindControl("chkIsRequired") as xcCheckBox;
            xcCheckBox chkIsTopic = item.FindControl("chkIsTopic") as xcCheckBox;
            xcListBox lstTopicQuestion = item.FindControl("lstTopicQuestion") as xcListBox;
            xcListBox lstParentQuestion = item.FindControl("lstParentQuestion") as xcListBox;
            xcListBox lstQuestions = item.FindControl("lstQuestions") as xcListBox;
            xcDropDownList drpJobSubCode = item.FindControl("drpJobSubCode") as xcDropDownList;
            xcDropDownList drpContractColumn = item.FindControl("drpContractColumn") as xcDropDownList;
            xcDynamicQuestion q = new xcDynamicQuestion();
            q.xcDynamicQuestionID = item.OwnerTableView.DataKeyValues[item.ItemIndex]["xcDynamicQuestionId"].ToString();
            q.xcGovernanceTypeID = "";
            q.xcQuestionID = lstQuestions.SelectedItem.Value;
            // Index 0 is the blank item, so leaving a list on it stores ""; any later item stores
            // its value.
            q.DataContractColumn = drpContractColumn.SelectedIndex > 0 ? drpContractColumn.SelectedItem.Value.ToString() : "";
            // The flags are written as lowercase "true" or "false", which Convert.ToBoolean in
            // GetDynamicQuestionsGrid reads back.
            q.IsRequired = chkIsRequired.Checked ? "true" : "false";
            q.IsTopic = chkIsTopic.Checked ? "true" : "false";
            q.JobSubCode = drpJobSubCode.SelectedIndex > 0 ? drpJobSubCode.SelectedItem.Value.ToString() : "";
            // The sort order is kept as typed. GetDynamicQuestionsGrid and GetDynamicQuestionsList
            // convert it with Convert.ToInt32, so text that is not an integer makes those binds
            // throw.
            q.SortOrder = ((Belvovan.Lib.xcTextBox)item.FindControl("txtSortOrder")).Text;
            q.TopicQuestionId = lstTopicQuestion.SelectedIndex > 0 ? lstTopicQuestion.SelectedItem.Value.ToString() : "";
            q.ParentQuestionId = lstParentQuestion.SelectedIndex > 0 ? lstParentQuestion.SelectedItem.Value.ToString() : "";

            try
            {
                DataAccessWizardXml.UpdatexcDynamicQuestion(XmlPathDynamicQuestions, q);

            }
            catch (Exception ex)
            {
                grdQuestions.Controls.Add(new LiteralControl("Unable to update Governance Type Question. Reason: " + ex.Message));
                e.Canceled = true;
            }

            GovMetaData = GetGovernanceMetaData();
        }

        /// <summary>
        /// Inserts a new dynamic question, with an empty id, under the type selected in the filter;
        /// the other values are taken the same way as in the update handler.
        /// </summary>
        protected void grdTypeQuestion_InsertCommand(object source, GridCommandEventArgs e)
        {
          
                GridEditFormInsertItem item = e.Item as GridEditFormInsertItem;

                xcCheckBox chkIsRequired = e.Item.FindControl("chkIsRequired") as xcCheckBox;
                xcCheckBox chkIsTopic = item.FindControl("chkIsTopic") as xcCheckBox;
                xcListBox lstTopicQuestion = item.FindControl("lstTopicQuestion") as xcListBox;
                xcListBox lstParentQuestion = item.FindControl("lstParentQuestion") as xcListBox;
                xcListBox lstQuestions = item.FindControl("lstQuestions") as xcListBox;
                xcDropDownList drpJobSubCode = item.FindControl("drpJobSubCode") as xcDropDownList;
                xcDropDownList drpContractColumn = item.FindControl("drpContractColumn") as xcDropDownList;

                xcDynamicQuestion q = new xcDynamicQuestion();
                q.xcDynamicQuestionID = "";
                q.xcGovernanceTypeID = drpGovTypeFiler.SelectedItem.Value.ToString();
                q.xcQuestionID = lstQuestions.SelectedItem.Value;
                q.DataContractColumn = drpContractColumn.SelectedIndex > 0 ? drpContractColumn.SelectedItem.Value.ToString() : "";
                q.IsRequired = chkIsRequired.Checked ? "true" : "false";
                q.IsTopic = chkIsTopic.Checked ? "true" : "false";
                q.JobSubCode = drpJobSubCode.SelectedIndex > 0 ? drpJobSubCode.SelectedItem.Value.ToString() : "";
                // XmlEncode leaves digits unchanged, so a sort order such as "10" is stored as
                // "10".
                q.SortOrder = Encoder.XmlEncode(((Belvovan.Lib.xcTextBox)item.FindControl("txtSortOrder")).Text);
                q.TopicQuestionId = lstTopicQuestion.SelectedIndex > 0 ? lstTopicQuestion.SelectedItem.Value.ToString() : "";
                q.ParentQuestionId = lstParentQuestion.SelectedIndex > 0 ? lstParentQuestion.SelectedItem.Value.ToString() : "";


                try
                {
                    DataAccessWizardXml.AddxcDynamicQuestion(XmlPathDynamicQuestions, q);

                }
                catch (Exception ex)
                {
                    grdQuestions.Controls.Add(new LiteralControl("Unable to insert  Governance Type Questions. Reason: " + ex.Message));
                    e.Canceled = true;
                }

                GovMetaData = GetGovernanceMetaData();

            
        }
        #endregion

        #region Data Contract Table
        /// <summary>
        /// Returns the contracts table and the parsed elements table together for the hierarchical
        /// data contract grid. The table names "xcDynamicDataContract" and "xcDataContractXML"
        /// match the view names tested in ItemDataBound and UpdateCommand.
        /// </summary>
        protected DataSet LoadDynamicDataContractGrid()
        {
            DataSet ds = new DataSet();
            DataTable contractsTable = LoadDynamicDataContracts();
            DataTable elementsTable = LoadDynamicDataContractElements();
            ds.Tables.Add(contractsTable);
            ds.Tables.Add(elementsTable);

            return ds;
        }



        // xc Dynamic Data Contracts
        protected DataTable LoadDynamicDataContracts()
        {
            // The inner join lists only contracts whose policy row exists.
            string sqlQuery = "select dc.xcDynamicDataContractId, dc.xcGovernancePolicyId, gp.Name, dc.DataContract " +
                                      "From xcGovernancePolicy gp Inner Join xcDynamicDataContract dc on dc.xcGovernancePolicyId = gp.xcGovernancePolicyId ";

            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            DataTable Tbl = o_Data.GetDataTable("xcDynamicDataContract", xcAdminConn, sqlQuery, new Dictionary<string, object>());
            o_Data.CloseAll();

            return Tbl;
        }

        // xc Dynamic Data Contract Elements
        protected DataTable LoadDynamicDataContractElements()
        {
            // Create the tables and the add the elements
            DataTable dataContractXmlTable = new DataTable("xcDataContractXML");

            // Both id columns are typed int, and the xc2Int conversions below fill them.
            dataContractXmlTable.Columns.Add(new DataColumn { ColumnName = "xcDynamicDataContractId", DataType = typeof(int) });
            dataContractXmlTable.Columns.Add(new DataColumn { ColumnName = "xcGovernancePolicyId", DataType = typeof(int) });
            dataContractXmlTable.Columns.Add(new DataColumn { ColumnName = "ElementName", DataType = typeof(string) });
            dataContractXmlTable.Columns.Add(new DataColumn { ColumnName = "ElementValue", DataType = typeof(string) });

            // Parse the XML of each dynamic data contract into the xcDataContractXML table
            string sqlQuery = "Select xcDynamicDataContractId, xcGovernancePolicyId, DataContractXML From xcDynamicDataContract";

            // Rows are streamed through a data reader, which is closed after the loop.
            CPSqlDataReader rdr = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn).GetDatareader(xcAdminConn, sqlQuery);
            while (rdr.Read())
            {
                int dyContrId = CoreCommon.xc2Int(rdr["xcDynamicDataContractId"]);
                int pId = CoreCommon.xc2Int(rdr["xcGovernancePolicyId"]);

                // Rows with empty XML add nothing. Non-empty XML is parsed, and malformed text
                // throws XmlException out of the method.
                if (rdr["DataContractXML"].ToString() != "")
                {
                    var contractRoot = XElement.Parse(rdr["DataContractXML"].ToString());

                    // Each direct child of the root becomes one row: "<Root><A>1</A><B/></Root>"
                    // gives (A, "1") and (B, ""). Deeper elements are not split out.
                    var contractElements = contractRoot.Elements();
                    foreach (XElement xe in contractElements)
                    {
                        DataRow drEle = dataContractXmlTable.NewRow();

                        drEle["xcDynamicDataContractId"] = dyContrId;
                        drEle["xcGovernancePolicyId"] = pId;
                        // XName.ToString includes a namespace in the form "{namespace}local",
                        // which is the form UpdateContractXML compares against.
                        drEle["ElementName"] = xe.Name.ToString();
                        // XElement.Value joins all descendant text, so a child with nested
                        // elements shows their text run together.
                        drEle["ElementValue"] = xe.Value != null ? xe.Value : "";

                        dataContractXmlTable.Rows.Add(drEle);
                    }
                }
            }

            rdr.Close();

            return dataContractXmlTable;
        }


        /// <summary>
        /// The grid data is rebuilt from the database on every bind, unlike the cached metadata
        /// used by the other tabs.
        /// </summary>
        protected void grdDataContract_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            ((RadGrid)source).DataSource = LoadDynamicDataContractGrid();
        }

        /// <summary>
        /// Only the outer contract view's edit form has the policy and contract dropdowns, so items
        /// of the nested element view are skipped by the name test.
        /// </summary>
        protected void grdDataContract_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Need to be careful with two tables
            if (e.Item.OwnerTableView.Name == "xcDynamicDataContract" && (e.Item is GridEditableItem) && (e.Item.IsInEditMode))
            {
                GridEditableItem gdEditItem = e.Item as GridEditableItem;
                xcDropDownList drpPolicies = e.Item.FindControl("drpPolicies") as xcDropDownList;
                xcDropDownList drpDataContract = e.Item.FindControl("drpCPDataContract") as xcDropDownList;
                drpPolicies.DataSource = dtGovPolicies;
                drpPolicies.DataTextField = "Name";
                drpPolicies.DataValueField = "xcGovernancePolicyId";
                drpPolicies.DataBind();

                drpDataContract.DataSource = DataContractList;
                drpDataContract.DataBind();

                if (!e.Item.OwnerTableView.IsItemInserted)
                {
                    // Preselects the row's policy and contract when they are in the lists;
                    // otherwise the dropdowns keep their default selection.
                    string pSelected = gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["xcGovernancePolicyId"].ToString();
                    string dcSelected = gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["DataContract"].ToString();

                    if (drpPolicies.FindItemByValue(pSelected) != null)
                    {
                        drpPolicies.FindItemByValue(pSelected).Selected = true;
                    }

                    if (dcSelected != "" && drpDataContract.FindItemByValue(dcSelected) != null)
                    {
                        drpDataContract.FindItemByValue(dcSelected).Selected = true;
                    }
                }
            }
           
        }

        /// <summary>
        /// "GenerateXML" refreshes the row's stored contract XML from the current contract class,
        /// keeping the values of matching elements, then rebinds so the new element rows show.
        /// </summary>
        protected void grdDataContract_ItemCommand(object source, GridCommandEventArgs e)
        {
            string cmdName = e.CommandName;
            switch (cmdName)
            {
                case "GenerateXML":
                    {
                        GridDataItem itm = (GridDataItem)e.Item;

                        // Both key values must be integer text for Convert.ToInt32.
                        int xcDynamicDataContractId = Convert.ToInt32(itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["xcDynamicDataContractId"].ToString());
                        int xcGovernancePolicyId = Convert.ToInt32(itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["xcGovernancePolicyId"].ToString());
                        string ContractName = itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["DataContract"].ToString();
                        GenerateContractXml(xcDynamicDataContractId, xcGovernancePolicyId, ContractName);
                        grdDataContract.Rebind();

                    }
                    break;

            }
        }
        /// <summary>
        /// Deletes the contract row by its id; the variable holds that contract id. On failure the
        /// message goes into grdDataContract and the delete is cancelled.
        /// </summary>
        protected void grdDataContract_DeleteCommand(object source, GridCommandEventArgs e)
        {
            GridDataItem itm = (GridDataItem)e.Item;
            int itemGPolicyId = Convert.ToInt32(itm.OwnerTableView.DataKeyValues[itm.ItemIndex]["xcDynamicDataContractId"].ToString());
            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                string sSql = "DELETE from xcDynamicDataContract Where xcDynamicDataContractId = @xcDynamicDataContractId ";

                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add("@xcDynamicDataContractId", itemGPolicyId);
                o_Data.ExecuteSQLWParams(xcAdminConn, sSql, parms);
			}
			catch (Exception ex)
			{
				grdDataContract.Controls.Add(new LiteralControl("Unable to delete Contract. Reason: " + ex.Message));
				e.Canceled = true;

			}

		}

        /// <summary>
        /// Returns the stored DataContractXML for the id, or "" when no row matches; a DBNull value
        /// also reads as "" through ToString.
        /// </summary>
        protected string GetPolicyDataContractXML(int xcDynamicDataContractId)
        {
            string xml = "";
            Dictionary<string, object> parms = new Dictionary<string, object>();
            string sSql = "Select DataContractXML From xcDynamicDataContract Where xcDynamicDataContractId = @xcDynamicDataContractId";

            parms.Add("@xcDynamicDataContractId", xcDynamicDataContractId);

            CPSqlDataReader rdr = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn).GetDatareaderWParms(xcAdminConn, sSql, parms);
            while (rdr.Read())
            {
                xml = rdr["DataContractXML"].ToString();
            }

            rdr.Close();

            return xml;
        }

        /// <summary>
        /// Clears both text fields when another XML file is picked.
        /// </summary>
        protected void ddXmlFile_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            txtField.Text = "";
            txtFillField.Text = "";
        }
        /// <summary>
        /// Adds a child element named by txtField, with txtFillField as its text, to every
        /// xcDynamicQuestion element in the dynamic questions file, then saves the file; a blank
        /// name does nothing.
        /// </summary>
        protected void btnAddToList_Click(object sender, EventArgs e)
        {
            if (txtField.Text.Trim() == "")
            {
                return;
            }

            XElement xmlDoc = XElement.Load(XmlPathDynamicQuestions);

            var questions = xmlDoc.Descendants("xcDynamicQuestion").Select(q => q);

            foreach (XElement question in questions)
            {
                // The name must be a valid XML name: "Due Date" contains a space, and converting
                // it to an XName throws XmlException. Each question gets its own new element, and
                // any existing element of that name is kept alongside it.
                question.Add(new XElement(txtField.Text.Trim(), txtFillField.Text.Trim()));
            }

            xmlDoc.Save(XmlPathDynamicQuestions);

            txtField.Text = "";
            txtFillField.Text = "";

            lblStatus.Visible = true;
        }

        /// <summary>
        /// Sets the text of the first direct child named colName and returns the whole document
        /// re-serialized. When the stored XML is empty or no child has that name, the stored XML
        /// comes back unchanged. For "&lt;Root&gt;&lt;A&gt;1&lt;/A&gt;&lt;/Root&gt;" with colName
        /// "A" and value "2", the result holds "&lt;A&gt;2&lt;/A&gt;".
        /// </summary>
        protected string UpdateContractXML(int xcDynamicDataContractId, string colName, string colValue)
        {
            string xml = GetPolicyDataContractXML(xcDynamicDataContractId);
            if (xml != "")
            {
                XElement xmlDoc = XElement.Parse(xml);

                var elements = xmlDoc.Elements();

                foreach (XElement contractElement in elements)
                {
                    if (contractElement.Name == colName)
                    {
                        // Setting Value replaces all child nodes of that element with a single
                        // text node.
                        contractElement.Value = colValue;
                        xml = xmlDoc.ToString();
                        break;
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Serves both grid levels: the outer view updates a contract's policy and contract name,
        /// and the nested element view rewrites the contract's XML with one element's value
        /// changed. Every editable column becomes an "@"+UniqueName parameter, with its value taken
        /// from whichever supported editor it has, or null.
        /// </summary>
        protected void grdDataContract_UpdateCommand(object source, GridCommandEventArgs e)
        {
            int xcDynamicDataContractId = -1;

            string sSqlC = "Update xcDynamicDataContract set xcGovernancePolicyId = @xcGovernancePolicyId, DataContract = @DataContract " +
                          "Where xcDynamicDataContractId = @xcDynamicDataContractId ";

            string sSqlX = "Update xcDynamicDataContract set DataContractXml = @DataContractXml " +
                          "Where xcDynamicDataContractId = @xcDynamicDataContractId ";
          
            Dictionary<string, object> parms = new Dictionary<string, object>();

            GridEditableItem gdEditItem = e.Item as GridEditableItem;
            GridEditManager editMan = gdEditItem.EditManager;

            // Any view not named "xcDynamicDataContract" takes the XML statement.
            string strSql = gdEditItem.OwnerTableView.Name == "xcDynamicDataContract" ? sSqlC : sSqlX;

            foreach (GridColumn column in e.Item.OwnerTableView.RenderColumns)
            {
                IGridEditableColumn ed = column as IGridEditableColumn;
                if ((ed != null) && (ed.IsEditable == true))
                {
                    object columnEditor = editMan.GetColumnEditor(ed);
                    
                    string paramName = "@" + column.UniqueName;
                    string txt =  columnEditor.ToString();
                    object val = null;

                    var editor = columnEditor as GridTextColumnEditor;
                    var gbe = columnEditor as GridBoolColumnEditor;
                    var gde = columnEditor as GridDropDownColumnEditor;
                    var dateTimeEditor = columnEditor as GridDateTimeColumnEditor;

                    if (editor != null)
                    {
                        string text = editor.Text;
                       
                        val = editor.Text;
                    }
                    if (gbe != null)
                    {
                        gbe.Value.ToString();
                        val = gbe.Value;
                    }
                    if (gde != null)
                    {
                        string dropDownSelectedText = gde.SelectedText + "; " + gde.SelectedValue;
                        val = gde.SelectedValue;
                    }
                    if (dateTimeEditor != null)
                    {
                        string text = dateTimeEditor.Text;
                        val = dateTimeEditor.Text;
                    }

                    // The parameter is added even when no editor type matched, in which case its
                    // value is null.
                    parms.Add(paramName, val);
                    
                }
            }

            if (gdEditItem.OwnerTableView.Name == "xcDynamicDataContract")
            {
                xcDynamicDataContractId = Convert.ToInt32(gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["xcDynamicDataContractId"].ToString());
                parms.Add("@xcDynamicDataContractId", xcDynamicDataContractId);
            }

            // For an element row, the edited ElementName selects the element, ElementValue
            // supplies its new text, and the resulting XML is passed as @DataContractXml.
            if (gdEditItem.OwnerTableView.Name == "xcDataContractXML")
            {
                xcDynamicDataContractId = Convert.ToInt32(gdEditItem.OwnerTableView.DataKeyValues[gdEditItem.ItemIndex]["xcDynamicDataContractId"].ToString());

                parms.Add("@xcDynamicDataContractId", xcDynamicDataContractId);
                string elementName = "";
                string elementValue = "";
                if (parms.ContainsKey("@ElementName"))
                {
                    elementName = parms["@ElementName"].ToString();
                }
                if (parms.ContainsKey("@ElementValue"))
                {
                    elementValue = parms["@ElementValue"].ToString();
                }
                // If the element name was edited to one that is not present, UpdateContractXML
                // finds no match and the stored XML is written back unchanged.
                parms.Add("@DataContractXml", UpdateContractXML(xcDynamicDataContractId, elementName, elementValue));
                // now remove the old params we don't need these
                parms.Remove("@ElementName");
                parms.Remove("@ElementValue");


            }

            // The connection is closed in finally; failures are shown in grdDataContract and
            // cancel the edit.
            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                o_Data.ExecuteSQLWParams(xcAdminConn, strSql, parms);
            }
            catch (Exception ex)
            {
                grdDataContract.Controls.Add(new LiteralControl("Unable to update Governance Type Question. Reason: " + ex.Message));
                e.Canceled = true;

            }
            finally
            {
                o_Data.CloseAll();
            }
        }
        /// <summary>
        /// Inserts a contract row from the editable columns and creates its XML from an empty
        /// instance of the chosen contract.
        /// </summary>
        protected void grdDataContract_InsertCommand(object source, GridCommandEventArgs e)
        {
            string sSql = "INSERT INTO xcDynamicDataContract " +
                          "(xcGovernancePolicyId, DataContract, DataContractXml) " +
                          "SELECT @xcGovernancePolicyId, @DataContract, @DataContractXml "; 

            Dictionary<string, object> parms = new Dictionary<string, object>();

            GridEditableItem gdEditItem = e.Item as GridEditableItem;
            GridEditManager editMan = gdEditItem.EditManager;

            foreach (GridColumn column in e.Item.OwnerTableView.RenderColumns)
            {
                IGridEditableColumn ed = column as IGridEditableColumn;
                if ((ed != null) && (ed.IsEditable == true))
                {
                    object columnEditor = editMan.GetColumnEditor(ed);
                    string paramName = "@" + column.UniqueName;
                    object val = null;
                    var editor = columnEditor as GridTextColumnEditor;
                    var gbe = columnEditor as GridBoolColumnEditor;
                    var gde = columnEditor as GridDropDownColumnEditor;

                    if (editor != null)
                    {

                        string text = editor.Text;                       
                        val = editor.Text;
                    }
                    if (gbe != null)
                    {
                        gbe.Value.ToString();
                        val = gbe.Value;
                    }
                    if (gde != null)
                    {
                        string dropDownSelectedText = gde.SelectedText + "; " + gde.SelectedValue;
                        val = gde.SelectedValue;
                    }
                    parms.Add(paramName, val);
                }
            }

            // The form must supply editable columns with the unique names xcGovernancePolicyId and
            // DataContract. A missing one throws KeyNotFoundException, and a null value throws on
            // ToString.
            string tmpGovPolicyId = parms["@xcGovernancePolicyId"].ToString();
            string tmpDataContract = parms["@DataContract"].ToString();

            // An unknown contract name gives "", so the row is stored with empty XML and shows no
            // element rows.
            string contractXML = GetSerializedDataObject(tmpDataContract);

            parms.Add("@DataContractXml", contractXML);

            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                o_Data.ExecuteSQLWParams(xcAdminConn, sSql, parms);
            }
            catch (Exception ex)
            {
                grdDataContract.Controls.Add(new LiteralControl("Unable to insert Contract. Reason: " + ex.Message));
                e.Canceled = true;

            }
            finally
            {
                o_Data.CloseAll();
            }
        }

        /// <summary>
        /// Keeps the new template's structure and copies in values from the old XML for elements of
        /// the same name. Elements found only in the old XML are dropped, and new ones keep their
        /// template values. Old "&lt;R&gt;&lt;A&gt;1&lt;/A&gt;&lt;B&gt;2&lt;/B&gt;&lt;/R&gt;" with
        /// new "&lt;R&gt;&lt;A /&gt;&lt;C /&gt;&lt;/R&gt;" gives
        /// "&lt;R&gt;&lt;A&gt;1&lt;/A&gt;&lt;C /&gt;&lt;/R&gt;". If either side is empty, the other
        /// is returned as is.
        /// </summary>
        protected string MergeDataContract(string OldXml, string NewXml, string ContractName)
        {
            if (OldXml == "")
            {
                return NewXml;
            }
            if (NewXml == "")
            {
                return OldXml;
            }

            XElement newDataContractX = XElement.Parse(NewXml);
            XElement oldDataContractX = XElement.Parse(OldXml);
            Dictionary<string, string> colDictionary = new Dictionary<string, string>();

            var oldElements = oldDataContractX.Elements();
            foreach (XElement e in oldElements)
            {
                // Two old elements with the same name make Dictionary.Add throw ArgumentException.
                colDictionary.Add(e.Name.ToString(), e.Value != null ? e.Value : "");
            }

            var elements = newDataContractX.Elements();
            foreach (XElement e in elements)
            {
                string val;
                if (colDictionary.ContainsKey(e.Name.ToString()) && colDictionary.TryGetValue(e.Name.ToString(), out val))
                {
                    // Assigning Value turns the new element into plain text, replacing any child
                    // elements the template had there.
                    e.Value = val;
                }
            }

            return newDataContractX.ToString();
        }

        /// <summary>
        /// Regenerates and stores one contract's XML, then shows the outcome in the page header:
        /// the success text, or the exception message when the update fails.
        /// </summary>
        protected void GenerateContractXml(int xcDynamicDataContractId, int xcGovernancePolicyId, string ContractName)
        {
            string sAns = "";
            // Get New Contract XML
            string newXml=GetSerializedDataObject(ContractName);

            // Get the current XML Contract
            string oldXml=GetPolicyDataContractXML(xcDynamicDataContractId);

            // Merge
            string mergedXml=MergeDataContract(oldXml, newXml, ContractName);

            string sSql = "Update xcDynamicDataContract set DataContractXml = @DataContractXml " +
                          " where xcDynamicDataContractId = @xcDynamicDataContractId";

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@xcDynamicDataContractId", xcDynamicDataContractId);
            parms.Add("@DataContractXml", mergedXml);

            var o_Data = CommonProcessing.CommonC.OpenAdminConnection(xcAdminConn);
            try
            {
                o_Data.ExecuteSQLWParams(xcAdminConn, sSql, parms);
                sAns = "Data Contract has been generated";

            }
            catch (Exception ex)
            {
                sAns = ex.Message;
            }
            finally
            {
                o_Data.CloseAll();
            }

            // The OK image type is used for both success and failure.
            MenuCommon.ShowMessage(lblAdminTitle, "", sAns, updHeader, MsgImageType.OK);            

        }

        /// <summary>
        /// Lists the direct child element names of the serialized contract, or none for an unknown
        /// contract name.
        /// </summary>
        protected List<string> GetContractElements(string contract)
        {
            List<string> colList = new List<string>();
            var serializedData = GetSerializedDataObject(contract);
            if (serializedData != "")
            {
                var contractRoot = XElement.Parse(serializedData);
                var contractElements = contractRoot.Elements();
                foreach (XElement xe in contractElements)
                {
                    colList.Add(xe.Name.ToString());
                }
            }

            return colList;
        }



        /// <summary>
        /// Maps the three contract names to new, empty instances and serializes the chosen one
        /// without an XML declaration; any other name returns "".
        /// </summary>
        protected string GetSerializedDataObject(string contract)
        {
            object contractData = new object();

            string xmlVersion = "";
            switch (contract)
            {
                case "CollectionData":
                    contractData = new CollectionData();
                    break;
                case "ListPropertySettings":
                    contractData = new ListPropertySettings();
                    break;
                case "PermissionsAnalysisDataHolder":
                    contractData = new PermissionsAnalysisDataHolder();
                    break;
                default:
                    contractData = null;
                    break;
            }
            if (contractData != null)
            {
                // Encoding.Default is the system's default encoding, and Serialize uses that same
                // encoding both to write and to decode the bytes.
                xmlVersion = Serialize(contractData, contractData.GetType(), Encoding.Default, /*OmitDecl*/ true);
                if (xmlVersion != "")
                {
                    // If the text does not start with '<', exactly one leading character is
                    // removed; a byte-order mark written by the writer for the chosen encoding
                    // decodes to such a character.
                    if (xmlVersion[0] != '<')
                    {
                        xmlVersion = xmlVersion.Remove(0, 1);
                    }
                }
            }


            return xmlVersion;
        }

        /// <summary>
        /// Serializes the object with XmlSerializer into memory as indented XML in the given
        /// encoding, then decodes the bytes back to a string with that same encoding.
        /// </summary>
        protected string Serialize(object objectToSerialize, Type objectType, Encoding encoding, bool omitDeclaration)
        {
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();

            // XmlSerializer throws InvalidOperationException when objectType cannot be serialized,
            // for example when it lacks a parameterless constructor.
            XmlSerializer xs = new XmlSerializer(objectType);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = omitDeclaration;
            settings.Encoding = encoding;
            XmlWriter xmlWriter = XmlWriter.Create(memStream, settings);

            xs.Serialize(xmlWriter, objectToSerialize);

            return encoding.GetString(memStream.ToArray());
        }
        #endregion

    }
}
