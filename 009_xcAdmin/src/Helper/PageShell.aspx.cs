/*
 * Loads a hosted configuration page inside this admin shell and lets it be run as a job. The
 * target address comes from the HOSTEDCONFIGURL app setting plus the page's Url query value. On
 * the first request it sets up the master's buttons and title, then either opens the address in a
 * popup window or points the TargetFrame iframe at it. GetMode reads the address to choose the
 * title, and btnOK_Click uses it to decide whether to start a farm-wide one-time job. Scheduling
 * reads its parameters through jobSchedule_getParmsXML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Belvovan.CommonCore;
using Belvovan.Lib;
using cpPresenter.Presenter;
using xcAdmin.Logic;
using galsaRio.Logic;
using xcAdmin;
using Belvovan.AdminBridge.Logic;
using Belvovan.SPAccessCore;
using Bridge = Belvovan.AdminBridge.Logic.Bridge;

namespace xcAdmin.Helper
{
    public class PageShell : xcPage
    {
        /// <summary>
        /// Read with a fallback to GetUrlTobeLoad wherever it is used, so a null value makes the
        /// configured address the one that counts.
        /// </summary>
        private String URL;
        protected xcButton btnOK;

        public xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            var url = GetUrlTobeLoad();
            var mode = GetMode();
            // The popup path is taken only when all three hold: the client object model is in use,
            // forms details are reported, and the request is not local.
            bool isSanBoxed = (SPAccessC.isClientOM && Bridge.DetailsA.isForms() && !Request.IsLocal);
            if (!IsPostBack)
            {
                Master.canCancel = true;
                Master.runGeneric = true;
                Master.showSelection = false;
                Master.btnReset.Visible = false;
                Master.btnRun.Visible = false;
                Master.btnXml.Visible = false;
                Master.isSchedulingAvailable = true;
                Master.jobSchedule.ParentActionMode = "Action";
                Master.SetTitle(mode);
                // The OK button appears only when SNames.IsTrue accepts the AllowSandboxProcessing
                // key, whatever the display path.
                btnOK.Visible = SNames.IsTrue("AllowSandboxProcessing");
                if (isSanBoxed)
                {
                    string innerUrl = HttpUtility.JavaScriptStringEncode(url);
                    string innerTitle = HttpUtility.JavaScriptStringEncode(Title.Replace(" ", "_"));
                    // Shrinks the iframe to 2px so it does not take space, then opens the page in
                    // a 750 by 550 window after a 200 ms delay.
                    string strScript = "var trgtframe=$get('TargetFrame'); if (trgtframe) trgtframe.style.height='2px';" +
                    "setTimeout(\"this.OpenPageEx('" + HttpUtility.JavaScriptStringEncode(innerUrl) + "','" + HttpUtility.JavaScriptStringEncode(innerTitle) + "', 750, 550, null, null, 'C');\",200);";
                    ScriptManager.RegisterStartupScript(this, typeof(xcPage), "OpenFrameSource", strScript, true);
                }
                else
                    DisplayInIFrame(url);

            }
            // ASP.NET builds a new page object for every request, so these handlers are attached
            // on postbacks too, or the master's events would not reach this page.
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            Master.btnReset.Click += new EventHandler(btnReset_Click);
        }

        /// <summary>
        /// Registered as a startup script, so the iframe source is set in the browser after the
        /// page loads, not on the server.
        /// </summary>
        private void DisplayInIFrame(string URL)
        {
            string strScript = String.Format("var trgtframe=$get('TargetFrame'); if (trgtframe) trgtframe.src='{0}';", HttpUtility.JavaScriptStringEncode(URL));
            ScriptManager.RegisterStartupScript(this, typeof(xcPage), "SetFrameSource", strScript, true);
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            var mode = GetMode();
            // This applies only on the first request, when the mode equals this exact text.
            if (!IsPostBack && mode == "ConfigurationSettings")
            {
                Master.btnRun.Text = xcAdminResources.SynchSettings;
                Master.btnRun.Width = System.Web.UI.WebControls.Unit.Pixel(280);
            }
        }

        /// <summary>
        /// Shows Run again, clears the status, and reloads the same address into the iframe.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            Master.btnRun.Visible = true;
            Master.SetStatus("");
            DisplayInIFrame(URL ?? GetUrlTobeLoad());
        }

        /// <summary>
        /// Gives the scheduler an empty ActionDataHolder as parameters and the farm node as the
        /// only selection item.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, EventArgs e)
        {
            string actionDataParmXML = CoreCommon.SerializeObjectToXML(new ActionDataHolder(), typeof(ActionDataHolder));
            Master.jobSchedule.parmXML = actionDataParmXML;
            var selectionCollection = new List<PTTreeNode>();
            selectionCollection.Add(SPAccess.getFarmNode());
            Master.jobSchedule.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(selectionCollection);
        }

        /// <summary>
        /// Checks the address for the menus marker first, then the settings marker, and falls back
        /// to the site mode. A string containing both markers therefore maps to the menus mode.
        /// </summary>
        private string GetMode()
        {
            var url= URL ?? GetUrlTobeLoad();
            var mode = String.Empty;
            if (url.Contains("ControlPoint Menus"))
                mode = "ControlPoint Menus";
            else if (url.Contains("ControlPoint Settings"))
                mode = "ControlPoint  Configuration Settings";
            else
                mode = "ControlPoint  Configuration Site";

            return mode;
        }

        /// <summary>
        /// Example: a setting of "root/" has no cpconfig, so it becomes "root/cpconfig", and a Url
        /// value of "/x" gives "root/cpconfig/x". The lower-case check finds cpconfig anywhere in
        /// the value, not only at its end.
        /// </summary>
        private string GetUrlTobeLoad()
        {
            var urlInWebConfig = CoreCommon.getAppSettings("HOSTEDCONFIGURL");
            //adding support given for HOSTEDCONFIGURL value ending with cpconfig
            if (urlInWebConfig.ToLower().IndexOf("cpconfig") == -1)
                urlInWebConfig = urlInWebConfig.TrimEnd('/') + "/cpconfig";
            // A missing Url query value adds nothing, because C# concatenates null as an empty
            // string.
            return urlInWebConfig + Request.QueryString["Url"];
        }

        /// <summary>
        /// Acts only in the configuration settings mode. It enables the master's timer, builds a
        /// one-time Action job with a new task ID for the current user, scopes it to the farm node,
        /// and hands it to CallProcessJob.
        /// </summary>
        protected void btnOK_Click(object sender, EventArgs e)
        {
            var strMenuName = GetMode();
            if (strMenuName == "ControlPoint  Configuration Settings")
            {
                Master.TimerMaster.Enabled = true;
                xcJobDataContract jdc = new xcJobDataContract();
                jdc.sJobType = "Action";
                jdc.TaskID = Master.GetNewTaskID();
                CoreCommon.InitializeOneTimeJob(jdc, SPAccessC.GetUserName());
                PTTreeNode nodSelection = quaveRex.Logic.CommonProcessing.CommonC.getFarmNode();
                jdc.sJobScopeXml = xcAdmin.Logic.xcSchedule.SerializeSelection(new List<PTTreeNode>() { nodSelection });
                cpPresenter.Services.xcScheduleProto.CallProcessJob(jdc, true);
            }
        }
    }
}
