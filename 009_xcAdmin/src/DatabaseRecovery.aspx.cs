/*
 * Runs a database recovery that maps one farm and its waps onto another, from a page inside an
 * xcAdminActions master whose Run, Reset and Cancel buttons it wires up on each load. The user
 * picks a current and an old farm, and each pick calls SelectedFarmChanged, which checks the pair
 * and binds the grid with one blank row per pairable wap. ItemDataBound fills each row's two wap
 * drop-downs from lazily loaded wap lists. Running reads each row's pair into Change objects and
 * passes them, with the farm pair, to DatabaseRecovery under a fresh task ID that Cancel later
 * hands to ProgressMonitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Lib;
using Telerik.Web.UI;
using xcAdmin.Logic;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class xcControlPointDatabaseRecovery : xcPage
    {
        /// <summary>
        /// Casts the master page on each access, so an InvalidCastException follows if the page is
        /// hosted by a different master.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get { return (xcAdminActions) Master; }
        }

        /// <summary>
        /// The three buttons live on the master, so this page reaches them only through myMaster.
        /// </summary>
        protected xcButton btnCancel
        {
            get { return myMaster.btnCancel; }
        }

        protected xcButton btnRun
        {
            get { return myMaster.btnRun; }
        }

        protected xcButton btnReset
        {
            get { return myMaster.btnReset; }
        }

        private const string FARMCONFIRMED = "FarmConfirmed";

        /// <summary>
        /// Cached for the life of this page instance, so the wap list is fetched at most once per
        /// request however many grid rows read it.
        /// </summary>
        private IOrderedEnumerable<KeyValuePair<string, string>> newWapsDataSource;
        protected IOrderedEnumerable<KeyValuePair<string, string>> NewWapsDataSource
        {
            get
            {
                // Stays null while the current farm is the Select entry, because GetPairs returns
                // null for an empty GUID, so a later read tries the lookup again.
                if (newWapsDataSource == null && ddCurrentFarm.SelectedValue != null)
                {
                    newWapsDataSource = GetPairs(ddCurrentFarm.SelectedValue);
                }

                return newWapsDataSource;
            }
        }

        /// <summary>
        /// Same caching as the current-farm list, keyed off ddOldFarm instead.
        /// </summary>
        private IOrderedEnumerable<KeyValuePair<string, string>> oldWapsDataSource;
        protected IOrderedEnumerable<KeyValuePair<string, string>> OldWapsDataSource
        {
            get
            {
                if (oldWapsDataSource == null && ddOldFarm.SelectedValue != null)
                {
                    oldWapsDataSource = GetPairs(ddOldFarm.SelectedValue);
                }

                return oldWapsDataSource;
            }
        }

        /// <summary>
        /// Returns the farm's waps as key/value pairs plus an empty-key Select entry, or null for
        /// an empty farm GUID. Example: waps {a: Zeta, b: Alpha} come back as Select, Alpha, Zeta.
        /// </summary>
        private IOrderedEnumerable<KeyValuePair<string, string>> GetPairs(string FarmGuid)
        {
            if (FarmGuid == string.Empty)
                return null;

            Dictionary<string, string> Waps = DatabaseRecoveryConnection.GetWaps(FarmGuid);
            // Dictionary.Add throws ArgumentException if the wap list already holds an empty key.
            Waps.Add(string.Empty, xcAdminResources.Select);
            // "Select" is kept first so it is the default; the rest are sorted by display name.
            return Waps.OrderBy(d => d.Key != string.Empty).ThenBy(d => d.Value);
        }

        /// <summary>
        /// Shows a popup anchored to btnRun, then queues focus on it and refreshes the master's
        /// button update panel so the change reaches the browser on a partial postback.
        /// </summary>
        private void DisplayError(string message)
        {
            MenuCommon.PopupAlert(message, btnRun);
            if (btnRun != null)
            {
                MenuCommon.SetFocusLater(btnRun);
                if (myMaster.updButtons != null)
                    myMaster.updButtons.Update();
            }
        }

        /// <summary>
        /// Shows the exception message under a bold heading, through the same message helper that
        /// Cancel uses.
        /// </summary>
        private void DisplayError(Exception ex)
        {
            MenuCommon.DisplayMessages(new List<string> { "<b>Control Point Errors</b>", ex.Message }.ToArray(), btnRun, myMaster.updButtons, btnRun);
        }

        /// <summary>
        /// Runs before the button click handlers, so a later handler in the same request can undo
        /// the btnRun.Visible = false set in InitializePage.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                InitializePage();
                btnCancel.CausesValidation = false;
                btnReset.CausesValidation = false;
                myMaster.showSelection = false;
                myMaster.isSchedulingAvailable = false;

                // Farms are bound only on the first request, and on postbacks the drop-downs keep
                // their restored items and selection.
                if (!IsPostBack)
                {
                    Dictionary<string, string> Farms = DatabaseRecoveryConnection.GetFarms();
                    Farms.Add(string.Empty, xcAdminResources.Select);
                    // Ordering by key puts the empty-key Select entry first, because an empty
                    // string sorts before any other string; the farms follow in key order, not
                    // name order.
                    ddCurrentFarm.DataSource = Farms.OrderBy(d => d.Key);
                    ddCurrentFarm.DataTextField = "Value";
                    ddCurrentFarm.DataValueField = "Key";
                    ddCurrentFarm.DataBind();

                    // Both lists are built from the same dictionary, so they offer the same farms.
                    ddOldFarm.DataSource = Farms.OrderBy(d => d.Key);
                    ddOldFarm.DataTextField = "Value";
                    ddOldFarm.DataValueField = "Key";
                    ddOldFarm.DataBind();
                }
            }
            catch (Exception ex) { DisplayError(ex); }
        }

        /// <summary>
        /// Clears the status, hides the report and deselects both farms. SelectedFarmChanged then
        /// fails validation, empties the grid and hides Run, and the last line shows Run again.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            try
            {
                myMaster.SetStatus("");
                string ReportURL = CoreCommon.FSLayoutsBelvovan() + "xcReportVwr.aspx";
                myMaster.ToggleReport(ReportURL, false);
                ddCurrentFarm.SelectedIndex = -1;
                ddOldFarm.SelectedIndex = -1;
                SelectedFarmChanged();
                btnRun.Visible = true;

            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Stops silently when the master's generic validation fails. Otherwise it runs only for a
        /// valid farm pair, then refreshes the frame and shows the report, and Run is made visible
        /// afterwards even after an error.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!myMaster.GenericallyValidated)
            {
                return;
            }
            myMaster.SetStatus("");
            try
            {
                if (ValidateParameters())
                {
                    RunRecovery();
                    myMaster.updframe.Update();
                    myMaster.ToggleReport("", true);
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }

            btnRun.Visible = true;
        }

        /// <summary>
        /// Cancels the task whose ID RunRecovery last stored on the master, then tells the user the
        /// run can be started again.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                ProgressMonitor pm = new ProgressMonitor();
                pm.Cancel(myMaster.TaskID);

                MenuCommon.DisplayMessages(new List<string> { "<b>Recovery Cancellation</b>", "The recovery process has been cancelled. It can be reinitiated at any time." }.ToArray(), btnRun, myMaster.updButtons, btnRun);
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Takes the same run steps as btnRun_Click, but only when the argument converts to true
        /// and the farms are valid; it does not check the master's GenericallyValidated.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument!= null && Convert.ToBoolean(e.Argument) && ValidateParameters())
            {
                RunRecovery();
                myMaster.updframe.Update();
                myMaster.ToggleReport("", true);
            }
        }

        #region sp methods

        /// <summary>
        /// Handlers are attached in code, so this must run on every request, postbacks included, or
        /// clicks on the master's buttons would not reach this page.
        /// </summary>
        private void InitializePage()
        {
            MenuCommon.PageLoad(this, false);
            myMaster.SetTitle(xcAdminResources.DatabaseRecovery);

            btnReset.Click += new EventHandler(btnReset_Click);
            btnRun.Click += new EventHandler(btnRun_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // Run starts hidden on each request and is shown only once a valid farm pair is chosen
            // or a handler shows it.
            btnRun.Visible = false;
        }

        /// <summary>
        /// True only when both farms are chosen and they differ. Example: current X with old X
        /// gives false, and current X with old Select (empty) gives false.
        /// </summary>
        private bool ValidateParameters()
        {
            try
            {
                string CurrentFarmGuid = ddCurrentFarm.SelectedValue;
                string OldFarmGuid = ddOldFarm.SelectedValue;

                // Farms must be different for analysis to run
                if(CurrentFarmGuid != string.Empty &&
                    OldFarmGuid != string.Empty &&
                    CurrentFarmGuid != OldFarmGuid)
                        return true;
            }
            catch (Exception e)
            {
                // Errors while reading the selections are reported and treated as an invalid pair.
                DisplayError(e);
                return false;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Binds both wap lists on each data row; header and footer items fail the type check and
        /// are left alone.
        /// </summary>
        protected void xcRecoveryGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;

                xcDropDownList newWapList = item.FindControl("ddCurrentWap") as xcDropDownList;
                newWapList.DataSource = NewWapsDataSource;
                newWapList.DataTextField = "Value";
                newWapList.DataValueField = "Key";
                newWapList.DataBind();

                xcDropDownList oldWapList = item.FindControl("ddOldWap") as xcDropDownList;
                oldWapList.DataSource = OldWapsDataSource;
                oldWapList.DataTextField = "Value";
                oldWapList.DataValueField = "Key";
                oldWapList.DataBind();
            }
        }

        protected void ddCurrentFarm_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedFarmChanged();
        }

        protected void ddOldFarm_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedFarmChanged();
        }

        /// <summary>
        /// Rebuilds the grid whenever either farm changes.
        /// </summary>
        private void SelectedFarmChanged()
        {
            if (ValidateParameters())
            {
                // Example: a current farm with 4 waps gives 5 entries with Select, and an old farm
                // with 3 waps gives 4. The minimum is 4, and dropping Select leaves 3 rows.
                int NewWaps = NewWapsDataSource.Count();
                int OldWaps = OldWapsDataSource.Count();
                int iRows = Math.Min(NewWaps, OldWaps);
                // we include Select so get rid of it
                if(iRows > 0)
                    iRows--;
                // The rows hold no data and only set the row count; ItemDataBound fills each one.
                object[] rows = new object[iRows];
                xcRecoveryGrid.DataSource = rows;
                xcRecoveryGrid.DataBind();
                udpRecovery.Update();
                btnRun.Visible = true;
                myMaster.updButtons.Update();
            }
            else
            {
                // An invalid pair clears the grid and hides Run.
                xcRecoveryGrid.DataSource = null;
                xcRecoveryGrid.DataBind();
                udpRecovery.Update();
                btnRun.Visible = false;
                myMaster.updButtons.Update();
            }
        }

        private void RunRecovery()
        {
            try
            {
                // The new ID is set before validation, so Cancel targets this attempt even if
                // nothing runs.
                myMaster.TaskID = Guid.NewGuid().ToString();

                if (ValidateParameters())
                {
                    // new Guid throws FormatException on a value that is not a GUID, and the catch
                    // below reports it; the current farm is passed first, then the old one.
                    Change FarmChange = new Change(new Guid(ddCurrentFarm.SelectedValue), new Guid(ddOldFarm.SelectedValue));

                    // create change objects for each
                    // wap that is to be recovered
                    List<Change> WapChanges = new List<Change>();

                    // Rows left on Select on either side, or with the same wap on both sides, are
                    // skipped, so WapChanges may end up empty.
                    foreach(GridDataItem row in xcRecoveryGrid.Items)
                    {
                        xcDropDownList newWaps = row.FindControl("ddCurrentWap") as xcDropDownList;
                        xcDropDownList oldWaps = row.FindControl("ddOldWap") as xcDropDownList;

                        string NewWapGuid = newWaps.SelectedValue;
                        string OldWapGuid = oldWaps.SelectedValue;

                        // must be non-blank and different wap selections
                        if (NewWapGuid != string.Empty &&
                            OldWapGuid != string.Empty &&
                            NewWapGuid != OldWapGuid)
                        {
                            Change WapChange = new Change(new Guid(NewWapGuid), new Guid(OldWapGuid));
                            WapChanges.Add(WapChange);
                        }
                    }

                    // The farm change and all wap changes go into one recovery under the task ID,
                    // and results are shown once RunRecovery returns.
                    DatabaseRecovery recovery = new DatabaseRecovery(myMaster.TaskID, FarmChange, WapChanges);
                    recovery.RunRecovery();
                    myMaster.showRunResults();
                }
            }
            catch (Exception e)
            {
                DisplayError(e);
            }
        }
    }
}
