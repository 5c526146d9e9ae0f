/*
 * Shows the admin error page. It displays the text stored under the "key" query value when that
 * text can be read. Otherwise it shows a localized generic message, and falls back to English text
 * if the resources fail.
 */
using System;
using System.Web.UI;
using Belvovan.Lib;
using Belvovan.CommonCore;
using System.Threading;
using System.Web.UI.WebControls;

namespace xcAdmin
{
    public class Error : xcPage
    {
        protected xcTextBox txtError;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Resources follow the request thread's culture, so the message and the title come
                // out in the user's language.
                xcAdminResources.Culture = Thread.CurrentThread.CurrentCulture;
                PageLoad();
                if (!string.IsNullOrEmpty(Request.QueryString["key"]))
                {
                    try
                    {
                        // If the lookup or the string cast throws, the generic message is shown
                        // instead.
                        string sResult = (string)getStoredObject(Request.QueryString["key"]);
                        txtError.Text = sResult;
                    }
                    catch { ShowGenericErrorMessage(); }
                }
                else
                {
                    ShowGenericErrorMessage();
                }
                // The title also falls back to a literal if the resource lookup fails. The outer
                // catch swallows anything else, so loading this page never throws.
                try
                {
                    ((xcAdminAction)Master).SetTitle(xcAdminResources.Error);
                }
                catch
                {
                    ((xcAdminAction)Master).SetTitle("Error");
                }
            }
            catch { }
        }

        private void ShowGenericErrorMessage()
        {
            try
            {
                txtError.Text = xcAdminResources.ErrorHappens;
            }
            catch
            {
                txtError.Text = "An unanticipated error has occurred. The xcAdmin.log file may contain additional information.";
            }
        }
    }
}
