/*
 * Hosts the scheduling dialog for a job whose settings a caller stored in a cache and passed here
 * by key in the query string. On the first load it reads the titles and cache key, keeps the
 * cached job data in ViewState and pushes its type, code, parameter XML and scope XML onto the
 * master page's job schedule control. The master's schedule control then calls back into this page
 * to get the parameters again and to report save or cancel. Each of those reports runs the client
 * function returnToParent with Scheduled and Yes or No.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

using ARX = Belvovan.AdminBridge.Logic;
using CL = Belvovan.Lib;
using xcPresenter = cpPresenter;
using Logic = xcAdmin.Logic;
using CP = Belvovan.CPCommon;
using quaveRex = quaveRex.Logic.CommonProcessing.CommonC;
using System.ServiceModel.Syndication;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using galsaRio.Logic;
using Microsoft.SharePoint;
using ScriptManager = Belvovan.Lib.xcScriptManager;
using Belvovan.AdminBridge.Logic.Bridge;
using uBridge = Belvovan.AdminBridge.Logic.Bridge;
using cpLicBridge = Belvovan.AdminBridge.Logic.Bridge;
using System.Data.Linq;
using xcAdmin.Logic;

namespace xcAdmin
{
    public class xcScheduleMaint : xcPage
    {
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updNavButtons;
        protected PlaceHolder ph1;

        #region Public Props
        /// <summary>
        /// Title Property
        /// </summary>
        public new xcAdminActions Master
        {
            get
            {
                return (xcAdminActions)Page.Master;
            }
        }

        /// <summary>
        /// Is user client object model?
        /// </summary>
        public bool isClientOM
        {
            get
            {
                return Belvovan.SPAccessCore.SPAccessC.isClientOM;
            }
        }

        /// <summary>
        /// Is user a Business Adminstrator?
        /// </summary>
        public bool isUserBAdmin
        {
            get
            {
                // Each read performs a fresh lookup of the current user's values.
                return uBridge.DetailsA.GetUserValues(Belvovan.SPAccessCore.SPAccessC.GetUserName()).isUserBusinessAdministrator;
            }
        }

        /// <summary>
        /// JOb Data to hold request
        /// </summary>
        public xcJobDataContract scheduleData
        {
            get
            {
                // Kept in ViewState so job data read from the cache on the first load is still
                // available on postbacks, when the cache is not read again; it is null if the
                // cache held no xcJobDataContract under the key.
                return (xcJobDataContract)ViewState["scheduleData"];
            }
            set
            {
                ViewState["scheduleData"] = value;
            }
        }
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // Server timeout handling and menu page loading run on every request, postback or not.
            Logic.MenuCommon.GetServerTimeOut(this.Page);
            Logic.MenuCommon.PageLoad(this, false);

            // The master toolbar is reduced to scheduling on every request: the parameter,
            // selection and result panes are hidden and the run, XML, dry run, reset and cancel
            // buttons are made invisible.
            Master.showParameters = false;
            Master.showSelection = false;
            Master.showResults = false;
            Master.isSchedulingAvailable = true;
            Master.ToggleToolbar("itemSchedule");
            Master.btnRun.Visible = false;
            Master.btnXml.Visible = false;
            Master.btnDryRun.Visible = false;
            Master.btnReset.Visible = false;
            Master.btnCancel.Visible = false;

            if (!IsPostBack)
            {
                //Get values from Query String
                string title = Microsoft.Security.Application.Encoder.HtmlEncode(Request.QueryString["DialogTitle"]);
                // Both titles are HTML-encoded before use, and a missing or empty value falls back
                // to placeholder text.
                string headerTitle = headerTitle = Microsoft.Security.Application.Encoder.HtmlEncode(Request.QueryString["HeaderTitle"]);
                if (string.IsNullOrEmpty(title))
                {
                    title = "Dialog title goes here";
                }

                if (string.IsNullOrEmpty(headerTitle))
                {
                    headerTitle = "Header title goes here";
                }

                Page.Title = title;
                Master.SetTitle(headerTitle);
                
                //Get the cached job data
                string key = Request.QueryString["XKey"];
                object cachedJob = null;

                // The cached job is read only on the first load; if the cache has no valid
                // xcJobDataContract under this key, scheduleData is null and the job settings
                // below are skipped.
                if (key != null)
                {
                    cachedJob = xcCache.getStoredCacheObject(key, false);
                    scheduleData = cachedJob as xcJobDataContract;
                }

                if (scheduleData != null)
                {

                    Master.jobSchedule.IsModal = true;
                    Master.jobSchedule.ParentActionMode = scheduleData.sJobType;
                    Master.jobSchedule.sJobCode = scheduleData.sJobCode;
                    Master.jobSchedule.parmXML = scheduleData.sParmXml;
                    Master.jobSchedule.selectionXML = scheduleData.sJobScopeXml;
                    Master.jobSchedule.bBAPreventEmail = false;
                    
                    string sBAPreventEmail = "false";
                    
                    // The app setting is read only for Report jobs and compared in lower case, so
                    // True and TRUE both count; for any other job type the flag stays false.
                    if (scheduleData.sJobType == "Report")
                    {
                        sBAPreventEmail = galsaRio.Logic.CoreCommon.xc2string(Belvovan.Lib.LibCommon.getAppSettings("BAPreventScheduledEmail")).ToLower();
                    }
                    
                    // Short-circuit evaluation means the business administrator lookup runs only
                    // when the setting is true.
                    if (sBAPreventEmail == "true" && isUserBAdmin)
                    {
                        Master.jobSchedule.bBAPreventEmail = true;    
                    }
                    
                }
            }//End PostBack

            // Handlers are attached on every request, postbacks included, because event
            // subscriptions made in code do not carry over between requests.
            Master.scheduleControl.getParmsXML += new ScheduleMaint.getParmsDelegate(Schedule_GetParmsXML);
            Master.scheduleControl.AfterSave += new ScheduleMaint.AfterSaveDelegate(Schedule_AfterSave);
            Master.scheduleControl.AfterCancel += new ScheduleMaint.AfterCancelDelegate(Schedule_AfterCancel);
        }

        /// <summary>
        /// Get Parms XML 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Schedule_GetParmsXML(object sender, Logic.scheduleEventArgs e)
        {
            // Without job data in ViewState the schedule control is told through isGood false that
            // no parameters are available.
            if (scheduleData == null)
            {
                e.isGood = false;
                return;
            }
            // The schedule control is refilled from the ViewState copy before it uses the values.
            Master.jobSchedule.ParentActionMode = scheduleData.sJobType;
            Master.jobSchedule.sJobCode = scheduleData.sJobCode;
            Master.jobSchedule.parmXML = scheduleData.sParmXml;
            Master.jobSchedule.selectionXML = scheduleData.sJobScopeXml;
            e.isGood = true;
        }

        /// <summary>
        /// After successful Save of Scheduling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Schedule_AfterSave(object sender, EventArgs e)
        {
            // The client function gets Scheduled and Yes; the No path below uses a different
            // script key so the two registrations stay separate.
            string js = "returnToParent('Scheduled','Yes');";
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ReturnToParentScriptYes", js, true);
            // The navigation panel is refreshed after the script is registered.
            updNavButtons.Update();
        }

        /// <summary>
        /// After Cancel of Scheduling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Schedule_AfterCancel(object sender, EventArgs e)
        {
            // Cancel reports No to the same client function, with its own script key.
            string js = "returnToParent('Scheduled','No');";
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ReturnToParentScriptNo", js, true);
            updNavButtons.Update();
        }
    }
}
