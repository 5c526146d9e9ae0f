/*
 * Runs a pop-up where people are picked for one approval row and marked as serial approvers,
 * parallel approvers or carbon copy recipients. A task's rows live in a list held in xcCache,
 * keyed by the caller's ParentId followed by the TaskId. Page_PreRender reads that list once to
 * preload the row being edited. AddButton_Click goes through GetReturnResult and GetUsers to turn
 * the picker's entities into assignment XML, put the row back into the list and store the list
 * again. On success, a client script hands control back to the parent page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using System.Security.Principal;
using Belvovan.CommonCore;
using System.ServiceModel;
using galsaRio.Logic;


namespace xcAdmin
{
    public partial class ApprovalPeoplePickerPopUp : xcPage
    {
        public xcAdminNoAction Master { get { return (xcAdminNoAction)Page.Master; } }
        /// <summary>
        /// Template for one person; GetUsers fills its three @ placeholders once per selected user
        /// and concatenates the results into the Assignee or CC body.
        /// </summary>
        private string _personFormat = "<pc:Person><pc:DisplayName>@DisplayName</pc:DisplayName><pc:AccountId>@AccountId</pc:AccountId><pc:AccountType>@AccountType</pc:AccountType></pc:Person>";
        private string _assignment = "<d:Assignment><d:Assignee>@PeoplePickerSelection</d:Assignee><d:Stage xsi:nil=\"true\" @Occurance/><d:AssignmentType>@AssignmentType</d:AssignmentType></d:Assignment>";
        /// <summary>
        /// Used instead of the assignment template when the CC option is chosen.
        /// </summary>
        private string _ccText = "<d:CC>@PeoplePickerSelection</d:CC>";

        private List<PIIApprovalData> gridData = new List<PIIApprovalData>();
        private PIIApprovalData rowData = new PIIApprovalData();
        /// <summary>
        /// Position of the row being edited, taken from the Index query value; below zero means a
        /// new row is appended, and text that does not parse leaves it at 0.
        /// </summary>
        private int selectedIndex;
        private List<CPUserEntity> selectedUsers = new List<CPUserEntity>();


        protected void Page_Load(object sender, EventArgs e)
        {
            // ParentId is kept in the hidden field, which forms the first half of the cache key,
            // and in view state for the return script.
            CallerHiddenField.Value = Request.QueryString["ParentId"].ToString();
            this.ViewState["ParentId"] = Request.QueryString["ParentId"].ToString();
            this.ViewState["TaskId"] = Request.QueryString["TaskId"].ToString();
            int.TryParse(Request.QueryString["Index"].ToString(), out selectedIndex);
            Master.SetTitle("Select Users");
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // If there are no selected users
            selectedUsers = UsersGroupsPeoplePicker.pplEditor.GetCPEntities(false, false);
            string taskId = (string)this.ViewState["TaskId"];
            // Preloading runs only while the picker is empty and only once per page life, marked
            // by OnReturn in view state, so later postbacks do not overwrite the choices being
            // made.
            if ((selectedUsers != null && selectedUsers.Count == 0) && (this.ViewState["OnReturn"] == null))
            {
                // The cache key is ParentId followed by TaskId, so "grid" and "12" give "grid12";
                // GetReturnResult writes back under the same key.
                gridData = (List<PIIApprovalData>)Belvovan.CommonCore.xcCache.getStoredCacheObject(CallerHiddenField.Value + taskId, false);
                if (gridData != null)
                {
                    // Edit users
                    if (selectedIndex > -1)
                    {
                        rowData = gridData[selectedIndex];
                        UsersGroupsPeoplePicker.pplEditor.SetCommaSeparatedAccounts(rowData.DisplayLoginNames);
                        // Any DisplayFormat other than Serial or Parallel selects CC.
                        if (rowData.DisplayFormat == "Serial")
                        {
                            SerialButton.Checked = true;
                        }
                        else if (rowData.DisplayFormat == "Parallel")
                        {
                            ParallelButton.Checked = true;
                        }
                        else
                        {
                            CCButton.Checked = true;
                        }

                        AddButton.Text = "Edit Users";
                    }

                    // Display Carbon Copy only 1 time
                    if (!CCButton.Checked)
                    {
                        // Only one CC row is offered per list: if another row is already CC, the
                        // option is hidden unless the row being edited is itself that CC row.
                        if (gridData.Find(i => i.DisplayFormat == "CC") != null)
                        {
                            CCLabel.Visible = false;
                            CCButton.Visible = false;
                        }
                    }
                }
                this.ViewState["OnReturn"] = "Done Once";
            }
        }

        /// <summary>
        /// Add addigment record to grid
        /// </summary>
        protected void AddButton_Click(object sender, EventArgs e)
        {
            string error = string.Empty;
            // error stays empty on success; any non-empty text, including "true" for a missing
            // association, keeps the pop-up open with the message in ErrorLabel.
            GetReturnResult(out error);
            if (string.IsNullOrEmpty(error))
            {
                string elementId = (string)this.ViewState["ParentId"];
                // The parent id is JavaScript-encoded before it is placed inside the quoted script
                // argument to returnToParentTask.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "return", "returnToParentTask('" + HttpUtility.JavaScriptStringEncode(elementId) + "');", true);
            }
            // The buttons sit in an update panel, so it is refreshed explicitly to show either the
            // error label or the registered script.
            updbtns.Update();
        }

        private void GetReturnResult(out string error)
        {
            string assignment = string.Empty;
            error = string.Empty;
            string displayUserNames = string.Empty;
            string loginNames = string.Empty;
            string displayAssociationXml = string.Empty;
            string users = GetUsers(out error, out displayUserNames, out loginNames, out displayAssociationXml);
            string taskId = (string)this.ViewState["TaskId"];

            if (string.IsNullOrEmpty(error))
            {
                gridData = (List<PIIApprovalData>)Belvovan.CommonCore.xcCache.getStoredCacheObject(CallerHiddenField.Value + taskId, false);
                if (gridData != null && gridData.Count > 0 && selectedIndex > -1)
                {
                    // When editing, the old row is removed here and the new row is inserted at the
                    // same index below, so an edit replaces the row in place without reordering
                    // the others.
                    gridData.RemoveAt(selectedIndex);
                }
                else if (gridData == null)
                {
                    gridData = new List<PIIApprovalData>();
                }
                rowData = new PIIApprovalData();
                if (SerialButton.Checked || ParallelButton.Checked)
                {
                    assignment = _assignment.Replace("@PeoplePickerSelection", users);
                    if (SerialButton.Checked)
                    {
                        assignment = assignment.Replace("@AssignmentType", "Serial");
                        rowData.DisplayFormat = "Serial";
                    }
                    else if (ParallelButton.Checked)
                    {
                        assignment = assignment.Replace("@AssignmentType", "Parallel");
                        rowData.DisplayFormat = "Parallel";
                    }
                }
                else if (CCButton.Checked)
                {
                    assignment = _ccText.Replace("@PeoplePickerSelection", users);
                    rowData.DisplayFormat = "CC";
                }
                else
                {
                    // Any non-empty string marks failure for AddButton_Click; the label carries
                    // the readable message.
                    error = "true";
                    ErrorLabel.Text = "Please select user association";
                    return;
                }

                rowData.DisplayUserName = displayUserNames;
                rowData.AssociationXml = assignment;
                rowData.DisplayLoginNames = loginNames;
                // The fragment from GetUsers already has its own DisplayAssociation wrapper, so
                // this nests it one level deeper.
                rowData.DisplayAssociationXml = "<DisplayAssociationXml>" + displayAssociationXml + "</DisplayAssociationXml>";

                if (selectedIndex > -1)
                {
                    gridData.Insert(selectedIndex, rowData);

                }
                else
                {
                    gridData.Add(rowData);
                }
                // Storing the whole list back under the same key lets a later PreRender on this
                // page read the updated rows.
                Belvovan.CommonCore.xcCache.StoreCacheObject(gridData, CallerHiddenField.Value + taskId, galsaRio.Logic.CoreCommon.GetUIChacheExpiration());
            }
            else
            {
                ErrorLabel.Text = error;
            }
        }

        private string GetUsers(out string error, out string displayUserNames, out string loginNames, out string displayAssociationXml)
        {
            StringBuilder associationXml = new StringBuilder();
            error = string.Empty;
            displayUserNames = string.Empty;
            loginNames = string.Empty;
            displayAssociationXml = string.Empty;
            string developPerson = string.Empty;
            try
            {
                displayAssociationXml = "<DisplayAssociation>";
                // Read again from the picker at click time, so the entities in use are those
                // present when the button is pressed.
                selectedUsers = UsersGroupsPeoplePicker.pplEditor.GetCPEntities(false, false);
                if (selectedUsers.Count == 0)
                {
                    error = "Please enter a valid user";
                    return null;
                }
                foreach (CPUserEntity entityUser in selectedUsers)
                {
                    // A user without an email stops the whole selection with an error; no partial
                    // XML or name list is returned.
                    if (!string.IsNullOrEmpty(entityUser.Email))
                    {
                        // The values are XML-escaped before they are put into the template, and "@"
                        // is written as a character reference so no value can match a placeholder.
                        developPerson = _personFormat.Replace("@DisplayName", EscapePersonValue(entityUser.DisplayName)).Replace("@AccountId", EscapePersonValue(entityUser.Login)).Replace("@AccountType", EscapePersonValue(entityUser.PrincipalType));
                        associationXml.Append(developPerson);
                        // Display names are joined with ", " and logins with "; ", each leaving a
                        // trailing separator that is trimmed after the loop.
                        displayUserNames = displayUserNames + entityUser.DisplayName + ", ";
                        loginNames = loginNames + entityUser.Login + "; ";
                        displayAssociationXml = displayAssociationXml + "<User><DisplayName>" + System.Security.SecurityElement.Escape(entityUser.DisplayName) + "</DisplayName><Login>" + System.Security.SecurityElement.Escape(entityUser.Login) + "</Login><Type>" + System.Security.SecurityElement.Escape(entityUser.PrincipalType) + "</Type><Email>" + System.Security.SecurityElement.Escape(entityUser.Email) + "</Email></User>";
                    }
                    else
                    {
                        error = "User " + entityUser.Login + " does not have an associated email address. Please contact your administrator.";
                        return null;
                    }
                }
                // Drops the last two characters, the trailing separator, so "Ann, Bob, " becomes
                // "Ann, Bob".
                displayUserNames = !string.IsNullOrEmpty(displayUserNames) ? displayUserNames.Substring(0, displayUserNames.Length - 2) : displayUserNames;
                loginNames = !string.IsNullOrEmpty(loginNames) ? loginNames.Substring(0, loginNames.Length - 2) : loginNames;
                displayAssociationXml = displayAssociationXml + "</DisplayAssociation>";
                return associationXml.ToString();
            }
            catch (Exception ex)
            {
                // Any exception from the picker or the escaping is turned into an error message
                // instead of propagating to the click handler.
                error = "Error : " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Escapes XML special characters with SecurityElement.Escape and then turns each "@" into
        /// its character reference, so "a&lt;b@c" becomes "a&amp;lt;b&amp;#64;c". Null stays null,
        /// and String.Replace treats a null replacement as removing the placeholder.
        /// </summary>
        internal static string EscapePersonValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return System.Security.SecurityElement.Escape(value).Replace("@", "&#64;");
        }
    }
}
