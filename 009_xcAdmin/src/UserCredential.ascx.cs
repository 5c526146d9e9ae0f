/*
 * Collects a login, password, confirmation and domain for a one-way trust, labelled as the source
 * or destination side. The trust checkbox drives both the inputs and the validation. Unchecking it
 * empties and disables the text boxes, and Validate checks fields only while it is checked.
 * IsItSource, set by the host, picks the label prefix on first load and the help text shown by the
 * info button.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using System.Drawing;
using Belvovan.CommonCore;
using galsaRio.Logic;

namespace xcAdmin
{
    /// <summary>
    /// two way trust credentials
    /// </summary>
    public partial class UserCredential : System.Web.UI.UserControl
    {
        #region Properties

        /// <summary>
        /// User Login
        /// </summary>
        public string UserLogin
        {
            // All field getters trim their text, so a value made only of spaces counts as empty in
            // Validate.
            get
            {
                return txtLogin.Text.Trim();
            }
        }

        /// <summary>
        /// User Password
        /// </summary>
        public string UserPassword
        {
            get
            {
                return txtPassword.Text.Trim();
            }
        }

        /// <summary>
        /// User Domain
        /// </summary>
        public string Doamin
        {
            get
            {
                return txtDomain.Text.Trim();
            }
        }

        /// <summary>
        /// is the one way trust checkbox checked
        /// </summary>
        public bool IsOneWayTrust
        {
            get
            {
                return chkTitle.Checked;
            }
        }

        /// <summary>
        /// user is Destination/Source Password
        /// </summary>
        public bool IsItSource { get; set; }

        private string ConfirmPassword
        {
            get
            {
                return txtPassword2.Text.Trim();
            }
        }

        #endregion
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Running only on the first request keeps the Source or Destination prefix from being
            // prepended again on each postback.
            if (!IsPostBack)
            {

                // IsItSource is an auto-property that this control does not save. The host must
                // set it before Page_Load and again on postbacks, or btnShowInfo_Click picks the
                // wrong text.
                if (IsItSource)
                {
                    this.lblDomain.Text = xcAdminResources.Source + " " + this.lblDomain.Text;
                }
                else
                {
                    this.lblDomain.Text = xcAdminResources.Destination + " " + this.lblDomain.Text;
                }

                

            }
        }

        #endregion

        #region Interface Functions

        /// <summary>
        /// Validate Field, passed validation
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // When the box is clear, no field is checked and the result is false. While it is
            // checked, a failure surfaces as an exception carrying a resource message, so callers
            // need a try block around this call.
            if (chkTitle.Checked)
            {

                if (!string.IsNullOrEmpty(UserLogin) && !string.IsNullOrEmpty(UserPassword) && !string.IsNullOrEmpty(Doamin) && !string.IsNullOrEmpty(ConfirmPassword))
                {
                    // Both sides are trimmed before the comparison, so " secret" and "secret "
                    // match.
                    if (ConfirmPassword == UserPassword)
                    {
                        return true;

                    }
                    else
                    {
                        throw (new Exception(xcAdminResources.PasswordDoesNotMatch));
                    }
                }
                else
                {
                    throw (new Exception(xcAdminResources.MissingField1WayTrust));
                }

            }
            return false;
        }

        #endregion

        #region Event Handlers
        protected void chkTitle_CheckedChanged(object sender, EventArgs e)
        {
            if (chkTitle.Checked)
            {
                // Only direct children are visited, so a text box nested inside another container
                // is neither enabled nor cleared.
                foreach (Control c in Controls)
                {
                    xcTextBox txt = c as xcTextBox;
                    if (txt != null)
                    {
                        txt.Enabled = true;
                        txt.BackColor = Color.White;
                    }


                }
            }
            else
            {
                foreach (Control c in Controls)
                {
                    xcTextBox txt = c as xcTextBox;
                    if (txt != null)
                    {
                        // Because the text is cleared, checking the box again shows empty fields,
                        // and Validate would then throw MissingField1WayTrust.
                        txt.Text = string.Empty;
                        txt.Enabled = false;
                        txt.BackColor = Color.LightGray;
                    }

                }

            }
        }
        protected void btnShowInfo_Click(object sender, EventArgs e)
        {
            try
            {
                string src = xcAdminResources._1WayTrustSrcMsg;
                string dst = xcAdminResources._1WayTrustDestMsg;
                string msg = string.Empty;
                if (IsItSource)
                {
                    msg = src;
                }
                else
                {
                    msg = dst;
                }


                // The chosen text is shown under the bold one-way trust heading built by
                // string.Format. btnShowInfo is passed as both control arguments.
                Logic.MenuCommon.DisplayMessages(new string[] { msg}, string.Format("<b>{0}</b><br/>", xcAdminResources._1WayTrust), btnShowInfo, null, btnShowInfo);


               
            }
            catch (Exception ex)
            {
                // Any failure is reported through the same display call, with the full exception
                // text under the Error title.
                Logic.MenuCommon.DisplayMessages(new string[] { ex.ToString() }, xcAdminResources.Error, btnShowInfo, null, btnShowInfo);
            }
        }
        #endregion
    }
}
