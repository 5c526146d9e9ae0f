/*
 * Master page that acts as the view for an xcAdminTabsCtrlr presenter, which Page_Init creates
 * before anything reads the task ID, start time or timer state through it. Most view settings live
 * in the hosting xcPage's Properties dictionary, where each getter writes its default on first
 * read. A postback that finds that dictionary empty is treated as an expired page. On postbacks
 * the master timer's tick runs the presenter's task checks. FinalizeTask raises TaskCompleted,
 * stops the timer and refreshes the status panel, and the SetStatus overloads format status text
 * for the status bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls.Expressions;

using Belvovan.Lib;
using Belvovan.CommonCore;

namespace xcAdmin
{
	public partial class xcAdminTabs : System.Web.UI.MasterPage,
		cpPresenter.IView.IAdminTabsView,
		Belvovan.CommonCore.xcIView
	{
        public bool NOMF = false;

        public bool GenericallyValidated = true;

        /// <summary>
        /// Raised only from FinalizeTask, with a null sender.
        /// </summary>
        public event TaskDelegate TaskCompleted;
        public delegate void TaskDelegate(object sender, TaskCompeleteEventArgs e);

        #region IAdminTabsView members
        #region Members to satisfy interface

        /// <summary>
        /// Valid only after Page_Init has created ctrlr.
        /// </summary>
        public DateTime dtStarted                   { get { return ctrlr.dtStarted; } }


        public System.Web.UI.UpdatePanel UpdateHeader { get { return updHeader; } }
        public System.Web.UI.UpdatePanel UpdateTimer { get { return updTimer; } }
        public System.Web.UI.Timer TimerMaster { get { return TimerMaster1; } }

        public Telerik.Web.UI.RadPane NavPanelOne { get { return rpNavOne; } }
        public Telerik.Web.UI.RadSplitBar NavTwoSplitBar { get { return rsbNavTwo; } }


        /// <summary>
        /// The master must host an xcPage, otherwise this cast and every Properties-based member
        /// throw.
        /// </summary>
        public xcPage xcPageMaster { get { return (xcPage)this.Page; } }

        public galsaRio.Logic.PropertyDict Properties
        {
            get { return ((xcPage)this.Page).Properties; }
            set { ((xcPage)this.Page).Properties = value; }
        }

        /// <summary>
        /// Always null, so callers of the interface must handle a missing literal.
        /// </summary>
        public System.Web.UI.WebControls.Literal ResultsLiteral
        {
            get { return null; }
        }

        public string ButtonCellWidth
        {
            get {
                // The first read stores "45px", and later reads return the stored value. Setting
                // null restores the default on the next read.
                if (Properties["ButtonCellWidth"] == null)
                    Properties["ButtonCellWidth"] = "45px";
                return (string)Properties["ButtonCellWidth"]; 
            }
            set { Properties["ButtonCellWidth"] = value;  }
        }

        public string ButtonCellHeight
        {
            get
            {
                if (Properties["ButtonCellHeight"] == null)
                    Properties["ButtonCellHeight"] = "22px";
                return (string)Properties["ButtonCellHeight"];
            }
            set { Properties["ButtonCellHeight"] = value; }
        }

        public bool isSchedulingAvailable
        {
            get
            {
                if (Properties["isSchedulingAvailable"] == null)
                    Properties["isSchedulingAvailable"] = false;
                // The stored value must be a bool, because anything else put under this key makes
                // the cast throw.
                return (bool)Properties["isSchedulingAvailable"];
            }
            set { Properties["isSchedulingAvailable"] = value; }
        }


        public bool isDryRunVisible
        {
            get
            {
                if (Properties["isDryRunVisible"] == null)
                    Properties["isDryRunVisible"] = false;
                return (bool)Properties["isDryRunVisible"];
            }
            set { Properties["isDryRunVisible"] = value; }
        }

        public bool isDryRunClicked
        {
            get
            {
                if (Properties["isDryRunClicked"] == null)
                    Properties["isDryRunClicked"] = false;
                return (bool)Properties["isDryRunClicked"];
            }
            set { Properties["isDryRunClicked"] = value; }
        }

        public bool enforcePolicy
        {
            get
            {
                if (Properties["enforcePolicy"] == null)
                    Properties["enforcePolicy"] = false;
                return (bool)Properties["enforcePolicy"];
            }
            set { Properties["enforcePolicy"] = value; }
        }

        public bool enforcePolicySync
        {
            get
            {
                if (Properties["enforcePolicySync"] == null)
                    Properties["enforcePolicySync"] = false;
                return (bool)Properties["enforcePolicySync"];
            }
            set { Properties["enforcePolicySync"] = value; }
        }

        public string TaskID { get { return ctrlr.TaskID; } set { ctrlr.TaskID = value; } }
        public string GetNewTaskID() { return ctrlr.GetNewTaskID(); }

        public bool runTimer
        {
            get
            {
                if (Properties["runTimer"] == null)
                    Properties["runTimer"] = false;
                return (bool)Properties["runTimer"];
            }
            set { Properties["runTimer"] = value; }
        }

        public bool canCancel
        {
            get
            {
                if (Properties["canCancel"] == null)
                    Properties["canCancel"] = false;
                return (bool)Properties["canCancel"];
            }
            set { Properties["canCancel"] = value; }
        }

        /// <summary>
        /// Evaluated on every read rather than stored in Properties.
        /// </summary>
        public bool canRunAsync
        {
            get
            {
                return Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.canRunAsync();
            }
        }

        private string helpLink = "";
        public string HelpLink { get { return helpLink; } set { helpLink = value; } }

        private string helpLinkResults = "";
        public string HelpLinkResults { get { return helpLinkResults; } set { helpLinkResults = value; } }
        #endregion


		#region Members with unique implementation
        /// <summary>
        /// Controller for this view, created in Page_Init.
        /// </summary>
        public cpPresenter.Presenter.xcAdminTabsCtrlr ctrlr { get; set; }

        #region Members from BASE CLASS
        //Values that control page elements
        /// <summary>
        /// Session identifier of the page.
        /// </summary>
        public string SessionId { get { return xcPageMaster.SessionId; } }
        /// <summary>
        /// Base culture for globalization
        /// </summary>
        public string BaseCulture { get; set; }
        //Control messages for display
        public List<string> AlertMsgs 
        {
            get { return xcPageMaster.AlertMsgs; } 
            set { xcPageMaster.AlertMsgs = value; } 
        }
        
        public bool ShowSelectionOnError
        {
            get { return xcPageMaster.ShowSelectionOnError; }
            set { xcPageMaster.ShowSelectionOnError = value; }
        }
        #endregion Members from BASE CLASS
        #endregion Members with unique implementation

        #endregion IAdminTabsView members


        #region Members NOT in the interface

        /// <summary>
        /// Currently logged on user name.
        /// </summary>
        public string CurrrentLoggedInUser
        {
            get { return lblLoggedInUser.Text; }
            set { lblLoggedInUser.Text = value; }
        }
        /// <summary>
        /// Breadcrum header.
        /// </summary>
        public string BreadCrumHeader
        {
            get { return labelTitle.Text; }
            // The header update panel is asked to re-render so that the new title appears during a
            // partial postback.
            set { labelTitle.Text = value; updActionHeader.Update(); }
        }
        /// <summary>
        /// Sets visiblity of the maintain selection help link available on the page
        /// </summary>
        public bool ShowMaintainSelectionHelp
        {
            get { return lnkHelpMaintSelections.Visible; }
            set { lnkHelpMaintSelections.Visible = value; }
        }
        #endregion Members NOT in the interface


        #region Event Handlers
        protected override void OnPreRender(EventArgs e)
        {

            base.OnPreRender(e);

        }


        protected void Page_Init(object sender, System.EventArgs e)
		{


            // Stored as the numeric LCID text, for example "1033" for an en-US UI culture.
            BaseCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID.ToString();
            ctrlr = new cpPresenter.Presenter.xcAdminTabsCtrlr(this);

			// The SharePoint FormDigest control is added only when this flag is false.
			if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
			{
				Microsoft.SharePoint.WebControls.FormDigest fd = new Microsoft.SharePoint.WebControls.FormDigest();
				FormDigestHolder.Controls.Add(fd);
			}
		}


		protected void Page_Load(object sender, System.EventArgs e)
		{
            xcAdmin.Logic.MenuCommon.GetServerTimeOut(this.Page);
            
            if (IsPostBack)
            {

                // An empty or null property dictionary on postback means the page state is gone,
                // so the request stops with the expired-page message.
                if (Properties == null || Properties.Count == 0)
                    throw new ControlPointException(Belvovan.CommonCore.xcAdminResources.YourPageisExpired);
            }

			if (!IsPostBack)
			{
                //Wire up help to point to the top most help file
                if ( HelpLinkResults=="")
                    HelpLinkResults = Resources.Help.ResultsA;

                this.lnkHelpMaintSelections.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.TabManageReusableSelection + "');";
                // The first request returns here, so the tick handler is wired only on postbacks.
                // Wiring it during Load is early enough for ASP.NET to deliver this request's tick
                // event.
                return;
            }

            this.TimerMaster.Tick += new EventHandler<EventArgs>(TimerMaster_Tick);

        }
        #endregion Event Handlers


        #region IProtoAdminTabs Methods
        protected void btnDryRun_Click(object sender, System.EventArgs e)
        {
                // Stored in Properties rather than a field, so the flag is read through the page's
                // dictionary like the other view settings.
                isDryRunClicked = true;
        }

        #region Timer delegate and related methods
        protected void TimerMaster_Tick(object sender, EventArgs e)
        {
            TimerChecks(true);
        }
        //Call from master timer function that can update the status of storing event log items
        /// <summary>
        /// Checks task status and manages timer calls.
        /// </summary>
        /// <param name="showrunResults">True to show run results</param>
        /// <returns>True if running, false otherwise</returns>
        public bool TimerChecks(bool showrunResults)
		{
			// The cancel flag is discarded. The overload below passes it on to the caller.
			bool isCancelled;
            return ctrlr.TimerChecks(showrunResults, out isCancelled, Request.Url);
		}

		public bool TimerChecks(bool showrunResults, out bool isCancelled)
		{
            return ctrlr.TimerChecks(showrunResults, out isCancelled, Request.Url);
		}

        public void FinalizeTask(bool showrunResults, string status)
        {
            if (TaskCompleted != null)
            {
                // Handlers receive a null sender, so they must take the status and results flag
                // from the event arguments.
                TaskCompleted.Invoke(null, new TaskCompeleteEventArgs(status, showrunResults));
            }
            // Stopping the timer ends further tick postbacks, so TimerChecks is no longer called
            // for this task.
            TimerMaster.Enabled = false;
            updStatus.Update();
        }
        #endregion Timer delegate and related methods

        // Used to override the update panel and the sequence of the UI update. Not to be called directly; the framework handles it.
		public void updP1()
		{
			UpdateHeader.Update();
		}
		#endregion IProtoAdminTabs Methods

        #region Status Bar
        /// <summary>
        /// Sets the status of the task with the current timestamp.
        /// </summary>
        /// <param name="title">Title of the status message.</param>
		public void SetStatus(string title)
		{
            lblStatus.Text = title;
			updStatus.Update();
		}
		/// <summary>
		/// Sets the status of the task with a TimeSpan expression.
		/// </summary>
		/// <param name="status">Status to set.</param>
		/// <param name="tsTimeElapsed">The elapsed time for the task to set.</param>
		public void SetStatus(string status, TimeSpan tsTimeElapsed)
		{
			// Drops the fractional seconds. For example, 1 day 2:03:04.567 is shown as "1.02:03:04
			// - status".
			TimeSpan tsWholeSeconds = new TimeSpan(tsTimeElapsed.Days, tsTimeElapsed.Hours, tsTimeElapsed.Minutes, tsTimeElapsed.Seconds);
			SetStatus(tsWholeSeconds + " - " + status);
		}
		/// <summary>
		/// Sets the status of the task with a DateTime expression.
		/// </summary>
		/// <param name="status">Status to set.</param>
		/// <param name="dtDateTime">The elapsed DateTime to set.</param>
		public void SetStatus(string status, DateTime dtDateTime)
		{
			// The date uses DateTime's default formatting for the current culture.
			SetStatus(dtDateTime + ": " + status);
		}
		#endregion Status Bar

		#region Platform Management
		public bool CheckForOtherFarm(galsaRio.Logic.PTTreeNode nd)
		{
                // Compares the node's farm ID with the local farm's ID.
                bool isOtherFarm = (nd.FARMGUID != Belvovan.SPAccessAdmin.SPAccessA.GetFarm().Id);
                if (isOtherFarm)
				{
					// Any failure while setting the status is swallowed, so the comparison result
					// is still returned.
					try
					{
						SetStatus(Belvovan.CommonCore.xcAdminResources.CurrentNOMF);
					}
					catch
					{
					}
				}
				return isOtherFarm;
		}
		#endregion Platform Management
    }


    #region Support Classes
    /// <summary>
    /// Carries the final task status and whether to show results to TaskCompleted handlers.
    /// </summary>
    public class TaskCompeleteEventArgs : EventArgs
    {
        public string taskstatus;
        public bool showtaskresults;
        public TaskCompeleteEventArgs(string TaskStatus, bool ShowTaskResults)
        {
            this.taskstatus = TaskStatus;
            this.showtaskresults = ShowTaskResults;
        }

    }
    #endregion Support Classes
}
