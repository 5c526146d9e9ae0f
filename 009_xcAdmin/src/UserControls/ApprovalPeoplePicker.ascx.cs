/*
 * Keeps a grid of approval assignments and CC recipients for one task. The list of PIIApprovalData
 * rows is held in xcCache under the control ID followed by the task guid, and ApprovalPickerUsers
 * converts that list to and from one XML string. Setting the property parses saved XML, rebuilds
 * each row's association fragment, binds the grid and stores the list. Reading it joins the
 * display data, the workflow starter and a filled copy of the associationXml template. Registered
 * scripts open a popup; an AJAX request or a ChromeReload postback carrying this control's ID then
 * rebinds the grid from the cache, refreshes the notifier and raises ApprovalPeoplePickerOnChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Belvovan.CommonCore;
using Belvovan.Lib;
using System.Web.UI.WebControls.WebParts;
using galsaRio.Logic;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using Telerik.Web.UI;

namespace xcAdmin.UserControls
{
    /// <summary>
    /// Carries the raising control's ID and a payload for ApprovalPeoplePickerOnChange. Every raise
    /// in this file passes true as the payload, so handlers learn which picker changed but not what
    /// changed.
    /// </summary>
    public class ApprovalPeoplePickerDataChangedEventArgs : EventArgs
    {
        public string ControlId;
        public object value;

        public ApprovalPeoplePickerDataChangedEventArgs(string id, object val)
        {
            ControlId = id;
            value = val;
        }
    }

    public partial class ApprovalPeoplePicker : System.Web.UI.UserControl
    {
        public event ApprovalPeoplePickerDataChangedEventHandler ApprovalPeoplePickerOnChange;
        
        /// <summary>
        /// Part of the cache key and of the popup URLs. When ViewState holds nothing, the getter
        /// returns a default Guid instead of null, so the key and the TaskId query value can still
        /// be built before a task is assigned.
        /// </summary>
        public Guid ApprovalPeoplePickerTaskId
        {
            get
            {
                if (ViewState["ApprovalPeoplePickerTaskId"] == null)
                    return new Guid();

                return (Guid)ViewState["ApprovalPeoplePickerTaskId"];
            }

            set
            {
                ViewState["ApprovalPeoplePickerTaskId"] = value;
            }
        }        
        
        /// <summary>
        /// The getter serializes the cached list and returns null when the grid has no items or
        /// nothing is cached. The setter parses the given XML, or clears the control for
        /// 'CleanForApplyMode', and replaces the cache entry. Both directions therefore go through
        /// the cache, not ViewState.
        /// </summary>
        public string ApprovalPickerUsers
        {
            get
            {
                return GetApprovalUsersXml();
            }

            set
            {
                LoadApprovalGrid(value);
            }
        }

        private string associationXml = "<dfs:myFields xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:dms=\"http://schemas.microsoft.com/office/2009/documentManagement/types\" xmlns:dfs=\"http://schemas.microsoft.com/office/infopath/2003/dataFormSolution\" xmlns:q=\"http://schemas.microsoft.com/office/infopath/2009/WSSList/queryFields\" xmlns:d=\"http://schemas.microsoft.com/office/infopath/2009/WSSList/dataFields\" xmlns:ma=\"http://schemas.microsoft.com/office/2009/metadata/properties/metaAttributes\" xmlns:pc=\"http://schemas.microsoft.com/office/infopath/2007/PartnerControls\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                                                   "<dfs:queryFields></dfs:queryFields>" +
                                                   "<dfs:dataFields>" +
                                                       "<d:SharePointListItem_RW>" +
                                                           "<d:Approvers>@Assignments</d:Approvers>" +
                                                           "<d:ExpandGroups>true</d:ExpandGroups>" +
                                                           "<d:NotificationMessage>@NotificationMessage</d:NotificationMessage>" +
                                                           "<d:DueDateforAllTasks xsi:nil=\"true\" />" +
                                                           "<d:DurationforSerialTasks xsi:nil=\"true\" />" +
                                                           "<d:DurationUnits>Day</d:DurationUnits>" +
                                                           "@CCMessage" +
                                                           "<d:CancelonRejection>false</d:CancelonRejection>" +
                                                           "<d:CancelonChange>false</d:CancelonChange>" +
                                                           "<d:EnableContentApproval>false</d:EnableContentApproval>" +
                                                       "</d:SharePointListItem_RW>" +
                                                    "</dfs:dataFields>" +
                                               "</dfs:myFields>";

        /// <summary>
        /// CreateItemAssociationXml fills one copy of this fragment per User node. The display
        /// name, login and type are each passed through ApprovalPeoplePickerPopUp.EscapePersonValue
        /// before they are inserted.
        /// </summary>
        private string _personFormat = "<pc:Person><pc:DisplayName>@DisplayName</pc:DisplayName><pc:AccountId>@AccountId</pc:AccountId><pc:AccountType>@AccountType</pc:AccountType></pc:Person>";
        private string _assignment = "<d:Assignment><d:Assignee>@PeoplePickerSelection</d:Assignee><d:Stage xsi:nil=\"true\" @Occurance/><d:AssignmentType>@AssignmentType</d:AssignmentType></d:Assignment>";
        /// <summary>
        /// This fragment is used only for rows whose DisplayFormat is 'CC'. All of the row's people
        /// go into one d:CC element, and it has no stage or type.
        /// </summary>
        private string _ccText = "<d:CC>@PeoplePickerSelection</d:CC>";
        

        /// <summary>
        /// Write-only. It enables or disables the three buttons and the grid together; their
        /// Visible state is left as it is.
        /// </summary>
        public bool EnableControl
        {
            set
            {
                AddButton.Enabled = value;
                EditButton.Enabled = value;
                DeleteButton.Enabled = value;                
                ApprovalGrid.Enabled = value;
            }
        }
         
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every load, postbacks included, because event wiring does
            // not carry over between requests. The handler filters on the request argument, so
            // several pickers can share one manager.
            RadAjaxManager.GetCurrent(Page).AjaxRequest += new RadAjaxControl.AjaxRequestDelegate(RadAjaxManager_AjaxRequest);

            // AddApprovalUsers cuts the short control ID out of a unique ID. For example,
            // 'ctl00$Main$Picker1$AddButton' becomes 'ctl00$Main$Picker1' and then 'Picker1'. It
            // opens the popup with Index=-1 and, unlike the two functions below, sends no TaskId.
            string Scrip = " function AddApprovalUsers(id) {" +
                                    "var currentId = id;" +
                                    "if (id.indexOf('$') > 0)" +
                                    "{" +
                                        "currentId = id.substring(0, id.indexOf('$AddButton'));" +
                                        "currentId = currentId.substring(currentId.lastIndexOf('$') + 1, currentId.length);" +
                                    "}" +
                                    "var url = 'ApprovalPeoplePickerPopUp.aspx?Index=-1&ParentId=' + currentId;" +
                                    "var oWnd = radOpenCP(url, 'MyWindow');" +
                                    "oWnd.setSize(650, 400);" +
                                    "oWnd.set_title('Select Users');" +
                                    "oWnd.add_close(OnApprovalClientClose);" +
                                    "oWnd.set_behaviors(Telerik.Web.UI.WindowBehaviors.Move);" +
                                    "oWnd.set_modal(true);" +
                                    "oWnd.center(true);" +
                                    "return false;" +
                               "}";

            // This is the same routine as AddApprovalUsers, but it reads the ID from the clicked
            // button's uniqueID and appends the task guid placeholder to the popup URL.
            Scrip += "\r\n\r\n" +

                               " function OnClientClicked(button, args)" +
                               "{" +
                                    "var id = button.get_uniqueID();" +
                                    "var currentId = id;" +
                                    "if (id.indexOf('$') > 0)" +
                                    "{" +
                                        "currentId = id.substring(0, id.indexOf('$AddButton'));" +
                                        "currentId = currentId.substring(currentId.lastIndexOf('$') + 1, currentId.length);" +
                                    "}" +
                                    "var url = 'ApprovalPeoplePickerPopUp.aspx?Index=-1&ParentId=' + currentId + '&TaskId=@@TaskId@@';" +
                                    "var oWnd = radOpenCP(url, 'MyWindow');" +
                                    "oWnd.setSize(650, 400);" +
                                    "oWnd.set_title('Select Users');" +
                                    "oWnd.add_close(OnApprovalClientClose);" +
                                    "oWnd.set_behaviors(Telerik.Web.UI.WindowBehaviors.Move);" +
                                    "oWnd.set_modal(true);" +
                                    "oWnd.center(true);" +
                                    "return false;" +
                               "}";

            // The ID is cut at '$EditButton'. EditButtonClick passes the plain this.ID, which
            // contains no '$', so the ID is used unchanged. Index carries the selected row so the
            // popup can open that row.
            Scrip += "\r\n\r\n" +

                                " function EditApprovalUsers(id, index) {" +
                                    "var currentId = id;" +
                                    "if (id.indexOf('$') > 0)" +
                                    "{" +
                                        "currentId = id.substring(0, id.indexOf('$EditButton'));" +
                                        "currentId = currentId.substring(currentId.lastIndexOf('$') + 1, currentId.length);" +
                                    "}" +
                                    "var url = 'ApprovalPeoplePickerPopUp.aspx?Index=' + index + '&ParentId=' + currentId + '&TaskId=@@TaskId@@';" +
                                    "var oWnd = radOpenCP(url, 'MyWindow');" +
                                    "oWnd.setSize(650, 400);" +
                                    "oWnd.set_title('Select Users');" +
                                    "oWnd.add_close(OnApprovalClientClose);" +
                                    "oWnd.set_behaviors(Telerik.Web.UI.WindowBehaviors.Move);" +
                                    "oWnd.set_modal(true);" +
                                    "oWnd.center(true);" +
                                    "return false;" +
                               "}";

            // Every @@TaskId@@ placeholder is replaced with the current task guid. The popup then
            // receives the same guid that forms part of this control's cache key.
            Scrip = Scrip.Replace("@@TaskId@@", ApprovalPeoplePickerTaskId.ToString());

            ScriptManager.RegisterStartupScript(this, this.GetType(), "PoPup", Scrip, true);

            // This postback branch repeats the work of RadAjaxManager_AjaxRequest for a normal
            // postback whose target is 'ChromeReload' and whose argument is this control's ID. An
            // empty or missing cached list leaves the grid untouched.
            if (IsPostBack)
            {
                string eventArgument = Request.Params.Get("__EVENTARGUMENT");
                string eventTarget = Request.Params.Get("__EVENTTARGET");

                if (eventArgument == this.ID && eventTarget == "ChromeReload")
                {
                    List<PIIApprovalData> ApprovalUsers = (List<PIIApprovalData>)xcCache.getStoredCacheObject(this.ID + ApprovalPeoplePickerTaskId.ToString(), false);
                    if (ApprovalUsers != null && ApprovalUsers.Count > 0)
                    {
                        ApprovalGrid.DataSource = ApprovalUsers;
                        ApprovalGrid.DataBind();

                        OnApprovalPeoplePickerOnChange(this.ID, true);

                        UpdateApprovalView1.Update();

                        EditButton.Visible = true;
                        DeleteButton.Visible = true;                        

                        // The workflow starter comes from the first row. Its DisplayAssociationXml
                        // must contain a DisplayAssociationXml/DisplayAssociation/User node with
                        // DisplayName and Email children. If no node is found, xnode is null and
                        // the next line throws. The label shows the display name, while ViewState
                        // keeps the email.
                        string xml = ApprovalUsers[0].DisplayAssociationXml;
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(xml);
                        XmlNode xnode = xmldoc.SelectNodes("DisplayAssociationXml/DisplayAssociation/User")[0];
                        NotifierLabel.Text = xnode.SelectSingleNode("DisplayName").InnerText + " will be notified to start the workflow.";
                        ViewState[this.ID + "WorkflowStarter"] = xnode.SelectSingleNode("Email").InnerText;
                    }
                }
   
            }
        }


        /// <summary>
        /// Handles only AJAX requests whose argument equals this control's ID. It rebinds from the
        /// cached list, shows Edit and Delete, raises the change event and updates the panel. An
        /// empty or missing list causes no change at all.
        /// </summary>
        protected void RadAjaxManager_AjaxRequest(object sender, Telerik.Web.UI.AjaxRequestEventArgs e)
        {
            if (e.Argument == this.ID)
            {
                List<PIIApprovalData> ApprovalUsers = (List<PIIApprovalData>)xcCache.getStoredCacheObject(this.ID + ApprovalPeoplePickerTaskId.ToString(), false);
                if (ApprovalUsers != null && ApprovalUsers.Count > 0)
                {
                    ApprovalGrid.DataSource = ApprovalUsers;
                    ApprovalGrid.DataBind();

                    OnApprovalPeoplePickerOnChange(this.ID, true);

                    UpdateApprovalView1.Update();

                    EditButton.Visible = true;
                    DeleteButton.Visible = true;

                    string xml = ApprovalUsers[0].DisplayAssociationXml;
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(xml);
                    XmlNode xnode = xmldoc.SelectNodes("DisplayAssociationXml/DisplayAssociation/User")[0];
                    NotifierLabel.Text = xnode.SelectSingleNode("DisplayName").InnerText + " will be notified to start the workflow.";
                    ViewState[this.ID + "WorkflowStarter"] = xnode.SelectSingleNode("Email").InnerText;

                }
            }
        }

        /// <summary>
        /// The event is raised with a null sender, so subscribers have to identify the picker
        /// through ControlId.
        /// </summary>
        protected void OnApprovalPeoplePickerOnChange(string ControlId, Object value)
        {
            if (ApprovalPeoplePickerOnChange != null)
            {
                ApprovalPeoplePickerOnChange(null, new ApprovalPeoplePickerDataChangedEventArgs(ControlId, value));
            }
        }

        /// <summary>
        /// Only the first selected row is edited. With nothing selected, no popup opens, but the
        /// panel is still refreshed.
        /// </summary>
        protected void EditButtonClick(object sender, EventArgs e)
        {
            if (ApprovalGrid.SelectedItems != null && ApprovalGrid.SelectedItems.Count > 0)
            {
                GridDataItem item = (GridDataItem)ApprovalGrid.SelectedItems[0];
                // This builds a call such as EditApprovalUsers('Picker1', '2'), using this.ID and
                // the first selected index. The index becomes the popup's Index parameter.
                string script = "EditApprovalUsers('" + this.ID + "', '" + ApprovalGrid.SelectedIndexes[0] + "');";

                // The script is registered against EditButton so that it runs in the partial
                // response returned for the button's asynchronous postback.
                ScriptManager.RegisterClientScriptBlock(EditButton, this.GetType(), "EditApprovalUsers", script, true);
            }

            UpdateApprovalView1.Update();
        }

        /// <summary>
        /// Deletes only the first selected row. The row is located in the cached list by its grid
        /// ItemIndex, which lines up with list positions because the grid is bound directly from
        /// that list in order.
        /// </summary>
        protected void DeleteUsers(object sender, EventArgs e)
        {
            if (ApprovalGrid.SelectedItems != null && ApprovalGrid.SelectedItems.Count > 0)
            {                
                List<PIIApprovalData> ApprovalUsers = (List<PIIApprovalData>)xcCache.getStoredCacheObject(this.ID + ApprovalPeoplePickerTaskId.ToString(), false);
                if (ApprovalUsers == null)
                    return;
                ApprovalUsers.RemoveAt(ApprovalGrid.SelectedItems[0].ItemIndex);

                ApprovalGrid.DataSource = ApprovalUsers;
                ApprovalGrid.DataBind();
                
                // When the last row is removed, the buttons are hidden and the starter and label
                // are cleared. Otherwise the starter is recomputed from the row that is now first;
                // for example, deleting A from [A, B] makes B the starter.
                if (ApprovalUsers.Count == 0)
                {
                    EditButton.Visible = false;
                    DeleteButton.Visible = false;
                    ViewState[this.ID + "WorkflowStarter"] = string.Empty;                    
                    NotifierLabel.Text = string.Empty;
                }
                else
                {
                    string xml = ApprovalUsers[0].DisplayAssociationXml;
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(xml);
                    XmlNode xnode = xmldoc.SelectNodes("DisplayAssociationXml/DisplayAssociation/User")[0];
                    NotifierLabel.Text = xnode.SelectSingleNode("DisplayName").InnerText + " will be notified to start the workflow.";
                    ViewState[this.ID + "WorkflowStarter"] = xnode.SelectSingleNode("Email").InnerText;                    
                }

                OnApprovalPeoplePickerOnChange(this.ID, true);
                
                UpdateApprovalView1.Update();

            }
        }

        /// <summary>
        /// Builds an ApprovalUsers element containing one AssignedUsers block per non-CC row, at
        /// most one CCUsers block, a WorkflowStarter element and the filled template. It returns
        /// null when the grid is empty or the cache has no list.
        /// </summary>
        private string GetApprovalUsersXml()
        {
            string returnXml = string.Empty;

            if (ApprovalGrid.Items.Count < 1)
            {
                return null;
            }
            else
            {
                PIIApprovalData ccUsers = null;
                returnXml += "<ApprovalUsers>";
                List<PIIApprovalData> ApprovalUsers = (List<PIIApprovalData>)xcCache.getStoredCacheObject(this.ID + ApprovalPeoplePickerTaskId.ToString(), false);
                if (ApprovalUsers == null)
                    return null;
                string assignemnXml = string.Empty;
                string ccXml = string.Empty;
                string Occurence = string.Empty;

                foreach (PIIApprovalData approval in ApprovalUsers)
                {
                    // A CC row overwrites any earlier one in ccUsers, so only the last CC row in
                    // the list is written out.
                    if (approval.DisplayFormat != "CC")
                    {
                        returnXml += "<AssignedUsers>";
                        returnXml += "<DisplayUserName>" + SecurityElement.Escape(approval.DisplayUserName) + "</DisplayUserName>";
                        returnXml += "<DisplayFormat>" + approval.DisplayFormat + "</DisplayFormat>";
                        // DisplayAssociationXml is appended as it stands, so it must already be a
                        // complete DisplayAssociationXml element. LoadApprovalGrid reads it back
                        // under that name.
                        returnXml += approval.DisplayAssociationXml;

                        // Each row's fragment is appended first, and then any @Occurance left in
                        // the accumulated text is replaced. The first pass removes it; each later
                        // pass inserts the xsi declaration. With rows A and B, A's Stage gets
                        // nothing and B's Stage gets the declaration.
                        assignemnXml += approval.AssociationXml;
                        assignemnXml = assignemnXml.Replace("@Occurance", Occurence);
                        Occurence = string.IsNullOrEmpty(Occurence) ? "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " : Occurence;

                        returnXml += "</AssignedUsers>";
                    }
                    else
                    {
                        ccUsers = approval;
                    }
                }

                if (ccUsers != null)
                {
                    returnXml += "<CCUsers>";
                    returnXml += "<DisplayUserName>" + SecurityElement.Escape(ccUsers.DisplayUserName) + "</DisplayUserName>";
                    returnXml += "<DisplayFormat>" + ccUsers.DisplayFormat + "</DisplayFormat>";
                    returnXml += ccUsers.DisplayAssociationXml;
                    ccXml = ccUsers.AssociationXml;
                    returnXml += "</CCUsers>";
                }
                else
                {
                    // When there is no CC row, an empty d:CC element is written so that the
                    // template still holds a CC element in its place.
                    ccXml = "<d:CC />";
                }
                // The starter is read from ViewState. If it was never set, SecurityElement.Escape
                // returns null and the element is left empty.
                returnXml += "<WorkflowStarter>" + SecurityElement.Escape((string)ViewState[this.ID + "WorkflowStarter"]) + "</WorkflowStarter>";

                // The filled template goes last, after WorkflowStarter. LoadApprovalGrid later
                // cuts the text off at '<dfs:myFields', so it never parses this part.
                string actionXml = associationXml.Replace("@Assignments", assignemnXml).Replace("@CCMessage", ccXml);
                returnXml += actionXml;

                returnXml += "</ApprovalUsers>";
            }

            return returnXml;
        }

        /// <summary>
        /// Expects XML that starts with Action and ApprovalUsers elements. Only the text before the
        /// first '&lt;dfs:myFields' is kept, and those two elements are closed by hand before
        /// parsing. Association fragments are then rebuilt from the display data instead of being
        /// read from the template.
        /// </summary>
        private void LoadApprovalGrid(string gridValuesXml)
        {
            List<PIIApprovalData> ApprovalUsers = new List<PIIApprovalData>();
            PIIApprovalData appData = new PIIApprovalData();
            string occurance = string.Empty;

            // The literal 'CleanForApplyMode' clears the control. An empty list is bound and
            // cached and the label is blanked.
            if (gridValuesXml != "CleanForApplyMode")
            {
                // Any other value must contain '<dfs:myFields'. Without it, IndexOf returns -1 and
                // Substring throws.
                gridValuesXml = gridValuesXml.Substring(0, gridValuesXml.IndexOf("<dfs:myFields"));
                gridValuesXml += "</ApprovalUsers>" + "</Action>";

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(gridValuesXml);

                XmlNodeList xApprovers = xmlDoc.SelectNodes("/Action/ApprovalUsers/AssignedUsers");

                foreach (XmlNode xnode in xApprovers)
                {
                    appData = new PIIApprovalData();
                    appData.DisplayUserName = xnode.SelectSingleNode("DisplayUserName").InnerText;
                    appData.DisplayFormat = xnode.SelectSingleNode("DisplayFormat").InnerText;
                    appData.AssociationXml = CreateItemAssociationXml(xnode.SelectSingleNode("DisplayAssociationXml").OuterXml, xnode.SelectSingleNode("DisplayFormat").InnerText);
                    // The @Occurance handling from GetApprovalUsersXml is repeated here for each
                    // row: the first assignment's Stage gets nothing, and every later assignment
                    // gets the xsi declaration.
                    appData.AssociationXml = appData.AssociationXml.Replace("@Occurance", occurance);
                    occurance = string.IsNullOrEmpty(occurance) ? "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " : occurance;
                    appData.DisplayAssociationXml = xnode.SelectSingleNode("DisplayAssociationXml").OuterXml;
                    ApprovalUsers.Add(appData);
                }

                // Edit and Delete are made visible only when assignments exist. CC-only data
                // leaves them as they were, because nothing here hides them.
                if (xApprovers.Count > 0)
                {
                    EditButton.Visible = true;
                    DeleteButton.Visible = true;
                }

                xApprovers = xmlDoc.SelectNodes("/Action/ApprovalUsers/CCUsers");

                // CC rows skip the @Occurance step, since _ccText has no such placeholder.
                foreach (XmlNode xnode in xApprovers)
                {
                    appData = new PIIApprovalData();
                    appData.DisplayUserName = xnode.SelectSingleNode("DisplayUserName").InnerText;
                    appData.DisplayFormat = xnode.SelectSingleNode("DisplayFormat").InnerText;
                    appData.AssociationXml = CreateItemAssociationXml(xnode.SelectSingleNode("DisplayAssociationXml").OuterXml, xnode.SelectSingleNode("DisplayFormat").InnerText);
                    appData.DisplayAssociationXml = xnode.SelectSingleNode("DisplayAssociationXml").OuterXml;
                    ApprovalUsers.Add(appData);
                }

                // A WorkflowStarter element is required. The label shows its stored text, which
                // GetApprovalUsersXml writes as the email rather than the display name shown after
                // a popup.
                string workflowStarter = xmlDoc.SelectSingleNode("/Action/ApprovalUsers/WorkflowStarter").InnerText;
                NotifierLabel.Text = workflowStarter + " will be notified to start the workflow.";
                ViewState[this.ID + "WorkflowStarter"] = workflowStarter;

            }
            else
            {
                NotifierLabel.Text = string.Empty;
            }

            ApprovalGrid.DataSource = ApprovalUsers;
            ApprovalGrid.DataBind();

            // The cache entry under the control ID plus the task guid is replaced with the new
            // list, using the expiry from CoreCommon.GetUIChacheExpiration. The handlers above and
            // DeleteUsers read this entry.
            xcCache.StoreCacheObject(ApprovalUsers, this.ID + ApprovalPeoplePickerTaskId.ToString(), CoreCommon.GetUIChacheExpiration());
        }
        
        private string CreateItemAssociationXml(string displayXml, string displayFormat)
        {
            string associationXml = string.Empty;
            string eachName = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(displayXml);

            foreach (XmlNode xnode in xmlDoc.SelectNodes("DisplayAssociationXml/DisplayAssociation/User"))
            {
                eachName = eachName + _personFormat.Replace("@DisplayName", ApprovalPeoplePickerPopUp.EscapePersonValue(xnode.SelectSingleNode("DisplayName").InnerText)).Replace("@AccountId", ApprovalPeoplePickerPopUp.EscapePersonValue(xnode.SelectSingleNode("Login").InnerText)).Replace("@AccountType", ApprovalPeoplePickerPopUp.EscapePersonValue(xnode.SelectSingleNode("Type").InnerText));
            }

            if (displayFormat != "CC")
            {
                associationXml = _assignment.Replace("@PeoplePickerSelection", eachName);
                associationXml = associationXml.Replace("@AssignmentType", displayFormat);
            }
            else
            {
                associationXml = _ccText.Replace("@PeoplePickerSelection", eachName);
            }

            return associationXml;
        }
    }
}
