/*
 * Code-behind for an admin page that reports anomalous audit activity as summary tiles (total
 * events, high-risk events, distinct users, risk score), a user/date filter and a results grid.
 * Page_Init creates the controller with this page as its view, and Page_Load has it initialize the
 * view on every request. A filter button or tile click runs FilterAuditInfo, which stores its
 * result on the controller as TheFilterAuditRecords. The grid's NeedDataSource, paging and sorting
 * handlers then rebind from that shared table, so the filtered set stays in place until the next
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Web.Script.Services;

using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPObjects;




using cpPresenter;
using cpPresenter.Presenter;
using cpPresenter.IView;

using Telerik.Web.UI;
using galsaRio.Logic;

namespace xcAdmin
{
    // DO NOT CHANGE the base class!!!
    public class xcAnomolusActivity : xcPage, IAnomalousActivityView, xcIView
    {
        #region Member Variables

        protected xcAdminAction myMaster { get { return Master; } }    // This page's master page

        /// <summary>
        /// Created fresh on each request in Page_Init, so it is ready before Page_Load and before
        /// any control event uses it.
        /// </summary>
        private cpPresenter.Presenter.xcAnomalousActivityCtrlr ctrlr;

        /// <summary>
        /// Assigned in Page_Load; the button branch of FilterAuditInfo depends on it, which works
        /// because postback control events are raised after Load.
        /// </summary>
        IxcPeopleEditor objEditor;

        #endregion

        #region Controls

        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected System.Web.UI.UpdatePanel updMain;
        protected Telerik.Web.UI.RadTileList RadTileList1;
        protected System.Web.UI.WebControls.Literal lblTotalEventsTitle;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblTotalEvents;
        protected System.Web.UI.WebControls.Literal lblHighRiskEventsTitle;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblHighRiskEvents;
        protected System.Web.UI.WebControls.Literal lblNumberOfUsersTitle;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblNumberOfUsers;
        protected System.Web.UI.WebControls.Literal lblRiskScoreTitle;
        protected System.Web.UI.UpdatePanel updRiskScore;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRiskScore;
        protected Belvovan.Lib.xcLabel lblUserFilter;
        protected PeopleEditorControl ctrlPeopleEditor;
        protected Belvovan.Lib.xcLabel lblStartDate;
        protected Belvovan.Lib.xcDatePicker dtStartDate;
        protected Belvovan.Lib.xcLabel lblEndDate;
        protected Belvovan.Lib.xcDatePicker dtEndDate;
        protected Belvovan.Lib.xcButton btnRefresh;
        protected System.Web.UI.UpdatePanel updgrd;
        protected Belvovan.Lib.xcGrid grdActivityList;
        protected Belvovan.Lib.xcLabel lblNoResultDisplay;

        #endregion

        #region Local Support Methods


        // Display an error message
        private void DisplayError(string message)
        {
        }

        // Display an error message from an Exception
        private void DisplayError(Exception ex)
        {
            List<string> errors = new List<string>();
            errors.Add("<b>Control Point Errors</b>");
            errors.Add(ex.Message);
        }

        #endregion

        #region Events

        // master page init event
        protected void Page_Init(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.InitializeApplicationOnBegin();

            // The page passes itself as the view, which lets the controller work through the
            // IAnomalousActivityView members below.
            ctrlr = new xcAnomalousActivityCtrlr(this);
           
        }

        // master page load event
        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this, true);


            try
            {
                // Whether this request is a postback is passed through, so the controller can act
                // differently on first load and on later requests.
                ctrlr.InitializeView(this.Page.IsPostBack);

                // Event wiring is not kept between requests, so the click handler is attached on
                // every load, before the postback event phase raises it.
                btnRefresh.Click += new System.EventHandler(btnRefresh_Click);
                // set the people editor 
                objEditor = ctrlPeopleEditor.pplEditor;
                // Allowing an empty selection lets Refresh run with no users chosen; the empty
                // string then splits to one blank entry that FilterAuditInfo removes.
                objEditor.SetAllowEmpty(true);

            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        protected void btnRefresh_Click(object sender, EventArgs args)
        {
            FilterAuditInfo(sender);
        }

        protected void RadTileList1_TileClick(object sender, TileListEventArgs e)
        {
            // The fourth tile only shows the risk score, so clicking it does not refilter the
            // grid.
            if (e.Tile.Name != "ContentTemplateTile4")
            {
                FilterAuditInfo(e.Tile);
            }
        }

        /// <summary>
        /// The type of sender picks the source of the data: a button applies the user/date filter,
        /// and a tile is matched by name. Any other sender leaves dt as an empty table.
        /// </summary>
        protected void FilterAuditInfo(Object sender)
        {
            DataTable dt = new DataTable();

            bool display = true;

            if (sender is Belvovan.Lib.xcButton) // button click
            {
                // The editor returns names joined by semicolons, e.g. "a;;b" splits to
                // ["a","","b"].
                List<string> userlist = objEditor.GetUsers(false).Split(new char[] { ';' }).ToList();
                // DateTime.MinValue is 0001-01-01, so adding 1899 years gives 1900-01-01 as the
                // open start. The default end is midnight at the start of tomorrow, which lies
                // past every time logged today.
                DateTime StartDate = DateTime.MinValue.AddYears(1899), endDate = DateTime.Today.AddDays(1);


                if (dtStartDate.SelectedDate.HasValue)
                {
                    StartDate = dtStartDate.SelectedDate.Value;
                }

                if (dtEndDate.SelectedDate.HasValue)
                {
                    endDate = dtEndDate.SelectedDate.Value;
                }

                // remove blank names from the list
                if (userlist != null)
                {
                    if (userlist.Count > 0)
                    {
                        // Blank entries are dropped, so ["a","","b"] becomes ["a","b"] and an
                        // empty selection becomes an empty list.
                        userlist.RemoveAll(x => String.IsNullOrEmpty(x));
                    }
                }

                // The filter always starts from the full TheAuditRecords, not the last filtered
                // set, so successive filters do not stack.
                dt = ctrlr.FilterAuditsByUserAndOrDate(ctrlr.TheAuditRecords, userlist, StartDate, endDate);
            }

            if (sender is Telerik.Web.UI.RadBaseTile)
            {
                switch (((Telerik.Web.UI.RadBaseTile)(sender)).Name)
                {
                    case "ContentTemplateTile1": // total events
                        {
                            dt = ctrlr.TheAuditRecords; ;
                            break;
                        }
                    case "ContentTemplateTile2": // high risk events
                        {
                            // Severity values 3 and 6 are the ones counted as high risk here.
                            dt = ctrlr.FilterAuditsBySeverity(ctrlr.TheAuditRecords, new List<int> { 3, 6 }); // filter by high risk
                            break;
                        }
                    case "ContentTemplateTile3": // number of users
                        {
                            dt = ctrlr.FilterAuditsByUniqueUsers(ctrlr.TheAuditRecords);
                            // The distinct-users view turns off the per-event columns below.
                            display = false;

                            break;
                        }
                }
            }

            // Columns 0 and 4–7 follow display, column 3 is hidden in every case, and columns 1
            // and 2 are left as they are.
            grdActivityList.Columns[0].Display = display;
            grdActivityList.Columns[3].Display = false;
            grdActivityList.Columns[4].Display = display;
            grdActivityList.Columns[5].Display = display;
            grdActivityList.Columns[6].Display = display;
            grdActivityList.Columns[7].Display = display;
            // Datatable is filled out. 
            ctrlr.TheFilterAuditRecords = dt;
            grdActivityList.DataSource = ctrlr.TheFilterAuditRecords;
            grdActivityList.DataBind();

            // Any score above 999,999,999 is replaced by fixed text. Otherwise it is formatted to
            // two decimals, e.g. 12.5 shows as "12.50"; dt and TheFilterAuditRecords are the same
            // table at this point.
            if (ctrlr.CalculateRiskScore(dt) > 999999999.00) // i.e. 999 Million
            {
                lblRiskScore.InnerText = "< 999 Million";
            }
            else
            {
                // calculate the new risk score 
                lblRiskScore.InnerText = String.Format("{0:0.00}", ctrlr.CalculateRiskScore(ctrlr.TheFilterAuditRecords));
            }

            // Both panels are refreshed so the partial postback redraws the score and the grid
            // together.
            updRiskScore.Update();
            updgrd.Update();
        }


        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            string param = e.Argument;
        }

        #endregion

        #region IAnomalousActivityView Members

        /// <summary>
        /// Sets the page title and help, then fills each tile's label from the controller's totals.
        /// The risk-score tile uses all audit records, not a filtered set.
        /// </summary>
        public void InitControls()
        {
            // Page Title
            this.Title = xcAdminResources.SentinentalReport;
            this.Master.SetTitle(this.Title);
            this.Master.SetHelp(Resources.Help.SentinelReport);

            foreach (RadBaseTile baseTile in RadTileList1.GetAllTiles())
            {
                switch (baseTile.Name)
                {
                    case "ContentTemplateTile1": // total events
                        {
                            lblTotalEvents.InnerText = ctrlr.TotalAuditRecords.ToString();
                            break;
                        }
                    case "ContentTemplateTile2": // high risk events
                        {
                            lblHighRiskEvents.InnerText = ctrlr.TotalHighRiskRecords.ToString(); ;
                            break;
                        }
                    case "ContentTemplateTile3": // number of users
                        {
                            lblNumberOfUsers.InnerText = ctrlr.TotalUniqueUserRecords.ToString();
                            break;
                        }
                    case "ContentTemplateTile4": // the risk score
                        {
                            lblRiskScore.InnerText = String.Format("{0:0.00}", ctrlr.CalculateRiskScore(ctrlr.TheAuditRecords));
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Returns an empty string for any name except "lstAssignedPolicies", which gets an empty
        /// List&lt;string&gt;.
        /// </summary>
        public object GetControlValues(string controlname)
        {
            object controlValue = "";
            switch (controlname)
            {
                case "SomeControl":
                    break;

                case "lstAssignedPolicies":
                    controlValue = new List<string>();
                    break;
                default:
                    break;
            }
            return controlValue;
        }

        // grid events 
        protected void grdActivityList_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // Rebinds from the last filtered table, so paging and sorting work on what
            // FilterAuditInfo produced.
            grdActivityList.DataSource = ctrlr.TheFilterAuditRecords;
        }

        // this is dealing with the sorting in the grid.. There is a latency exposed by ajax in the grid and the sending out the date.
        // Need to use the update component here.
        protected void grdActivityList_SortCommand(object source, GridSortCommandEventArgs e)
        {
            updgrd.Update();
        }

        protected void grdActivityList_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            updgrd.Update();
            // A page size below 1 cancels the change, so the grid keeps its current size.
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }

        protected void grdActivityList_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            updgrd.Update();

        }

        /// <summary>
        /// This is going to inject a hyperlink into the grid 
        /// so that more information can be displayed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void grdActivityList_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Only data rows get a link; header, footer and pager items are skipped.
            if (e.Item is GridDataItem)
            {
                // capturing the event time here so that the details of what this was all about at that time can be shown.
                // this makes the look into the log much narrower
                GridDataItem dataItem = (GridDataItem)e.Item;
                DataRowView rowView = ((DataRowView)(dataItem.DataItem));
                // The row's EventTime goes through its string form to a DateTime and is passed to
                // the controller to build the link.
                DateTime eventTime = Convert.ToDateTime(rowView["EventTime"].ToString());

                // The URL is built from the controller's SelectionList, the row's user name, the
                // scope "Farm", the farm GUID and the event time.
                string URL = ctrlr.GetViewURL(ctrlr.SelectionList, rowView["UserName"].ToString(), "Farm", SPAccess.getFarmGuid().ToString(), eventTime);

                HyperLink userLink = new HyperLink();
                // The item index gives each link an ID that is unique within the grid.
                userLink.ID = e.Item.ItemIndex.ToString();
                userLink.EnableViewState = true;
                userLink.Target = "_blank";
                userLink.Text = rowView["DisplayName"].ToString();
                userLink.NavigateUrl = URL;
                userLink.ToolTip = "Browse To Audit Log Report(" + userLink.NavigateUrl + ")";
                userLink.Font.Underline = true;

                // The link is appended to the DisplayName cell's existing controls.
                dataItem["DisplayName"].Controls.Add(userLink);
                
            }
        }

        protected void grdActivityList_ItemCommand(object source, GridCommandEventArgs e)
        {
            // If the page's properties mark the session as expired, an error is shown and the grid
            // command is canceled before it runs.
            if (this.Properties.ContainsKey("SessionExpired") &&
               this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(this.RadTileList1, Belvovan.CommonCore.xcAdminResources.SessionTimedOut, this.updMain);
                e.Canceled = true;
                return;
            }
        }

        public Dictionary<string, string> GetPageErrorMessages()
        {
            // Always returns a new, empty dictionary.
            return new Dictionary<string,string>();
        }

        public xcAdminAction Master
        {
            get
            {
                // Casts the page's master; a master page of any other type throws
                // InvalidCastException here, and through myMaster as well.
                return (xcAdminAction)this.Page.Master;
            }
        }



        #endregion
    }
}
