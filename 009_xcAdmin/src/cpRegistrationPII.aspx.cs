/*
 * Runs a modal page where a user, either the signed-in one or one named in the URL payload, enters
 * an email and password to register for SCM through PIICommon. On the first request, Page_Load
 * works out the target user and an optional redirect page and action, and keeps them in ViewState
 * so later postbacks can read them. btnSubmit_Click checks and registers the credentials through
 * SubmitRequest. It then either closes the window or redirects, depending on whether a redirect
 * page was passed. Every outcome reaches the browser as a startup script registered by
 * RegisterClientScript and delivered by refreshing the updStatus panel.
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
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Lib;
using cpPresenter.IView;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using xcAdmin.Logic;
using xcStandardLib;

namespace xcAdmin
{
    public partial class cpRegistrationPII : xcPage
    {
        #region Members

        private const string sometext = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum";

        #endregion
        #region Properties

        /// <summary>
        /// Casts the page's master to xcAdminAction, so this page must be hosted under that master
        /// type or the cast throws.
        /// </summary>
        public xcAdminAction Master
        {
            get
            {
                return (xcAdminAction)Page.Master;
            }
        }

        /// <summary>
        /// The user to register, kept in ViewState across postbacks; the getter turns a missing
        /// entry into an empty string, so callers never see null.
        /// </summary>
        private string CurrentUser
        {
            get
            {
                if (ViewState["CurrentUser"] == null)
                {
                    ViewState["CurrentUser"] = "";
                }
                return (string)ViewState["CurrentUser"];
            }
            set { ViewState["CurrentUser"] = value; }
        }
        /// <summary>
        /// The page to send the browser to after a successful submit; an empty value means the
        /// window closes instead.
        /// </summary>
        private string RedirectPage
        {
            get
            {
                if (ViewState["RedirectPage"] == null)
                {
                    ViewState["RedirectPage"] = "";
                }
                return (string)ViewState["RedirectPage"];
            }
            set { ViewState["RedirectPage"] = value; }
        }
        /// <summary>
        /// The action passed to the client redirect along with RedirectPage; it is empty when
        /// RedirectPage is empty.
        /// </summary>
        private string RedirectAction
        {
            get
            {
                if (ViewState["RedirectAction"] == null)
                {
                    ViewState["RedirectAction"] = "";
                }
                return (string)ViewState["RedirectAction"];
            }
            set { ViewState["RedirectAction"] = value; }
        }
        #endregion

        #region Events

        /// <summary>
        /// The page load event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void Page_Load(object sender, System.EventArgs e)
        {

            // Runs on every request, postbacks included, before the first-load setup below.
            MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                this.RedirectPage = "";
                this.RedirectAction = "";
                // By default the target is the current login name, passed through
                // CoreSPCompatible.DeClaimName and lower-cased; the URL payload may replace it.
                CurrentUser = CoreSPCompatible.DeClaimName(SPAccessA.GetUserName()).ToLower(); 
                string infoPaased = MenuCommon.GetObjectFromURL(this, true) as string;
                if (!string.IsNullOrEmpty(infoPaased))
                {
                    // The payload is split on '|' and only its first two parts are read: for
                    // example "RegisteredUser|someone" targets user someone, while "PageA|Edit"
                    // sets RedirectPage to PageA and RedirectAction to Edit.
                    List<string> infoPassedData = infoPaased.Split('|').ToList();
                    if (infoPassedData[0] == "RegisteredUser")
                    {
                        CurrentUser = infoPassedData[1];
                    }
                    else
                    {
                        this.RedirectPage = infoPassedData[0];
                        this.RedirectAction = infoPassedData[1];
                    }
                }


                // With no redirect, btnSubmit submits and btnSubmitOrCancel stays a non-submitting
                // button; with a redirect, btnSubmit is hidden and btnSubmitOrCancel takes over
                // its text, tooltip and submit behaviour.
                btnSubmit.Visible = true;
                btnSubmitOrCancel.UseSubmitBehavior = false;
                if (!string.IsNullOrEmpty(this.RedirectPage))
                {
                    btnSubmit.Visible = false;
                    btnSubmitOrCancel.Text = btnSubmit.Text;
                    btnSubmitOrCancel.ToolTip = btnSubmit.ToolTip;
                    btnSubmitOrCancel.UseSubmitBehavior = true;
                }
                // The label's markup text serves as a format string and the user name is
                // HTML-encoded before it goes in; this runs only on first load, so the placeholder
                // is filled once.
                this.lblCurrentUser.Text = string.Format(this.lblCurrentUser.Text, HttpUtility.HtmlEncode(this.CurrentUser));
                Title = xcAdminResources.cpRegistrationPII_TITLE;
                Master.SetTitle(Title);
                Master.SetHelpVisible(false);
                this.txtUsername.Text="";
                this.txtPassword.Text="";
            }
        }
        
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // needClose is true when no redirect page was passed; in that case btnSubmitOrCancel
            // closes the window without submitting, while with a redirect it submits just like
            // btnSubmit.
            bool needClose = string.IsNullOrEmpty(this.RedirectPage);
            switch (((xcButton)sender).ID)
            {
                case "btnSubmit":
                    break;
                case "btnSubmitOrCancel":
                    if (needClose)
                    {
                        this.CloseModalWindow();
                        return;
                    }
                    break;
            }
            string username = txtUsername.Text;
            string password = txtPassword.Text;
            // On failure SubmitRequest has already shown its alerts, and the window stays open so
            // the user can retry.
            if (this.SubmitRequest(username, password))
            {
                if (needClose)
                {
                    this.CloseModalWindow();
                }
                else
                {
                    this.RedirectToWindow(this.RedirectPage, this.RedirectAction);
                }
            }
            return;
        }

        /// <summary>
        /// Returns true only when no alert was raised; AlertMsgs is reset first, so messages from
        /// an earlier postback don't count here.
        /// </summary>
        protected bool SubmitRequest(string email, string pwd)
        {
            this.AlertMsgs = new List<string>();
            if (string.IsNullOrEmpty(email))
            {
                this.AlertMsgs.Add("Email is Required");
            }
            if (string.IsNullOrEmpty(pwd))
            {
                this.AlertMsgs.Add("Password is Required");
            }
            if (this.AlertMsgs.Count == 0)
            {
                string currentLoginName = SPAccessA.GetUserName();
                // The credentials are registered for CurrentUser, or for the live login name when
                // CurrentUser is empty.
                if (!string.IsNullOrEmpty(this.CurrentUser))
                {
                    currentLoginName = this.CurrentUser;
                }
                if (!PIICommon.RegisterUserForSCM(email, pwd, currentLoginName))
                {
                    this.AlertMsgs.Add("Email and/or Password is not Valid");
                }
                else
                {
                    // After a successful registration, the control point service account is also
                    // registered with the same credentials if it isn't registered yet; the result
                    // of this second call never changes the return value.
                    var cpUser = PIICommon.GetControlPointServiceAccount();
                    if (!string.IsNullOrEmpty(cpUser) && !PIICommon.IsUserRegisteredForSCM(cpUser))
                    {
                        PIICommon.RegisterUserForSCM(email, pwd, cpUser);
                    }
                }
            }
            if (this.AlertMsgs.Count > 0)
            {
                SetAlertProperties(btnSubmit, updStatus);
                return false;
            }
            return true;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            CloseModalWindow();
        }

        /// <summary>
        /// Sets window.returnValue to 'clear' before closing, so the opener can read that value
        /// from the dialog.
        /// </summary>
        protected void CloseModalWindow()
        {
            string script = "window.returnValue ='clear'; window.close();";
            RegisterClientScript("CloseWindow", script);
        }

        /// <summary>
        /// rpage and raction are inserted as they are as the two arguments of the client
        /// RedirectToScreen call.
        /// </summary>
        protected void RedirectToWindow(string rpage, string raction)
        {
            string script=string.Format("RedirectToScreen({0},{1});",rpage,raction);
            RegisterClientScript("Submit",script);
        }

        /// <summary>
        /// Opens the registration portal through the client function OpenRegistration, using the
        /// same "Submit" script key as RedirectToWindow.
        /// </summary>
        protected void btnRegister_Click(object sender, EventArgs e)
        {
            string script = "OpenRegistration('https://portal.example');";
            RegisterClientScript("Submit", script);
        }

        /// <summary>
        /// Registers the script against btnSubmit so it runs after the partial postback, then
        /// forces updStatus to refresh so that the script is sent with the response.
        /// </summary>
        protected void RegisterClientScript(string key, string script)
        {
            ScriptManager.RegisterStartupScript(this.btnSubmit, typeof(Button), key, script, true);
            this.updStatus.Update();
        }

        #endregion

    }
}
