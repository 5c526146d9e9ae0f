/*
 * Page for updating a Windows scheduled task. On the first request it stores the TASK query value
 * under the TaskPath property, sets the title, and hides the master's selection, results,
 * scheduling and action buttons.
 */
using System;
using System.Web.UI;
using Belvovan.CommonCore;
using Belvovan.Lib;
using xcAdmin.Logic;

namespace xcAdmin
{
    public class xcTaskMonitor : xcPage
    {
        protected UpdatePanel UpdatePanel2;
        protected xcPanel pnlScheduleTasks;
        protected ScheduleTaskDetail ctrlScheduleTasks;

        protected xcAdminActions myMaster { get { return (xcAdminActions)this.Master; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                // This is stored only on the first request, so later postbacks keep the path from
                // that request.
                Properties["TaskPath"] = this.Request.QueryString["TASK"];
                var title = xcAdminResources.UpdateWindowsTask;
                this.Title = title;
                myMaster.SetTitle(title);
                myMaster.isSchedulingAvailable = false;
                myMaster.showSelection = false;
                myMaster.showResults = false;
                myMaster.btnCancel.Visible = false;
                myMaster.btnReset.Visible = false;
                myMaster.btnRun.Visible = false;
            }
        }
    }
}
