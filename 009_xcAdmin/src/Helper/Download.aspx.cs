/*
 * Download page that sends data obtained through MenuCommon.GetObjectFromURL to the browser as an
 * attachment. The button click builds the content, and SaveAsXml writes it with a content type and
 * file name taken from the query string, then ends the response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using galsaRio.Logic;
using xcAdmin.Logic;

namespace xcAdmin.Helper
{
    public class Download : xcPage
    {
        protected HtmlForm form1;
        protected xcButton btnDownload;

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Title = this.Title;
            string sLocalizedText = GetLocalResourceObject("btnDownloadResource.Text2").ToString();

            // On the first click the button text is not yet the localized value, so the button is
            // relabelled, a close is scheduled after 60000 ms (one minute) and the postback
            // proceeds. A second click sees the relabelled text and closes the window at once.
            this.btnDownload.OnClientClick =
                "if (this.value=='" + sLocalizedText + "') {window.close();} else {this.value='" + sLocalizedText + "';setTimeout('window.close();', 60000);return true;}";
        }

        public void SaveAsXml(HttpResponse response, string sXml)
        {
            response.Clear();
            response.Charset = "";

            string sContentType = CoreCommon.xc2string(Request.QueryString["CONTENTTYPE"]);
            if (sContentType == "")
                sContentType = "application/xml";

            response.ContentType = sContentType;
            string sFileName = CoreCommon.xc2string(Request.QueryString["FILENAME"]);

            if (Request.UserAgent.ToLower().IndexOf("firefox") >= 0)
                sFileName = sFileName.Replace(" ", "_"); // Only substitude space for firefox. It crashed IE7.

            // An absent FILENAME falls back to a fixed default name, after the Firefox space
            // replacement has already run.
            if (sFileName == "")
                sFileName = "ControlPoint.xml";

            response.AddHeader("Content-Disposition", "attachment;filename=" + sFileName);
            response.Write(sXml);
            response.End();
        }

        protected void btnDownload_Click(object sender, EventArgs e)
        {
            object importResult = MenuCommon.GetObjectFromURL(this ,true);

            var sXml = importResult as string;
            // Any result that is not a non-empty string is replaced by a plain message, so a file
            // is always sent.
            if (string.IsNullOrEmpty(sXml))
                sXml = "No data available";

            SaveAsXml(Response, sXml);

            btnDownload.Enabled = false;

            Properties["Done"] = true;
        }
    }
}
