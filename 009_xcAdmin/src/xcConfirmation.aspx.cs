/*
 * Confirmation dialog whose message, task and button labels come from the query string. A cached
 * message found through cacheid takes precedence over msg. For the two unlink tasks it shows
 * option checkboxes and posts back, so btnOk_Click can return the choices to the parent script.
 * Every other task makes both buttons call returnToParentYesOrNo client-side, and the trailing
 * "return false" cancels the postback.
 */
using System;
using Belvovan.Lib;
using Microsoft.Security.Application;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace xcAdmin
{
    public class xcConfirmation : xcPage
    {
        /// <summary>
        /// The placeholders are the task name and the answer string.
        /// </summary>
        private const string RETURNTOPARENTTASK = "returnToParentTask('{0}','{1}');return false;";
        private const string RETURNTOPARENTYESORNO = "returnToParentYesOrNo('{0}');return false;";

        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected xcLabel lblMsg;
        protected PlaceHolder Confirmationcbs;
        protected xcCheckBox chkUnLinkGroup;
        protected xcCheckBox chkAllMemberGroups;
        protected xcCheckBox chkMasterGroup;
        protected xcCheckBox chkMemberGroup;
        protected xcButton xcOK;
        protected xcButton xcCancel;

        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.PageLoad(this, false);
            Logic.MenuCommon.GetServerTimeOut(Page);
            // The cache key is the HTML-encoded cacheid value.
            if (Request.QueryString["cacheid"] != null)
            {
                // A missing or expired cache entry makes msgBuilder null, so no message is shown.
                var msgBuilder = (System.Text.StringBuilder)Cache[Encoder.HtmlEncode(Request.QueryString["cacheid"]).ToString()];
                lblMsg.Text = msgBuilder != null ? msgBuilder.ToString() : string.Empty;
            }
            else if (Request.QueryString["msg"] != null)
            {
                lblMsg.Text = Encoder.HtmlEncode(Request.QueryString["msg"]);
            }

            Confirmationcbs.Visible = false;

            var task = "";
            if (Request.QueryString["task"] != null)
            {
                task = Encoder.HtmlEncode(Request.QueryString["task"]);
            }

            if (task == "ConfirmUnlinkMembers" || task == "ConfirmUnlinkMasterGroup")
            {
                Confirmationcbs.Visible = true;
                // Returning false from onclick stops the user from toggling this box in the
                // browser.
                chkUnLinkGroup.Attributes.Add("onclick", "return false;");
                // ConfirmUnlinkMasterGroup shows the master group and all member groups boxes.
                // ConfirmUnlinkMembers shows only the member group box.
                chkAllMemberGroups.Visible = task == "ConfirmUnlinkMasterGroup";
                chkMasterGroup.Visible = task == "ConfirmUnlinkMasterGroup";
                chkMemberGroup.Visible = task == "ConfirmUnlinkMembers";
                xcCancel.Attributes.Add("onclick", string.Format(RETURNTOPARENTTASK, task, "Cancel"));
                // The handler is attached on each load because the task is re-read from the query
                // string every time. CommandName carries the task into btnOk_Click.
                xcOK.Click += new EventHandler(btnOk_Click);
                xcOK.CommandName = task;
            }
            else
            {
                xcCancel.Attributes.Add("onclick", string.Format(RETURNTOPARENTYESORNO, "No"));
                xcOK.Attributes.Add("onclick", string.Format(RETURNTOPARENTYESORNO, "Yes"));
            }


            if (Request.QueryString["confirm"] != null)
            {
                xcOK.Text = Encoder.HtmlEncode(Request.QueryString["confirm"]);
            }
            if (Request.QueryString["deny"] != null)
            {
                xcCancel.Text = Encoder.HtmlEncode(Request.QueryString["deny"]);
            }
        }

        protected void btnOk_Click(object sender, EventArgs e)
        {
            var button = (xcButton)sender;
            // For ConfirmUnlinkMasterGroup with the master box checked and all member groups
            // unchecked, this becomes
            // returnToParentTask('ConfirmUnlinkMasterGroup','Yes,True,False'). For
            // ConfirmUnlinkMembers it ends in 'Yes,True' or 'Yes,False'.
            var fireScript = "returnToParentTask('" + button.CommandName + "','Yes,{0}');";
            var args = button.CommandName == "ConfirmUnlinkMasterGroup" ? chkMasterGroup.Checked + "," + chkAllMemberGroups.Checked : chkMemberGroup.Checked.ToString();
            // Registering it as a startup script makes the call run in the browser when the
            // postback response loads.
            ScriptManager.RegisterStartupScript(xcOK, typeof(string), "ReturnToParentScript", string.Format(fireScript, args), true);
        }
    }
}
