using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using xcAdmin.Logic;
using cpPresenter;
using cpPresenter.Presenter;
using cpPresenter.IView;
using galsaRio.Logic;
using System.Data;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Telerik.Web.UI;
using Belvovan.SPAccessCore;


namespace xcAdmin
{
    public partial class ScheduleTasks : System.Web.UI.UserControl, IScheduleTasksView, xcIView
    {
        #region Members
        
        //Holds the scheduled tasks got from the event raised
        private DataTable scheduledTasks;

        //Presenter object
        private xcScheduleTasksCtrl ctrl;

        #endregion

        #region Event Handlers

        protected void editTask_Click(object sender, EventArgs e)
        {
        }

        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            ReloadGrid();
        }

        /// <summary>
        /// Adds the edit link to each row of the grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = e.Item as GridDataItem;

                DataRowView myrow = (DataRowView)(item.DataItem);

                // Retrieve link string to append to link url.
                string linkurl = item["linkstring"].Text.ToString();

                // Creates a HyperLink
                HyperLink hl = new HyperLink();

                // Sets intial values
                hl.ID = e.Item.ItemIndex.ToString();
                hl.EnableViewState = true;
                hl.Target = "_blank";

                try
                {
                    //adds hyperlink control to datagrid
                    item["linkstring"].Controls.Add(hl);

                    // With the client object model the icon is resolved relative to this page;
                    // otherwise it is taken from the base URL's _layouts folder.
                    if (SPAccessC.isClientOM)
                    {
                        hl.ImageUrl = "../images/edit.gif";
                    }
                    else
                    {
                        hl.ImageUrl = Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.GetCPBaseURL() + "/_layouts/images/edit.gif";
                    }

                    //Sets the link address
                    string taskPath = myrow.Row["Path"].ToString();
                    // The link is built from the Path column without encoding, so a path
                    // containing characters such as '&' or '#' would change the query string.
                    hl.NavigateUrl = CPBaseUrl + "/_layouts/belvovan/xcTaskMonitor.aspx?TASK=" + taskPath;

                    //Sets the link ToolTip
                    hl.ToolTip = xcAdminResources.EditSchedule;

                    //Remove the text
                    ((HyperLink)e.Item.Cells[2].Controls[0]).Text = "";
                }
                catch (Exception)
                {
                    //avoid the control to break.
                }
            }
        }

        protected void RadGrid1_PreRender(object sender, EventArgs e)
        {
        }
        #endregion

        #region methods
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            //Shold always been called here to allow inherited presenters to work right
            ctrl = new xcScheduleTasksCtrl(this, this.UniqueID);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            //Initializes controller with the session id.
            ctrl.InitController(ParentPage.SessionId);

            // Loading and binding happen only on the first request; refresh clicks rebind through
            // ReloadGrid.
            if (!IsPostBack)
            {
                //Retrieve the task.
                RetrieveScheduledTasks();
                BindData();
            }

            // Register the refresh button
            this.btnRefresh.Click += new EventHandler(btnRefresh_Click);
        }

        /// <summary>
        /// Binds data to the grid
        /// </summary>
        private void BindData()
        {
            RadGrid1.DataSource = ScheduledTasks;
            // Path is made the key so each task in the grid is identified by its path; duplicate
            // paths would throw here.
            ScheduledTasks.PrimaryKey = new DataColumn[] { ScheduledTasks.Columns["Path"] };
            RadGrid1.DataBind();
        }

        /// <summary>
        /// Ask for the scheduled tasks placing an event
        /// </summary>
        private void RetrieveScheduledTasks()
        {
            if (LoadScheduledTasks != null)
            {
                LoadScheduledTasks(null, new EventArgs());
            }
        }
        #endregion methods

        #region properties

        /// <summary>
        /// property for retrieving the parent page in the IView interface
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public xcPage ParentPage
        {
            get
            {
                return this.Page as xcPage;
            }
        }

        /// <summary>
        /// Event handled by the presenter to load the scheduled tasks
        /// </summary>
        public event EventHandler LoadScheduledTasks;

        /// <summary>
        /// Reload the scheduled tasks and rebind the grid.
        /// </summary>
        public void ReloadGrid()
        {
            RetrieveScheduledTasks();
            BindData();

            // The grid sits in an update panel, so it must be refreshed explicitly after a partial
            // postback rebinds it.
            updSched.Update();
        }

        /// <summary>
        /// Set or Get the scheduled tasks to manage
        /// </summary>
        public DataTable ScheduledTasks
        {
            get { return scheduledTasks; }
            set
            {
                scheduledTasks = value;
            }
        }

        /// <summary>
        /// Dictionary of properties.
        /// </summary>
        public PropertyDict Properties
        {
            get { return ParentPage.Properties; }
            set { }
        }

        /// <summary>
        /// Session information
        /// </summary>
        public string SessionId
        {
            get
            {
                return ParentPage.SessionId;
            }
        }

        /// <summary>
        /// list of messages passed to ParentPage.AlertMsgs
        /// </summary>
        public List<string> AlertMsgs
        {
            get
            {
                return ParentPage.AlertMsgs;
            }
            set
            {
                (Page as xcPage).AlertMsgs = value;
            }
        }

        /// <summary>
        /// Whether to show selection or not.
        /// </summary>
        public bool ShowSelectionOnError
        {
            get
            {
                return ParentPage.ShowSelectionOnError;
            }
            set
            {
                (Page as xcPage).ShowSelectionOnError = value;
            }
        }
        /// <summary>
        /// Property to manipulate the controls related with the Base Url.
        /// </summary>
        public string CPBaseUrl
        {
            get
            {
                if (Properties["CPBaseUrl"] == null)
                {
                    try
                    {
                        String strBaseUrl = Request.Url.AbsoluteUri;
                        String strpathandquery = Request.Url.PathAndQuery;
                        int nIndex = strBaseUrl.IndexOf(strpathandquery);
                        Properties["CPBaseUrl"] = strBaseUrl.Substring(0, nIndex);
                    }
                    catch (Exception)
                    {
                        // On any failure the empty string is cached, so links then become relative
                        // to the site root and the computation is not retried.
                        Properties["CPBaseUrl"] = "";
                    }
                }

                return (string)Properties["CPBaseUrl"];
            }
            set
            {
                Properties["CPBaseUrl"] = value;
            }
        }
        #endregion properties
    }
}
