/*
 * Shows a confirmation page for adding, updating, applying or deleting a compliance action rule,
 * and carries out that operation once the user confirms. GetData reads the mode and task ID from
 * the query string and pulls the rule name and three severity-level action XML strings from cached
 * lists keyed by the task ID. On the first request UpdateUI turns each XML string into a grid row
 * through ParseXml and ParseUserNode, or switches the page to its delete layout. On the confirming
 * postback ManageProfileButton_Click runs the matching PIICommon call and closes the window with a
 * message. In Apply mode GetData also writes the apply action to ViewState, where the click
 * handler reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using System.Xml;
using Microsoft.SharePoint.Taxonomy;
using System.Xml.XPath;
using Belvovan.Core;
using Belvovan.SPAccessAdmin;


namespace xcAdmin
{
public partial class PIIRulesConfirmation : xcPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The first request only renders the summary. Any postback hides the confirm button and
        // shows the loading image, and the button's click handler, which ASP.NET raises after
        // Load, hides the image again when it finishes.
        if (!IsPostBack)
        {
            UpdateUI();
            return;
        }

        ConfirmButton.Visible = false;
        LoadImage.Visible = true;
    }

    protected void ManageProfileButton_Click(object sender, EventArgs e)
    {
        string ruleName;
        string mildLevelXml;
        string moderateLevelXml;
        string severeLevelXml;
        string warningLabel;
        string taskId;
        string subId;
        string mode;

        // Passes true to every cache read GetData makes, whereas UpdateUI passes false, so the
        // render and the confirming postback read the same cached entries with different flags.
        GetData(true, out ruleName, out mildLevelXml, out moderateLevelXml, out severeLevelXml, out warningLabel, out taskId, out subId,out mode);

        string message;
        switch (mode)
        {
            case "Add":
                {
                    PIICommon.AddNewComplianceProfileRule(ruleName, mildLevelXml, moderateLevelXml, severeLevelXml, taskId, null);
                    message = ruleName + " was successfully added";
                    break;
                }
            case "Update":
                {
                    PIICommon.UpdateComplianceProfilRule(ruleName, mildLevelXml, moderateLevelXml, severeLevelXml, taskId);
                    message = ruleName + " was successfully updated";
                    break;
                }
            case "Apply":
                {
                    string newRuleName;
                    // GetData must run first, because in Apply mode it writes ApplyModeAction to
                    // ViewState during this same request.
                    if (ViewState["ApplyModeAction"].ToString() != "NoChange")
                    {
                        // Add and Update return the rule's resulting name, and that name is then
                        // passed to TakeActionsProcess as the new rule name.
                        if (ViewState["ApplyModeAction"].ToString() == "Add")
                            newRuleName = PIICommon.AddNewComplianceProfileRule(ruleName, mildLevelXml,
                                moderateLevelXml, severeLevelXml, taskId, null);
                        else
                            newRuleName = PIICommon.UpdateComplianceProfilRule(ruleName, mildLevelXml,
                                moderateLevelXml, severeLevelXml, taskId);
                    }
                    else
                    {
                        var delimeter = new[] { "$$$" };
                        // In the NoChange case the cached name must hold both names separated by
                        // "$$$". For example, "A$$$B" gives newRuleName "A" and ruleName "B".
                        // Without the delimiter, reading index 1 throws.
                        var tempNames = ruleName.Split(delimeter, StringSplitOptions.None);
                        newRuleName = tempNames[0];
                        ruleName = tempNames[1];
                    }
                        
                    PIICommon.TakeActionsProcess(subId, ruleName, newRuleName);
                    message = "The compliance actions have been successfully applied";
                    break;
                }
            case "Delete":
                {
                    PIICommon.DeletePiiRuleProfile(ruleName,taskId);
                    message = ruleName + " was successfully deleted";
                    break;
                }
            default:
                {
                    // An unrecognised mode returns here, so the loading image stays visible and no
                    // alert or close script is registered.
                    message = "Invalid State";
                    return;
                }
        }

        LoadImage.Visible = false;
        ConfirmButton.Enabled = true;
        // Each of these cache reads passes true and discards the result. They touch only the
        // people-editor and apply-count entries.
        xcCache.getStoredCacheObject("Mild_Approval_PeopleEditor", true);
        xcCache.getStoredCacheObject("Moderate_Approval_PeopleEditor", true);
        xcCache.getStoredCacheObject("Mild_Approval_PeopleEditor", true);
        xcCache.getStoredCacheObject("ApprovalModeCount", true);
        
        //Close and redirect to PII Rules Div
        ScriptManager.RegisterStartupScript(this,GetType(),"SCMScript", "alert('" + HttpUtility.JavaScriptStringEncode(String.Format("{0}", message)) + "');" + "CloseCurrentWindow();",true);
		  
    }

    private void UpdateUI()
    {
        string ruleName;
        string mildLevelXml;
        string moderateLevelXml;
        string severeLevelXml;

        string warningLabel;
        string taskId,subId;
        string mode;
        GetData(false, out ruleName, out mildLevelXml, out moderateLevelXml, out severeLevelXml, out warningLabel, out taskId, out subId, out mode);

        string userSelections;
        
        var delimeter = new[] { "$$$" };
        var ruleParts = ruleName.Split(delimeter, StringSplitOptions.None);
        // A GUID before "$$$" is hidden, so "guid$$$Rule X" is shown as "Rule X". A name with no
        // delimiter, or one whose first part is not a GUID, is shown unchanged. A GUID prefix must
        // be followed by "$$$" and a name, otherwise index 1 is out of range.
        ruleName=!galsaRio.Logic.Common.IsGuid(ruleParts[0]) ? ruleName : ruleParts[1];
        // Both the mode and the rule name are HTML-encoded before they go into the label.
        UserActionLabel.Text = "You are attempting to " + HttpUtility.HtmlEncode(mode.ToLower()) + " the compliance action '" + HttpUtility.HtmlEncode(ruleName) + "'";

        if (mode != "Delete")
        {
            // Three blank counts, one each for Mild, Moderate and Severe, keep the grid rows
            // uniform outside Apply mode.
            var applyModeCount = new List<string> { string.Empty, string.Empty, string.Empty };

            if (mode == "Apply")
            {
                // In Apply mode the cached list replaces the blanks and must hold at least three
                // entries, and the fourth grid column is shown to display them.
                applyModeCount = (List<string>) xcCache.getStoredCacheObject("ApprovalModeCount" + taskId, false);
                ApprovalGrid.Columns[3].Visible = true;
            }
            
            string requestedAction;
            var confirmationObjects = new List<RuleConfirmation>();
            RuleConfirmation labelRuleConfirmation = null;
            //parse Mild Level Xml
            ParseXml(mildLevelXml, out requestedAction, out userSelections);
            labelRuleConfirmation =
                new RuleConfirmation { SeverityLevel = "Mild", RequestedAction = requestedAction, ActionText = userSelections, ApplyModeCount = applyModeCount[0] };
            confirmationObjects.Add(labelRuleConfirmation);

            ParseXml(moderateLevelXml, out requestedAction, out userSelections);
            labelRuleConfirmation = new RuleConfirmation { SeverityLevel = "Moderate", RequestedAction = requestedAction, ActionText = userSelections, ApplyModeCount= applyModeCount[1] };         
            confirmationObjects.Add(labelRuleConfirmation);

            ParseXml(severeLevelXml, out requestedAction, out userSelections);
            labelRuleConfirmation = new RuleConfirmation { SeverityLevel = "Severe", RequestedAction = requestedAction, ActionText = userSelections , ApplyModeCount= applyModeCount[2]};
            confirmationObjects.Add(labelRuleConfirmation);

            ApprovalGrid.DataSource = confirmationObjects;
            ApprovalGrid.DataBind();

            return;
        }

        //Modify UI in case of Delete.
        if (mode == "Delete")
        {
            // The delete layout keeps the grid unbound and hides the table on the client through a
            // startup script.
            DeleteLabel.Visible = true;
            string script = "HideTableForDeleteMode();";
            Page.ClientScript.RegisterStartupScript(GetType(), "alert", script, true);
        }

    }

    private void GetData(bool deleteCache, out string ruleName, out string mildLevelXml, out string moderateLevelXml, out string severeLevelXml, out string warningLabel, out string taskId, out string subId,out string mode)
    {
        mode = Request.QueryString["Mode"];
        taskId = Request.QueryString["TaskId"];
        warningLabel = string.Empty;

        // The cached list's layout depends on the mode. Outside Apply it holds the name, the mild,
        // moderate and severe XML, and an optional warning. In Apply it holds a name, the key of a
        // second cached list, and the sub ID.
        List<string> ruleNames = (List<string>)xcCache.getStoredCacheObject("PIIRules" + taskId, deleteCache);
        
        //Get all details from cache
        if (mode != "Apply")
        {
            ruleName = ruleNames[0];
            mildLevelXml = ruleNames[1];
            moderateLevelXml = ruleNames[2];
            severeLevelXml = ruleNames[3];
            subId = string.Empty;
            //Get the warning Label
            if (!IsPostBack && ruleNames.Count > 4 && !string.IsNullOrEmpty(ruleNames[4]))
            {
                warningLabel = ruleNames[4];
            }
        }
        else
        {
            warningLabel = string.Empty;
            // This value is overwritten below by entry 5 of the second list, which is the name
            // that Apply actually uses.
            ruleName = ruleNames[0];

            // The second list must have at least six entries: indexes 1 to 3 hold the XML, 4 holds
            // the apply action (Add, Update or NoChange), and 5 holds the rule name.
            List<string> allApplyRuleDetails = (List<string>)xcCache.getStoredCacheObject(ruleNames[1], deleteCache);

            ruleName = allApplyRuleDetails[5];
            mildLevelXml = allApplyRuleDetails[1];
            moderateLevelXml = allApplyRuleDetails[2];
            severeLevelXml = allApplyRuleDetails[3];
            // Stored in ViewState so that the click handler can choose between add, update or no
            // change.
            ViewState["ApplyModeAction"] = allApplyRuleDetails[4];
            subId = ruleNames[2];
        }
    }

    private void ParseXml(string xml, out string action, out string userSelections )
    {
        action = string.Empty;
        userSelections = string.Empty;
        bool isAlertUsers = false;

        // Approval XML is cut at the embedded "<dfs:myFields" block, and the ApprovalUsers and
        // Action elements are closed by hand so that the fragment parses. Such XML must contain
        // that marker, because IndexOf returning -1 makes Substring throw.
        if (xml.Contains("<Action><Type>Approval</Type>"))
        {
            xml = xml.Substring(0, xml.IndexOf("<dfs:myFields"));
            xml += "</ApprovalUsers></Action>";
        }
        
        XmlDocument document = new XmlDocument();
        // A null resolver keeps the parser from fetching external DTDs or entities.
        document.XmlResolver = null;
        document.LoadXml(xml);
        XmlNode actionRoot = document.SelectSingleNode("/Action");

        string type = actionRoot.SelectSingleNode("Type").InnerText;
        
        // Types other than the four handled here leave both the action and the selections empty.
        switch (type)
        {
            case "NoAction":
                {
                    action = "No Action";
                    // AlertUser must parse as a boolean ("true" or "false", in any case),
                    // otherwise bool.Parse throws. For example, true with users A and B yields
                    // "Alert Users : True<br /> Users to be alerted : A, B".
                    isAlertUsers = bool.Parse(actionRoot.SelectSingleNode("AlertUser").InnerText);
                    userSelections+= "Alert Users : " + isAlertUsers.ToString();
                    if (isAlertUsers)
                        userSelections+= "<br /> Users to be alerted : " + ParseUserNode(actionRoot.SelectSingleNode("Users"));

                    break;
                }
            case "Quarantine":
                {
                    action = "Quarantine";
                    isAlertUsers = bool.Parse(actionRoot.SelectSingleNode("AlertGroup").InnerText);
                    userSelections = "Alert Group Members : " + isAlertUsers.ToString();
                    userSelections += "<br />";
                    isAlertUsers = bool.Parse(actionRoot.SelectSingleNode("AlertUser").InnerText);
                    userSelections += "Alert Users : " + isAlertUsers.ToString();
                    if (isAlertUsers)
                        userSelections+= "<br /> Users to be alerted : " + ParseUserNode(actionRoot.SelectSingleNode("Users"));
                    // Quarantine and Remove Content both reveal the page's warning label. Nothing
                    // in this class hides it again.
                    WarningLabel.Visible = true;
                    break;
                }
            case "Approval":
                {
                    action = "Approval";
                    // Each AssignedUsers element adds one line in the form "name - format". Every
                    // such element needs both DisplayUserName and DisplayFormat children.
                    XmlNodeList approvalNode = actionRoot.SelectNodes("ApprovalUsers/AssignedUsers");
                    userSelections += "<br />Approval Users: ";
                    foreach (XmlNode node in approvalNode)
                    {
                        userSelections += "<br />" + node.SelectSingleNode("DisplayUserName").InnerText + " - " +
                                          node.SelectSingleNode("DisplayFormat").InnerText;
                    }

                    // Only the first CC user's display name is shown.
                    if (actionRoot.SelectSingleNode("ApprovalUsers/CCUsers/DisplayUserName") != null)
                        userSelections += "<br />CC Users" + actionRoot.SelectSingleNode("ApprovalUsers/CCUsers/DisplayUserName").InnerText;

                    if (actionRoot.SelectSingleNode("NotificationMessage") != null)
                        userSelections += "<br />Notification Message : " +
                                          actionRoot.SelectSingleNode("NotificationMessage").InnerText;

                    break;
                }
            case "RemoveContent":
                {
                    action = "Remove Content";
                    isAlertUsers = bool.Parse(actionRoot.SelectSingleNode("AlertUser").InnerText);
                    userSelections += "Alert Users : " + isAlertUsers.ToString();
                    if (isAlertUsers)
                        userSelections += "<br /> Users to be alerted : " + ParseUserNode(actionRoot.SelectSingleNode("Users"));
                    WarningLabel.Visible = true;
                    break;
                }
        }
        
    }

    private string ParseUserNode(XmlNode userNode)
    {
        string user = string.Empty;
        XmlNodeList userNodes = userNode.SelectNodes("/Users/User");
        // Enumerates the child nodes of the passed Users node. Each child must contain a
        // DisplayName element.
        foreach (XmlNode node in userNode)
        {
            user += node.SelectSingleNode("DisplayName").InnerText+", ";
        }

        // Strips the trailing ", " separator. At least one child is required, because an empty
        // string makes the length argument -2 and Substring throws.
        return user.Substring(0, user.Length - 2);
    }
}

/// <summary>
/// One instance per severity level becomes one row in ApprovalGrid, and the grid binds to these
/// property names.
/// </summary>
public class RuleConfirmation
{
    public string SeverityLevel { get; set; }
    public string RequestedAction { get; set; }
    public string ActionText { get; set; }
    public string ApplyModeCount { get; set; }
}
}
