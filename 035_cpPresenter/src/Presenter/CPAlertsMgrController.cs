/*
 * Connects an alerts-manager view to a CPAlertsMgrModel. The constructor subscribes handlers to
 * the view's events, and those handlers move data both ways through the shared model.Data. On a
 * first load or a reset, the view is filled from the model, and model.Data may first be replaced
 * from the view's schedule-parameter XML. When schedule parameters are requested, the view's
 * inputs are copied into model.Data and validated. For a scheduled run, audit settings are also
 * applied before model.Data and the selection are serialized back to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.OuterModel.Operations;
using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using cpPresenter.IView;
using Belvovan.AdminBridge.Logic.Operations;
using System.Data;
using System.Threading;


namespace cpPresenter.Presenter
{
    public class CPAlertsMgrController : xcBaseController 
    {
        CPAlertsMgrModel model;
        ICPAlertsMgrView view;

        public event EventHandler SetAuditSettings;

        /// <summary>
        /// Creates a fresh model for each controller and subscribes to the view's events at once,
        /// so handlers can run as soon as the view raises them.
        /// </summary>
        public CPAlertsMgrController(ICPAlertsMgrView view, xcAdminActionsCtrlr MasterCtrlr)
            : base(view, MasterCtrlr)
        {
            this.view = view;
            this.model = new CPAlertsMgrModel();

            this.SubscribeViewToEvents();
        }

        public CPAlertsMgrModel Model
        {
            get
            {
                return model;
            }
        }

        public string TaskName
        {
            get
            {
                // When no task name has been set, "SetCollection" is stored back into Properties,
                // so every later read returns the same value.
                if (Properties["TaskName"] == null)
                    Properties["TaskName"] = "SetCollection";
                return (string)Properties["TaskName"];
            }
        }

        /// <summary>
        /// Adds the messages from model.Data.Validate to model.Errors and reports validity as an
        /// empty error list. Errors are not cleared here, so messages added by an earlier call
        /// still make the result false.
        /// </summary>
        public bool IsValid()
        {
            List<string> res = model.Data.Validate();
            if (res != null && res.Count > 0)
            {
                model.Errors.AddRange(res);
            }
            return model.Errors.Count <= 0;
        }

        public List<string> GetErrors()
        {
            return model.Errors;
        }

        #region View events

        private void SubscribeViewToEvents()
        {
            view.Load += new EventHandler(this.OnViewLoad);            
            view.Reset += new EventHandler(OnViewReset);
            view.SelectionAfterLoad += new EventHandler(OnSelectionAfterLoad);
            view.ScheduleGetParmsXML += new EventHandler<ScheduleGetParmsXMLEventArgs>(OnScheduleGetParmsXML);
            view.ScheduleAfterLoad += new EventHandler(OnScheduleAfterLoad);
        }

        private void OnViewLoad(object sender, EventArgs e)
        {
            if (!view.IsPostBack)
            {
                this.LoadViewFromModel();
            }
        }

        /// <summary>
        /// Clears model.Data and both selection lists before reloading, so the view is rebuilt from
        /// LoadViewFromModel rather than keeping its previous choices.
        /// </summary>
        private void OnViewReset(object sender, EventArgs e)
        {
            this.model.Data = null;
            view.SelectedItemTypes = new List<string>();
            view.SelectedEventTypes = new List<string>();
            this.LoadViewFromModel();
        }

        private void OnSelectionAfterLoad(object sender, EventArgs e)
        {

        }

        private void OnScheduleGetParmsXML(object sender, ScheduleGetParmsXMLEventArgs e)
        {
            this.model.Data.Url = view.Url;
            this.model.Data.Users = view.Users;
            // Event type names are parsed back into xcAlertType values, and Enum.Parse throws on
            // any name that is not a member. The SiteAdded and SiteDeleted flags are appended
            // afterwards as their own event types.
            this.model.Data.EventTypes = view.SelectedEventTypes.Select(i => (xcAlertType)Enum.Parse(typeof(xcAlertType), i)).ToList();
            if (view.SiteAdded) this.model.Data.EventTypes.Add(xcAlertType.SiteAdd);
            if (view.SiteDeleted) this.model.Data.EventTypes.Add(xcAlertType.SiteDelete);
            this.model.Data.ItemTypes = view.SelectedItemTypes;
            // Short-circuit order matters here. Audit settings are applied only when the data is
            // valid and the run is scheduled. If either step fails, the method returns and the
            // view's schedule XML is left untouched.
            if (!this.IsValid() || (e.IsScheduled && !this.SetAuditSetting())) return;
            if (e.IsScheduled)
            {
                view.ScheduleParmXml = CoreCommon.SerializeObjectToXML(model.Data, typeof(xcCPAlertsMgrData));
                view.SelectionXML = view.SerializeSelection(view.Selection);
            }
        }

        private void OnScheduleAfterLoad(object sender, EventArgs e)
        {
            // On the first load of an existing schedule, the selected item and event types are
            // restored from model.Data. Enum values become strings through ToString, which mirrors
            // the Enum.Parse done when saving.
            if (!view.IsPostBack && view.ScheduleFormMaintMode == "Update")
            {
                this.LoadViewFromModel();
                view.SelectedItemTypes = this.model.Data.ItemTypes;
                view.SelectedEventTypes = this.model.Data.EventTypes.Select(i => i.ToString()).ToList();
            }
        }


        #endregion

        /// <summary>
        /// Returns true even when SetCollectionData yields null, in which case nothing is applied
        /// and no event is raised. Any exception is shown as the view's status and turned into
        /// false.
        /// </summary>
        bool SetAuditSetting()
        {
            try
            {
                CollectionData nodes = this.model.SetCollectionData();
                if (nodes != null)
                {
                    this.model.SetAuditSetting(MasterCtrlr.GetNewTaskID(), SPAccessA.GetUserName(), nodes, view.ViewGuid, view.RootType);
                    view.SetStatus(view.ActionStatus(nodes));
                    if (this.SetAuditSettings != null) SetAuditSettings(this, EventArgs.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                view.SetStatus(CoreCommon.GetExceptionString(ex));
                return false;
            }
        }

        #region Private Methods

        private void LoadViewFromModel()
        {
            string parmxml = view.ScheduleParmXml;
            if (!String.IsNullOrEmpty(parmxml))
            {
                xcCPAlertsMgrData alertsData = null;
                // Parameter XML that does not contain the type name xcCPAlertsMgrData is handled
                // by RestoreData. Otherwise it is deserialized directly as xcCPAlertsMgrData.
                if (!parmxml.Contains("xcCPAlertsMgrData"))
                {
                    alertsData = new xcCPAlertsMgrData();
                    alertsData.RestoreData(parmxml);                    
                }
                else
                    alertsData = CoreCommon.DeserializeXMLToObject<xcCPAlertsMgrData>(parmxml);
                model.Data = alertsData;
            }
            view.SiteAdded = model.Data.EventTypes.Contains(xcAlertType.SiteAdd);
            view.SiteDeleted = model.Data.EventTypes.Contains(xcAlertType.SiteDelete);
            // A null user list is shown as an empty list.
            view.Users = model.Data.Users != null ? model.Data.Users : new List<CPUserEntity>();
            view.Url = model.Data.Url;
            view.SetEventTypes(model.GetEventTypes());
            view.SetItemTypes(model.GetItemTypes(Thread.CurrentThread.CurrentCulture.Name));
            // The master controller's selection is pushed into the view only on the first load in
            // Update mode.
            if (!view.IsPostBack && view.ScheduleFormMaintMode == "Update")
            {
                view.RefreshSelection(MasterCtrlr.Selection);
            }
        }

        #endregion
    }
}
