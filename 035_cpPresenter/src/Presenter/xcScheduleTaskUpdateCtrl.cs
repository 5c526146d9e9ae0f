/*
 * Presenter for editing one scheduled task: the constructor wires the view's LoadScheduleTask and
 * UpdateScheduledTask events to Load and Update, which read and write the task through a
 * CPWinScheduleTaskAdapter. Each operation opens its own adapter in a using block, so it is
 * disposed before the handler returns, and any exception propagates to the view.
 */
using System;
using System.Data;
using Belvovan.SPAccessAdmin;
using cpPresenter.IView;
using Belvovan.Core.Logic.Scheduling.MonitorScheduleTask;
using Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities;

namespace cpPresenter.Presenter
{
    public class xcScheduleTaskUpdateCtrl: xcBaseController
    {
        private IScheduleTaskEditView view;
        private string uniqueID;
        private string session;
        public xcScheduleTaskUpdateCtrl(IScheduleTaskEditView aview, String aUniqueID) : base(aview)
        {
            view = aview;

            view.LoadScheduleTask += new EventHandler(Load);
            view.UpdateScheduledTask += new EventHandler(Update);

            uniqueID = aUniqueID;
        }
        public void InitController(string aSessionId)
        {
            session = aSessionId;
        }
        private void Update(object sender, EventArgs e)
        {
            try
            {
                using (IScheduleTaskAdapter adapter = new CPWinScheduleTaskAdapter())
                {   
                    adapter.UpdateTask(view.TaskUpdate);
                }//using
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void Load(object sender, EventArgs e)
        {
            try
            {
                using (IScheduleTaskAdapter adapter = new CPWinScheduleTaskAdapter())
                {
                    var list = new System.Collections.Generic.List<CPScheduleTask>();
                    // GetData takes a list, so the single task found at view.TaskPath is wrapped
                    // in a one-item list.
                    list.Add(adapter.GetTask(view.TaskPath));
                    view.TaskEdit = adapter.GetData(list);
                }//using
            }
            catch (Exception)
            {
                throw;
            }
        }
        public DataTable GetTemplateData()
        {
            using (IScheduleTaskAdapter adapter = new CPWinScheduleTaskAdapter())
            {
                // The table is returned from inside the using block, so the adapter is disposed
                // only after GetTemplate has produced it.
                return adapter.GetTemplate();
            }//using
        }
    }
}
