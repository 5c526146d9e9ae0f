/*
 * Shows install, current and build version labels on the first request. When the languages link is
 * clicked, it pops an alert listing the supported languages. The list is read from
 * SupportedLanguages.txt in an App_Data folder, located through the web application's own path
 * under the client object model or through SPAccessC otherwise. A fixed three-language text is
 * used when the file is absent. The alert is queued in the base page's AlertMsgs and shown by
 * SetAlertProperties, tied to the languages button and refreshed through the GetlanguageList
 * update panel.
 */
using System;
using System.IO;
using Resources;
using System.Web;
using System.Web.UI;
using Belvovan.Lib;
using Belvovan.CommonCore;
using System.Web.UI.WebControls;
using xcAdmin.Logic;
using Belvovan.SPAccessCore;
using Belvovan.Core.OuterModel.Services;

namespace xcAdmin
{
    public class xcAbout : xcPage
    {
        protected ScriptManager ScriptManager1;
        protected UpdatePanel GetlanguageList;
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected xcLabel lblMinorTitle;
        protected xcLabel buildVersion;
        protected xcLabel XcLabel3;
        protected xcLabel installBuildVersion;
        protected xcLabel lblVersionTitle;
        protected xcLabel currentVersion;
        protected xcLabel lblLicense;
        protected xcLabel lblLicensed;
        protected xcLabel lblCopyRight;
        protected System.Web.UI.WebControls.LinkButton btnLanguages;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Attached on every load, postbacks included, because the click event is raised after
            // Page_Load and a handler added only on the first request would not fire.
            btnLanguages.Click += new EventHandler(btnLanguages_Click);

            if (!IsPostBack)
            {
                string installBuild, currentBuild, buildNumber, otherInfo, minorVersion;
                // The labels are filled only on the first request; on postbacks their text is kept
                // in view state.
                CPServices.GetAboutInfo(out installBuild, out currentBuild, out buildNumber, out otherInfo, out minorVersion);
                installBuildVersion.Text = installBuild;
                currentVersion.Text = currentBuild;
                this.buildVersion.Text = buildNumber;
            }
        }

        protected void btnLanguages_Click(object sender, EventArgs e)
        {
            string langText = "";
            string supportTextFilePath = "";

            if (SPAccessC.isClientOM)
            {
                supportTextFilePath = HttpContext.Current.Server.MapPath(@"~/App_Data");
            }
            else
            {
                supportTextFilePath = SPAccessC.GetAppDataPath();
            }

            // Following is to show supported languages
            String fname = supportTextFilePath + @"\SupportedLanguages.txt";
            if (System.IO.File.Exists(fname))
            {
                using (StreamReader sr = new StreamReader(fname))
                {
                    // Peek returns -1 at the end of the stream. Each line is followed by a line
                    // break and two non-breaking spaces, so lines "A" and "B" give
                    // "A<br>&nbsp;&nbsp;B<br>&nbsp;&nbsp;".
                    while (sr.Peek() >= 0)
                    {
                        langText = langText + sr.ReadLine() + "<br>&nbsp;&nbsp;";
                    }
                }
            }
            else
            {
                langText = "The following localized languages are included in this kit:<br>&nbsp; English (complete)<br>&nbsp; French (not complete)<br>&nbsp; German (not complete)";
            }

            // The text is queued first, and SetAlertProperties then shows it in a simple alert
            // titled "Supported Languages" anchored on the button.
            AlertMsgs.Add(langText);
            SetAlertProperties(btnLanguages, "Supported Languages", GetlanguageList, AlertType.Simple);
        }
    }
}
