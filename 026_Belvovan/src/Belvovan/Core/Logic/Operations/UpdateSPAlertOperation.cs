using System;
using System.Diagnostics;

using Microsoft.SharePoint;

using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// UPDATESPALERTS / CHANGESPALERT: changes the alert sAlertId of the action's xcSharePointAlert
    /// in the web sWebGuid, on its list sListGuid of the selection: the new title when one is given,
    /// and the event type, frequency, send time and filter of the alert data.
    /// </summary>
    public class UpdateSPAlertOperation : OperationBase
    {
        public UpdateSPAlertOperation()
            : base()
        {
            ProcessLists = true;
        }

        public override void ProcessListAction(SPList list)
        {
            xcSharePointAlert data = trv.ActionData as xcSharePointAlert;
            SPWeb web = list.ParentWeb;
            if (data == null || !SetSPAlertOperation.SameGuid(web.ID, data.sWebGuid))
                return;
            if (!string.IsNullOrEmpty(data.sListGuid) && !SetSPAlertOperation.SameGuid(list.ID, data.sListGuid))
                return;
            try
            {
                web.AllowUnsafeUpdates = true;
                SPAlert alert = web.Alerts[new Guid(data.sAlertId)];
                if (!string.IsNullOrEmpty(data.sNewAlertTitle))
                    alert.Title = data.sNewAlertTitle;
                SetSPAlertOperation.ApplySettings(alert, data);
                alert.Update();
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, " Alert Updated " + alert.Title, false);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "UpdateSPAlertOperation: " + web.Url + " " + ex, Traverse.TraverseTimingSwitch);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, web, ex.Message + "Error updating Alert with ID: " + data.sAlertId, true);
            }
        }
    }
}
