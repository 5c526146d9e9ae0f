/*
 * Creates SharePoint alerts from the action's xcSharePointAlert data for each list the traversal
 * hands over. The list is first filtered against sListGuid, then the optional item nItemId is
 * read. For every login the user is ensured, an alert on the list or the item is added,
 * ApplySettings fills event, frequency, time and filter, and the alert is saved. Each added alert
 * and each failure becomes a task detail. An item that cannot be read stops all work on that list
 * before any alert is made.
 */
using System;
using System.Diagnostics;

using Microsoft.SharePoint;

using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// SETSPALERTS: creates the alert of the action's xcSharePointAlert for each of its users on the
    /// lists of the selection (only the list named by sListGuid when it is set), or on the item
    /// nItemId of that list. Event type, frequency, send time and filter come from the alert data,
    /// through the helpers of SPAlertsCommon.
    /// </summary>
    public class SetSPAlertOperation : OperationBase
    {
        public SetSPAlertOperation()
            : base()
        {
            ProcessLists = true;
        }

        public override void ProcessListAction(SPList list)
        {
            xcSharePointAlert data = trv.ActionData as xcSharePointAlert;
            // Action data of any other type produces no alerts.
            if (data == null)
                return;
            // SameGuid is false for text that does not parse, so a set but malformed sListGuid
            // matches no list at all.
            if (!string.IsNullOrEmpty(data.sListGuid) && !SameGuid(list.ID, data.sListGuid))
                return;

            SPListItem item = null;
            try
            {
                // An nItemId of 0 or below means a list alert, and item stays null.
                if (data.nItemId > 0)
                    item = list.GetItemById(data.nItemId);
            }
            catch (Exception ex)
            {
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list, "Item " + data.nItemId + ": " + ex.Message, true);
                return;
            }

            // Each login is handled on its own: a failure for one user is traced and reported, and
            // the loop goes on with the next user.
            foreach (string login in data.sUserLogin)
            {
                try
                {
                    SPUser user = list.ParentWeb.EnsureUser(login);
                    SPAlert alert = user.Alerts.Add();
                    // The alert type follows the item: Item when one was read, List otherwise.
                    alert.AlertType = item == null ? SPAlertType.List : SPAlertType.Item;
                    alert.List = list;
                    if (item != null)
                        alert.Item = item;
                    // Without sAlertTitle the alert takes the item's title, or the list's title
                    // for a list alert.
                    alert.Title = string.IsNullOrEmpty(data.sAlertTitle) ? (item == null ? list.Title : item.Title) : data.sAlertTitle;
                    ApplySettings(alert, data);
                    // Update runs only after every setting is applied, so the alert is saved once
                    // with all of them.
                    alert.Update();
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list, "Alert added " + alert.Title + " for " + login, false);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "SetSPAlertOperation: " + list.Title + " " + login + " " + ex, Traverse.TraverseTimingSwitch);
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, list, ex.Message + " Error adding alert for " + login, true);
                }
            }
        }

        /// <summary>Event type, frequency, send time and filter of the alert data.</summary>
        internal static void ApplySettings(SPAlert alert, xcSharePointAlert data)
        {
            if (!string.IsNullOrEmpty(data.sEvent))
                SPAlertsCommon.SetEventType(data.sEvent, alert);
            if (!string.IsNullOrEmpty(data.sFrequency))
            {
                SPAlertsCommon.SetFrequency(data.sFrequency, alert);
                // The send time is set only for daily and weekly alerts. It is read after
                // SetFrequency so that it follows the frequency just applied. Other frequencies
                // leave AlertTime as it is.
                if (alert.AlertFrequency == SPAlertFrequency.Daily)
                    alert.AlertTime = SPAlertsCommon.calcDateUsingHour(data.nHour);
                else if (alert.AlertFrequency == SPAlertFrequency.Weekly)
                    alert.AlertTime = SPAlertsCommon.calcDateUsingHourAndDay(data.nHour, data.sDay);
            }
            if (!string.IsNullOrEmpty(data.sFilterCode))
            {
                // The filter is built only when a filter code is given, and filterindex is stored
                // only when GetFilterIndex returns a non-empty index.
                alert.Filter = SPAlertsCommon.CreateCamlFilterString(data.sFilterText, data.sFilterCode);
                string index = SPAlertsCommon.GetFilterIndex(data.sFilterCode, data.sAlertTemplateName);
                if (index != string.Empty)
                    alert.Properties["filterindex"] = index;
            }
        }

        internal static bool SameGuid(Guid id, string text)
        {
            Guid parsed;
            // Text that is not a GUID gives false, so it never equals an id.
            return Guid.TryParse(text, out parsed) && parsed == id;
        }
    }
}
