/*
 * Keeps a selected rule, a scan id and two navigation URLs in view state so they survive
 * postbacks, and wires three buttons on every load. Picking an entry in the rules dropdown loads
 * the matching rule object. The compliance button checks that a rule is set, then passes the scan
 * id, rule name and rule id to the compliance action process; otherwise it shows the collected
 * messages in the update panel. The other two buttons emit a startup script that opens their
 * stored URL in the current window, and do nothing when that URL is empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using galsaRio;
using galsaRio.Logic;
using xcAdmin.Logic;
using Telerik.Web.UI;
using Belvovan.Lib;

namespace xcAdmin.UserControls
{
    public partial class ScanDetails : System.Web.UI.UserControl 
    {
        /// <summary>
        /// Holds the rule picked in the dropdown and is null until a selection is made. It is saved
        /// in the page's view state, so its type must be one ASP.NET can serialize there.
        /// </summary>
        public galsaRio.Logic.PIIProfileRules currentRule
        {
            get
            {
                if (ViewState["currentRule"] == null)
                {
                    return null;
                }
                else
                {
                    return (galsaRio.Logic.PIIProfileRules)ViewState["currentRule"];
                }
            }
            set
            {
                ViewState["currentRule"] = value;
            }
        }
        /// <summary>
        /// Returns an empty string rather than null when no scan id has been assigned.
        /// </summary>
        public string scanId
        {
            get
            {
                if (ViewState["scanId"] == null)
                {
                    return string.Empty;
                }
                else
                {
                    return ViewState["scanId"].ToString();
                }
            }
            set
            {
                ViewState["scanId"] = value;
            }
        }
        /// <summary>
        /// An empty value makes detail_Click do nothing.
        /// </summary>
        public string DetailAnalysisURL
        {
            get
            {
                if (ViewState["DetailAnalysisURL"] == null)
                {
                    return string.Empty;
                }
                else
                {
                    return ViewState["DetailAnalysisURL"].ToString();
                }
            }
            set
            {
                ViewState["DetailAnalysisURL"] = value;
            }
        }
        /// <summary>
        /// An empty value makes quarantine_Click do nothing.
        /// </summary>
        public string ManageQuarantineURL
        {
            get
            {
                if (ViewState["ManageQuarantineURL"] == null)
                {
                    return string.Empty;
                }
                else
                {
                    return ViewState["ManageQuarantineURL"].ToString();
                }
            }
            set
            {
                ViewState["ManageQuarantineURL"] = value;
            }
        }
        public Dictionary<string, string> profiles = new Dictionary<string, string>();
        /// <summary>
        /// Message slots filled from index 0 by ValidateForm; the whole array goes to
        /// DisplayMessages.
        /// </summary>
        public string[] sMessage = new string[20];

        protected void Page_Load(object sender, EventArgs e)
        {
            // Handler subscriptions do not carry over between requests, so they are attached on
            // every load, postbacks included; without this the button clicks would raise no server
            // event.
            btnComplianceActions.Click += compliance_Click;
            btnManageQuarantine.Click += quarantine_Click;
            btnDetailReport.Click += detail_Click;
        }
        protected void compliance_Click(object sender, EventArgs e)
        {
            if (ValidateForm() == true)
            {
                // Only reached when ValidateForm found currentRule non-null, so these dereferences
                // have a rule to read.
                string RuleGuid = currentRule.cpPiiRuleId.ToString();
                string PiiRuleName = currentRule.RuleName;
                Belvovan.Core.Logic.CommonProcessing.PIICommon.TakeActionsProcess(scanId, PiiRuleName, RuleGuid);
            }
            else
            {
                // If validation failed without writing a message, the first slot gets the generic
                // catch-all text so the user always sees something.
                if (string.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = Belvovan.CommonCore.xcAdminResources.ParmCatchAllError;
                }
                MenuCommon.DisplayMessages(sMessage, btnComplianceActions, this.upd1, btnComplianceActions);
            }
        }
        protected void RulesNameDropDown_SelectionChanged(object sender, EventArgs e)
        {
            // The rule is looked up by the selected item's display text, not its value.
            currentRule = Belvovan.Core.Logic.CommonProcessing.PIICommon.GetSelectedProfileRules(this.RulesNamesDropDown.SelectedItem.Text);
        }
        protected void quarantine_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(ManageQuarantineURL))
            {
                // The '_self' target replaces the current page instead of opening a new window.
                string script = "window.open('" + ManageQuarantineURL + "', '_self');";
                ScriptManager.RegisterStartupScript(btnManageQuarantine, btnManageQuarantine.GetType(), "Details", script, true);
            }
        }
        protected void detail_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(DetailAnalysisURL))
            {
                string script = "window.open('" + DetailAnalysisURL + "', '_self');";
                // Uses the same script key, "Details", as quarantine_Click, registered against the
                // clicked button so it also runs after a partial postback.
                ScriptManager.RegisterStartupScript(btnDetailReport, btnDetailReport.GetType(), "Details", script, true);
            }
        }
        /// <summary>
        /// The only check is that a rule has been selected; a failure writes its message at slot 0
        /// and returns false.
        /// </summary>
        public bool ValidateForm()
        {
            int msgPos = 0;
            bool bValid = true;

            if (currentRule == null)
            {
                sMessage[msgPos] = "You must select a rule to run this operation";
                msgPos++;
                bValid = false;
            }
            return bValid;
        }
    }
}
