/*
 * View contract for managing alerts, combining xcIView with IView. The view raises events for
 * load, reset, run and schedule steps, and the schedule step carries a scheduled flag. It exposes
 * users, a URL, chosen event and item types, and schedule and selection XML. It also holds flags
 * the presenter reads to decide on restarting the alerter service.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;
using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    public interface ICPAlertsMgrView : Belvovan.CommonCore.xcIView, IView
    {
        event EventHandler SelectionAfterLoad;
        event EventHandler<ScheduleGetParmsXMLEventArgs> ScheduleGetParmsXML;
        event EventHandler ScheduleAfterLoad;
        event EventHandler Reset;
        event EventHandler RunAction;

        bool SiteAdded { get; set; } // Site added/Deleted, used for Restart Alerter Service purpose
        bool SiteDeleted { get; set; } // Site added/Deleted, used for Restart Alerter Service purpose
        List<CPUserEntity> Users { set; get; }
        string Url { set; get; }
        List<string> SelectedEventTypes { set; get; }
        List<string> SelectedItemTypes { set; get; } // used for Item Type: List or Library

        void SetEventTypes(Dictionary<xcAlertType, string> value);
        void SetItemTypes(Dictionary<string, string> value);
        string ViewGuid { get; }
        string RootType { get; }
        /// <summary>
        /// Nullable, so the view can report that no schedule date is set.
        /// </summary>
        DateTime? ScheduleSelectedDate { get; }
        string ActionStatus(ActionDataHolder data);
        string ScheduleParmXml { get; set; }
        string SelectionXML { get; set; }
        string ScheduleFormMaintMode { get; }

        List<PTTreeNode> Selection{ get; }
        /// <summary>
        /// SerializeSelection turns a node list into text, and RefreshSelection redraws the view
        /// from a node list.
        /// </summary>
        string SerializeSelection(List<PTTreeNode> selection);
        void RefreshSelection(List<PTTreeNode> selection);
        bool Validate();
        void SetStatus(string message);
    }
}
