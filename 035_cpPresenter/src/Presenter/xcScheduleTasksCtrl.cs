/*
 * Fills a scheduled-tasks view with task data when the view raises its load event. Load lists the
 * tasks under one fixed folder path through a CPWinScheduleTaskAdapter, converts them with
 * GetData, and assigns the result to the view. The using block disposes the adapter even when a
 * call throws.
 */
#region

using System.Diagnostics;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Scheduling.MonitorScheduleTask;
using Belvovan.CPCommon;
using cpPresenter.IView;

#endregion

namespace cpPresenter.Presenter
{
    public class xcScheduleTasksCtrl : xcBaseController
    {
        private IScheduleTasksView view;
        private string uniqueID;
        private string session;

        public xcScheduleTasksCtrl(IScheduleTasksView aview, string aUniqueID)
            : base(aview)
        {
            this.view = aview;
            view.LoadScheduledTasks += Load;
            uniqueID = aUniqueID;
        }

        public void InitController(string aSessionId)
        {
            session = aSessionId;
        }

        private void Load(object sender, System.EventArgs e)
        {
            try
            {
                using (IScheduleTaskAdapter adapter = new CPWinScheduleTaskAdapter())
                {
                    view.ScheduledTasks = adapter.GetData(adapter.GetTasks("\\Brabefen\\ControlPoint Online"));
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only traced: the view gets no message and ScheduledTasks keeps
                // whatever value it had before.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message,
                    new TraceSwitch("Schedule Monitor", "Getting Windows Tasks"));
            }
        }
    }
}
