/*
 * Page that activates a product license key. When the activate button is clicked, it reads the key
 * from the text box under elevated privileges. A missing key only produces a message; otherwise
 * the key goes to Details1.ActivateLicenseDedicated and the returned text is shown in the status
 * label.
 */
namespace xcAdmin.Helper
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    using Belvovan.SPAccessCore;
    using Belvovan.SPAccessAdmin;

    using Belvovan.Core.Logic.Details;

    using Belvovan.Lib;

    using Microsoft.SharePoint.Administration;

    public class LicenseActivate : xcPage
    {
        protected HtmlForm form1;
        protected xcLabel lblKey;
        protected xcTextBox txtLicense;
        protected xcLabel lblStatus;
        protected xcButton btnActivate;

        public string Status { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Copies the page's Title property into Page.Title on every request, postbacks
            // included.
            Page.Title = Title;
        }

        class Switch
        {
            public string Name { get; set; }
            public int Value { get; set; }
        }

        protected void btnActivate_Click(object sender, EventArgs e)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // An empty or null key never reaches the activation call; only this message is
                // shown.
                if (string.IsNullOrEmpty(txtLicense.Text))
                {
                    lblStatus.Text = "License Key is not specified. Please enter the license key purchased with the product.";
                }
                else
                {
                    string result = Details1.ActivateLicenseDedicated(txtLicense.Text);
                    // The returned string is shown as-is; no other outcome of the call is
                    // inspected here.
                    lblStatus.Text = result;
                }
            });
        }
    }
}
