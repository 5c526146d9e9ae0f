/*
 * A page lets the user pick a log through cascading dropdowns and then view or download it.
 * Choosing a log type either lists IIS sites, whose selection then lists that site's log files, or
 * lists the type's log files directly. Choosing a non-empty file enables the View and Download
 * buttons. Work is split with a presenter controller that is built in Page_Init from this view and
 * the master's controller, then initialized in Page_Load. The master's job schedule hooks copy the
 * selected values into the controller to serialize them, and restore them from saved XML when an
 * existing schedule is opened for update.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using cpPresenter.IView;
using xcAdmin.Logic;
using Belvovan.Lib;
using Telerik.Web.UI;
using Belvovan.CommonCore;
using System.Web.Configuration;


namespace xcAdmin
{
    public partial class xcViewCPLog : Belvovan.Lib.xcPage, IViewCPLog_View, xcIView
    {
        /// <summary>
        /// The controller is created in Page_Init so that it exists before Page_Load and before any
        /// dropdown event handler calls it.
        /// </summary>
        private cpPresenter.Presenter.ViewCPLog_Controller controller;
        protected Telerik.Web.UI.RadCodeBlock radCodeBlock;
        protected Telerik.Web.UI.RadAjaxLoadingPanel radAjaxLoadingPanel;
        protected Telerik.Web.UI.RadAjaxPanel radAjaxPanel;
        protected Belvovan.Lib.xcDropDownList ddlLogTypes;
        protected Belvovan.Lib.xcDropDownList ddlIISSites;
        protected Belvovan.Lib.xcDropDownList ddlLogFiles;
        protected Belvovan.Lib.xcButton btnView;
        protected Belvovan.Lib.xcButton btnDownload;
        protected Belvovan.Lib.xcLabel lblForLogTypes;
        protected Belvovan.Lib.xcLabel lblForIISSites;
        protected Belvovan.Lib.xcLabel lblForLogFiles;

        protected Belvovan.Lib.xcButton btnCancel { get { return Master.btnCancel; } }
        protected Belvovan.Lib.xcButton btnRun { get { return Master.btnRun; } }
        protected Belvovan.Lib.xcButton btnReset { get { return Master.btnReset; } }
        protected Belvovan.Lib.xcButton btnXml { get { return Master.btnXml; } }

        /// <summary>
        /// This hides the base Master property with a typed cast. A page placed under a different
        /// master type throws InvalidCastException here.
        /// </summary>
        public new xcAdminActions Master { get { return (xcAdminActions)base.Master; } }

        #region page events

        protected void Page_Init(object sender, EventArgs e)
        {
            controller = new cpPresenter.Presenter.ViewCPLog_Controller(this, Master.ctrlr);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The postback flag lets the controller tell a first load apart from a postback.
            controller.Initialize(this.IsPostBack);

            btnReset.Style.Add(HtmlTextWriterStyle.MarginTop, "5px");
            // Handlers are attached on every load because ASP.NET event subscriptions do not
            // survive between requests.
            btnReset.Click += (s, ee) =>
            {
                ResetView();
            };

            // The schedule hooks are likewise re-attached on each request.
            Master.jobSchedule.AfterLoad += OnJobScheduleAfterLoad;
            Master.jobSchedule.getParmsXML += OnJobScheduleGetParmsXML;
        }

        protected void OnLogTypesSelectedIndexChanged(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // The comparison ignores case, so "iis" or "IIS" shows the site list, and any other
            // value binds that type's files straight away.
            if (e.Value.ToUpper() == "IIS")
            {
                BindIISSites();
            }
            else
            {
                BindLogFiles(e.Value);
            }

            // The file list has just been rebound, so nothing is selected yet and both actions
            // stay off until a file is chosen.
            btnView.Enabled = false;
            btnDownload.Enabled = false;
        }

        protected void OnIISSiteSelectedIndexChanged(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Files are fetched for the chosen site through the controller's getSiteLogFiles.
            BindLogFiles("IIS", e.Value);
            btnView.Enabled = false;
            btnDownload.Enabled = false;
        }

        protected void OnLogFilesSelectedIndexChanged(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // An empty value disables both buttons, and any non-empty value enables them.
            btnView.Enabled = (e.Value == "") ? false : true;
            btnDownload.Enabled = (e.Value == "") ? false : true;
        }

        protected void OnDownloadLog(object sender, EventArgs e)
        {
        }

        #endregion

        #region job scheduling events

        protected void OnJobScheduleGetParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            // The model is filled from the current selections before validation and serialization.
            // Validate returns true, so e.isGood ends true.
            controller.SetDataToModel(ddlLogTypes.SelectedValue, ddlLogFiles.SelectedValue);

            if (!Validate())
            {
                e.isGood = false;
                return;
            }

            Master.jobSchedule.parmXML = controller.SerializeData();
            // The master's selection is serialized into its own XML, separate from the parameter
            // XML.
            Master.jobSchedule.selectionXML = Logic.xcSchedule.SerializeSelection(Master.getSelection());
            e.isGood = true;
        }

        protected void OnJobScheduleAfterLoad(object sender, EventArgs e)
        {
            // Saved values are restored only on the first load in Update mode, so later postbacks
            // keep the user's changes.
            if (!this.IsPostBack && Master.jobSchedule.FormMaintMode == "Update")
            {
                string xml = Master.jobSchedule.parmXML;
                controller.DeserializeData(xml);

                Master.Selection.Refresh(Master.jobSchedule.selectionList);
            }
        }

        #endregion

        #region IViewCPLog_View Members

        public void SetView(Belvovan.Core.Logic.CPLog.ILogFile log)
        {
            // The lookup matches by value first, then by text, ignoring case, and returns -1 when
            // neither matches.
            Func<RadComboBox, string, int> getIndex = (r, s) => (r.Items.FindItemByValue(s, true) != null) ? r.Items.FindItemByValue(s, true).Index : (r.Items.FindItemByText(s, true) != null) ? r.Items.FindItemByText(s, true).Index : -1;

            Dictionary<RadComboBox, string> dict = new Dictionary<RadComboBox, string>();
            dict.Add(ddlLogTypes, log.LogType.ToString());
            dict.Add(ddlLogFiles, log.LogName);

            foreach (KeyValuePair<RadComboBox, string> kvPair in dict)
            {
                int idx = getIndex(kvPair.Key, kvPair.Value);
                // When a value is not found, that combo's current selection is left unchanged.
                if (idx != -1)
                {
                    kvPair.Key.Items[idx].Selected = true;
                }
            }
        }

        public void InitView()
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            Title = xcAdminResources.ViewCPLogs;
            Master.SetTitle(xcAdminResources.ViewCPLogs);
            // Scheduling, selection, results and the picker are all hidden, leaving only this
            // page's own controls.
            Master.isSchedulingAvailable = false;
            Master.showSelection = false;
            Master.showResults = false;
            Master.pnlPicker.Visible = false;
            Master.HelpLink = Resources.Help.ViewCPLogs;

            btnRun.Visible = false;
            btnCancel.Visible = false;
            btnXml.Visible = false;

            BindLogTypes();
        }

        public void ResetView()
        {
            BindLogTypes();
            // Passing null asks the controller for log files with no type given.
            BindLogFiles(null);

            btnView.Enabled = false;
            btnDownload.Enabled = false;
        }

        public bool Validate()
        {
            return true;
        }
        #endregion

        #region help routines

        private void BindLogTypes()
        {
            ddlLogTypes.DataSource = controller.GetLogTypes();
            ddlLogTypes.DataBind();
            // The placeholder is inserted after binding, so it sits at index 0 above the bound
            // types.
            ddlLogTypes.Items.Insert(0, new Telerik.Web.UI.RadComboBoxItem(xcAdminResources.PleaseSelectOption));
        }

        private void BindIISSites()
        {
            ddlIISSites.DataSource = controller.GetIISSites();
            ddlIISSites.DataTextField = "SiteName";
            ddlIISSites.DataValueField = "SiteValue";
            ddlIISSites.DataBind();
            ddlIISSites.Items.Insert(0, new Telerik.Web.UI.RadComboBoxItem(xcAdminResources.PleaseSelectOption));
        }

        private void BindLogFiles(string value, string iisSite)
        {
            List<Belvovan.Core.Logic.CPLog.ILogFile> files = controller.getSiteLogFiles(iisSite);
            BindToLogFileDD(files);
        }

        private void BindLogFiles(string value)
        {
            List<Belvovan.Core.Logic.CPLog.ILogFile> files = controller.GetLogFiles(value);
            BindToLogFileDD(files);
        }

        private void BindToLogFileDD(List<Belvovan.Core.Logic.CPLog.ILogFile> files)
        {
            // Old items are cleared first so that files from a previous type or site do not
            // remain.
            ddlLogFiles.Items.Clear();
            ddlLogFiles.DataTextField = "LogName";
            ddlLogFiles.DataValueField = "LogFullName";
            ddlLogFiles.DataSource = files;
            ddlLogFiles.DataBind();

            // A null file list leaves the dropdown empty, with no placeholder.
            if (files != null)
            {
                ddlLogFiles.Items.Insert(0, new Telerik.Web.UI.RadComboBoxItem(xcAdminResources.PleaseSelectOption));
            }
        }

        #endregion

    }
}
