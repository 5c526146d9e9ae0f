/*
 * Code-behind for an admin page that lists stored permission backups and lets the user restore
 * them, delete them or schedule either action as a job. Page_Load wires the handlers on every
 * request, ReloadGrid fetches backups for the tree selection and date or latest-only filter, and
 * UpdateDataSource stores that DataView in Properties["DataSource"]. Later handlers read it back
 * from there. Each row's "Selected" column carries the user's choice across rebinds. GetParmValues
 * turns the selected rows and checkboxes into a DupOrRestorePermParameters object. The object is
 * either run now or serialized as XML for the job scheduler.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Telerik.Web.UI;
using galsaRio.Logic;
namespace xcAdmin
{
  public class xcBackupRestoreMgr : xcPage
  {
    protected UpdatePanel updMain;
    protected int nMsg;
    protected DataView BckResDataView;
    protected RadWindowManager RadWindowManager1;
    protected RadAjaxManager RadAjaxManager1;
    protected xcLabel lblStart;
    protected xcDateTimePicker dtstart;
    protected xcLabel lblEnd;
    protected xcDateTimePicker dtEnd;
    protected xcButton btnRefresh;
    protected xcButton btnSelectAll;
    protected xcButton btnDeleteSelected;
    protected xcCheckBox cbLatestOnly;
    protected xcButton btnRestore;
    protected xcCheckBox cbRestoreGroups;
    protected xcCheckBox cbRstrUsrToGrps;
    protected xcCheckBox cbReinstate;
    protected xcGrid grdBackupList;

    /// <summary>
    /// Message slots filled in order through nMsg, which Page_Load resets to 0, so messages pile up
    /// only within one request before being shown.
    /// </summary>
    string[] sMessage = new string[3];
    /// <summary>
    /// Default lower bound for backup dates when no start date is picked, ten years before today.
    /// </summary>
    protected DateTime lowDate = DateTime.Today.AddYears(-10);
    /// <summary>
    /// Shared parameter object filled by GetParmValues or by deserializing a saved job in
    /// jobSchedule_AfterLoad.
    /// </summary>
    protected DupOrRestorePermParameters parms = new DupOrRestorePermParameters();
    protected string IDofSelectedItem = "";
    protected List<string> IDs = new List<string>();
    protected List<BackupLocation> IDInfo = new List<BackupLocation>();
    protected xcAdminActions myMaster
    {
      get { return (xcAdminActions)this.Master; }
    }
    /// <summary>
    /// Created lazily: the first read with no stored value saves a new GUID string, so later reads
    /// get the same ID.
    /// </summary>
    public string TaskId
    {
      set { Properties["TaskID"] = value; }
      get
      {
        if (!this.Properties.ContainsKey("TaskID"))
          this.Properties["TaskID"] = Guid.NewGuid().ToString();

        return (string)Properties["TaskID"];
      }

    }
    /// <summary>
    /// Never returns null: a missing ViewState entry is replaced by an empty string first.
    /// </summary>
    public string sXMLSelection
    {
      set { ViewState["sXMLSelection"] = value; }
      get
      {
        if (ViewState["sXMLSelection"] == null)
          ViewState["sXMLSelection"] = "";

        return ViewState["sXMLSelection"] as string;
      }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
      xcAdmin.Logic.MenuCommon.PageLoad(this, false);
      string appTitle = null;
        Page.Title = Belvovan.CommonCore.xcAdminResources.ManagePermissionsBackups;
      // One-time setup on first load only, because the checkbox and master settings keep their
      // values across postbacks.
      if (!Page.IsPostBack)
      {
        myMaster.TreeBuilderMaster.trvTB.Mode = "USERMGMNT";
        myMaster.TreeBuilderMaster.QuickSearch.SetMode("USERMGMNT");
        if (Request.QueryString["TASK"] == "ListBackups")
        {
          // A ListBackups task opens in latest-only mode, which ValidatePrompts accepts without
          // dates.
          cbLatestOnly.Checked = true;
        }
        myMaster.isSchedulingAvailable = true;
        myMaster.jobSchedule.ParentActionMode = "Action";
        myMaster.jobSchedule.sJobCode = "RestorePermissions";
        myMaster.jobSchedule.bScheduleDeletionJob = true;
        grdBackupList.MasterTableView.AllowMultiColumnSorting = false;
        myMaster.HelpLink = Resources.Help.RestorePermissions;
        appTitle = Belvovan.CommonCore.xcAdminResources.ManagePermissionsBackups;
        Page.Title = appTitle;
        myMaster.SetTitle(appTitle);

        // Returning false from the confirm dialog cancels the button's postback, so nothing is
        // deleted unless the user agrees.
        this.btnDeleteSelected.Attributes.Add("onclick", "return confirm('" + Belvovan.CommonCore.xcAdminResources.ConfirmMassBackupDeletion + "');");
        cbRestoreGroups.Checked = true;
        cbRstrUsrToGrps.Checked = true;
        cbReinstate.Checked = true;
        myMaster.runGeneric = myMaster.canRunAsync;
      }
      myMaster.Selection.EnableCheckboxes = false;
      myMaster.btnRun.Visible = false;
      myMaster.btnReset.Visible = true;
      myMaster.btnCancel.Visible = false;

      // Handlers are attached in code on each request, since ASP.NET must re-add them before
      // postback events are raised.
      nMsg = 0;
      btnRefresh.Click += new EventHandler(refresh_Click);
      btnRestore.Click += new EventHandler(restore_Click);
      myMaster.btnReset.Click += new EventHandler(reset_Click);
      btnDeleteSelected.Click += new EventHandler(deleteSelected_Click);
      btnSelectAll.Click += new EventHandler(SelectAll_Click);

      grdBackupList.PageSizeChanged += grdBackupList_PageSizeChanged;
      grdBackupList.PageIndexChanged += grdBackupList_PageIndexChanged;
      grdBackupList.SortCommand += grdBackupList_SortCommand;
      grdBackupList.NeedDataSource += grdBackupList_NeedDataSource;
      myMaster.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
      myMaster.jobSchedule.getParmsXML += jobSchedule_RestoreJob;
      myMaster.jobSchedule.getParmsXML2 += jobSchedule_DeleteJob;
    }

    public void reset_Click(object sender, EventArgs e)
    {
      // Only the first two message slots are cleared here.
      Array.Clear(sMessage, 0, 2);
      cbRestoreGroups.Checked = true;
      cbRstrUsrToGrps.Checked = true;
      cbReinstate.Checked = true;
      dtstart.SelectedDate = null;
      dtEnd.SelectedDate = null;

      // If the date filter was active, switch back to latest-only and fetch fresh data. Otherwise
      // keep the cached rows and just clear every row's Selected flag so the rebind shows nothing
      // selected.
      if (cbLatestOnly.Checked == false)
      {
        cbLatestOnly.Checked = true;
        this.ReloadGrid();
      }
      else
      {

        BckResDataView = (DataView)Properties["DataSource"];
        foreach (DataRowView row in BckResDataView)
        {
          row["Selected"] = false;
        }

        grdBackupList.DataSource = BckResDataView;
        grdBackupList.DataBind();
      }

     
      myMaster.ToggleReport("", false);
      updMain.Update();
    }

    /// <summary>
    /// ValidateGrid reads sJobCode, so the code must be set before the shared handler runs. That
    /// lets a delete job skip the duplicate-URL check while a restore job keeps it.
    /// </summary>
    void jobSchedule_DeleteJob(object sender, xcAdmin.Logic.scheduleEventArgs e)
    {
      myMaster.jobSchedule.sJobCode = "DeletePermissionsBackups";
      jobSchedule_getParmsXML(sender, e);
    }

    void jobSchedule_RestoreJob(object sender, xcAdmin.Logic.scheduleEventArgs e)
    {
      myMaster.jobSchedule.sJobCode = "RestorePermissions";
      jobSchedule_getParmsXML(sender, e);
    }

    void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
    {
      //Get the parms; if they fail validation, return false and skip the other stuff.
      if (!ValidatePrompts() || ValidateGrid())
      {
        //Copy messages to the output
        this.sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
        e.isGood = false;
        return;
      }
      GetParmValues();

      string sParms = galsaRio.Logic.CoreCommon.SerializeObjectToXML(parms, typeof(DupOrRestorePermParameters));

      myMaster.jobSchedule.parmXML = sParms;
      // Both the parameters and the current tree selection are saved, so an edited job can rebuild
      // the page in jobSchedule_AfterLoad.
      myMaster.jobSchedule.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(myMaster.getSelection());
      e.isGood = true;
    }

    private void GetParmValues()
    {
      // Reads the underlying table rather than the view, so any row flagged Selected is included,
      // even if the view filters it out.
      BckResDataView = (DataView)Properties["DataSource"];
      IDs.Clear();
      IDInfo.Clear();
      // Each entry pairs a BackupId with a readable path, for example WAP "A", SITE "B", WEBURL
      // "/c" gives "A > B > /c".
      IDInfo.AddRange(BckResDataView.Table.Rows.Cast<DataRow>().Where(row => (Boolean)row["Selected"] == true).Select(row => new BackupLocation { id = row["BackupId"].ToString(), info = row["WAP"].ToString() + " > " + row["SITE"].ToString() + " > " + row["WEBURL"].ToString() }).ToList());
      IDs.AddRange(BckResDataView.Table.Rows.Cast<DataRow>().Where(row => (Boolean)row["Selected"] == true).Select(row => row["BackupId"].ToString()).ToList());
      parms.IDInfo = IDInfo;

      parms.sUser = SPAccessC.GetUserName();
      parms.taskId = "";
      parms.bRestoreGroups = cbRestoreGroups.Checked;
      parms.bRestoreUsrToGrps = cbRstrUsrToGrps.Checked;
      parms.bResetSiteAdmins = cbReinstate.Checked;
      parms.bLatestOnly = cbLatestOnly.Checked;

      // Dates are copied only in date-range mode. In latest-only mode the parms keep whatever
      // dates they already had.
      if (cbLatestOnly.Checked == false)
      {
        if (dtstart.SelectedDate.HasValue)
          parms.startDate = dtstart.SelectedDate.Value;
        if (dtEnd.SelectedDate.HasValue)
          parms.endDate = dtEnd.SelectedDate.Value;
      }
      // These fields belong to the duplicate/restore option set and are fixed to blank or false
      // for a backup restore. bDupList is always true here.
      parms.sSrcNodeType = "";
      parms.sSelGuid = "";
      parms.sWebName = "";
      parms.sSelectedObjName = "";
      parms.xmlTargetSelection = "";
      parms.bReplacePerms = false;
      parms.bInheritAll = false;
      parms.bInheritNextLevel = false;
      parms.bLeaveUnique = false;
      parms.bDupList = true;
      
    }

    void jobSchedule_AfterLoad(object sender, EventArgs e)
    {
      List<PTTreeNode> oSelection = myMaster.getSelection();
            // First load only: when editing an existing job, the saved parameters refill the
            // checkboxes, dates and chosen backup IDs before the grid is loaded.
            if (!Page.IsPostBack)
            {
                if (myMaster.jobSchedule.FormMaintMode == "Update")
                {
                    //restore parms from saved parm string.
                    string parmXML = myMaster.jobSchedule.parmXML;
                    parms = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<DupOrRestorePermParameters>(parmXML);
                    cbRestoreGroups.Checked = parms.bRestoreGroups;
                    cbRstrUsrToGrps.Checked = parms.bRestoreUsrToGrps;
                    cbReinstate.Checked = parms.bResetSiteAdmins;
                    cbLatestOnly.Checked = parms.bLatestOnly;
                    if (!parms.bLatestOnly)
                    {
                        dtEnd.SelectedDate = parms.endDate;
                        dtstart.SelectedDate = parms.startDate;
                    }
                    IDInfo = parms.IDInfo;
                    myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);
                }
                // Loads the full date range (lowDate to DateTime.MaxValue) rather than the date
                // pickers, with only the latest-only flag applied.
                BckResDataView = galsaRio.Logic.PermissionsCommon.GetBackupData(lowDate, DateTime.MaxValue, cbLatestOnly.Checked, oSelection);
                UpdateDataSource(BckResDataView);
                grdBackupList.DataSource = BckResDataView;
          // Marks each row whose BackupId is among the saved IDs, so RadGrid1_ItemDataBound shows
          // those rows as selected when bound.
          if (IDInfo.Count > 0)
          {

            foreach (DataRow row in BckResDataView.Table.Rows.Cast<DataRow>().Where(row => IDInfo.Select(ll => ll.id).Contains(row["BackupId"].ToString())))
            {
              row["Selected"] = true;
            }
          }

          grdBackupList.DataBind();
            }


      // Runs on every load: renames the scheduler's two buttons for restore and delete, then
      // refreshes their update panel.
      Button btnSchedule = (Button)myMaster.scheduleControl.FindControl("btnAdd");
      btnSchedule.Text = Belvovan.CommonCore.xcAdminResources.ScheduleRestore;
      Button btnScheduleOther = (Button)myMaster.scheduleControl.FindControl("btnScheduleOther");
      btnScheduleOther.Text = Belvovan.CommonCore.xcAdminResources.ScheduleDelete;

      UpdatePanel ActionPanel = (UpdatePanel)myMaster.scheduleControl.FindControl("updButtons");
      ActionPanel.Update();
    }

    protected void refresh_Click(object sender, EventArgs e)
    {
      if (!ValidatePrompts())
      {
        // Makes sure at least one message is shown when validation fails.
        if (String.IsNullOrEmpty(sMessage[0]))
        {
            sMessage[0] = Belvovan.CommonCore.xcAdminResources.ParmCatchAllError;
        }
        xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, btnRefresh, updMain, btnRefresh);
        return;
      }
      // Latest-only mode ignores dates, so the pickers are cleared to match what ReloadGrid will
      // query.
      if (cbLatestOnly.Checked == true)
      {
        dtstart.SelectedDate = null;
        dtEnd.SelectedDate = null;
      }

      this.ReloadGrid();

    }

    protected void restore_Click(object sender, EventArgs e)
    {
      // ValidateGrid checks both that something is selected and, unless the job code is the delete
      // one, that no two selected backups share a WebUrl.
      bool bNoSelectedID = ValidateGrid();

      if (bNoSelectedID)
      {
        xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, btnRestore, updMain, btnRestore);
        return;
      }
      if (grdBackupList.SelectedItems.Count == 0)
      {
        sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.NoBackupSelected;
        nMsg++;
        xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, btnRestore, updMain, btnRestore);
        return;
      }
      myMaster.RunClick();
    }

    void SelectAll_Click(object source, System.EventArgs e)
    {

      BckResDataView = (DataView)Properties["DataSource"];
      foreach (DataRowView row in BckResDataView)
      {
        row["Selected"] = true;
      }

      grdBackupList.DataSource = BckResDataView;
      grdBackupList.DataBind();
      updMain.Update();
    }

    protected void deleteSelected_Click(object sender, EventArgs e)
    {
      // GetParmValues gathers the selected rows from the cached table, so an empty list means no
      // row has Selected set.
      this.GetParmValues();

      if (parms.IDInfo.Count == 0)
      {
        sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.NoBackupSelected;
        nMsg++;
        xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, btnRestore, updMain, btnRestore);
        return;
      }

      // A fresh task ID is assigned per deletion so its results can be shown by showRunResults.
      parms.taskId = myMaster.GetNewTaskID();
      galsaRio.Logic.PermissionsCommon.DeleteSelectedFromBackup(parms, parms.taskId);
      myMaster.showRunResults();
      this.ReloadGrid();
    }

    protected void RadGrid1_DeleteCommand(object sender, Telerik.Web.UI.GridCommandEventArgs e)
    {
      string theMessage = "";
      GridDataItem dataItem = e.Item as GridDataItem;
      String Id = dataItem.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["BackupId"].ToString();
      // DeleteBackup returns an empty string on success, otherwise an error text that is shown to
      // the user.
      theMessage = galsaRio.Logic.PermissionsCommon.DeleteBackup(Id);

      if (String.IsNullOrEmpty(theMessage))
      {
        ReloadGrid();
        xcAdmin.Logic.MenuCommon.ShowMessage(btnRefresh, "", Belvovan.CommonCore.xcAdminResources.DeletedMessage, updMain);
        return;
      }

      sMessage[nMsg] = theMessage;
      nMsg++;
      xcAdmin.Logic.MenuCommon.DisplayMessages(sMessage, btnRefresh, updMain, btnRefresh);
    }

    private void grdBackupList_PageIndexChanged(object source, Telerik.Web.UI.GridPageChangedEventArgs e)
    {
    }

    private void grdBackupList_PageSizeChanged(object source, Telerik.Web.UI.GridPageSizeChangedEventArgs e)
    {
    }

    private void grdBackupList_SortCommand(object source, Telerik.Web.UI.GridSortCommandEventArgs e)
    {
       var sortDirection = e.SortExpression + (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Descending ? " DESC" : " ASC");
    }

    private void grdBackupList_NeedDataSource(object source, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
    {
        // Rebinding uses the cached DataView, not a new query, so paging and sorting keep the
        // user's Selected flags.
        grdBackupList.DataSource = (DataView)Properties["DataSource"];
        updMain.Update();
    }

    protected void cbSelect_CheckedChanged(object sender, EventArgs e)
    {
      xcCheckBox cb = (xcCheckBox)sender;
      GridDataItem i = (GridDataItem)cb.NamingContainer;
      // ItemIndex is -1 for items that are not data rows, which have no data key to look up.
      if (i.ItemIndex > -1)
      {
        // Writes the choice back to the cached row so it survives rebinds, and also marks the grid
        // item for SelectedItems.
        DataRow row = GetDataRowFromGrid(i);
        if (row != null)
          row["Selected"] = cb.Checked;
        i.Selected = cb.Checked;
      }
    }

    DataRow GetDataRowFromGrid(GridDataItem item)
    {
      // Rows.Find searches by the table's primary key and returns null when no row matches.
      // ADO.NET throws if the table has no primary key, so the data is expected to be keyed by
      // BackupId.
      BckResDataView = (DataView)Properties["DataSource"];
      long BackupId = galsaRio.Logic.CoreCommon.xc2long(item.OwnerTableView.DataKeyValues[item.ItemIndex]["BackupId"]);
      return BckResDataView.Table.Rows.Find(BackupId);
    }

    protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
    {
      // Header, footer and pager items are skipped. Data items take their selection state from the
      // row's Selected column.
      if (e.Item is GridDataItem)
      {
        GridDataItem item = e.Item as GridDataItem;
        DataRow row = GetDataRowFromGrid(item);
        if (row != null)
          item.Selected = (Boolean)row["Selected"];
      }
    }

    protected void RadGrid1_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
    {


    }
    protected void ReloadGrid()
    {
      // A picker whose ValidationDate is empty is treated as unset, so its side of the range stays
      // open at lowDate or DateTime.MaxValue.
      DateTime sdate = lowDate, edate = DateTime.MaxValue;
      if (!String.IsNullOrEmpty(dtstart.ValidationDate))
        sdate = dtstart.SelectedDate.Value;
      if (!String.IsNullOrEmpty(dtEnd.ValidationDate))
        edate = dtEnd.SelectedDate.Value;
      bool mostRecent = cbLatestOnly.Checked;
      List<PTTreeNode> oSelection = myMaster.getSelection();
      BckResDataView = galsaRio.Logic.PermissionsCommon.GetBackupData(sdate, edate, mostRecent, oSelection);
      UpdateDataSource(BckResDataView);
      grdBackupList.DataSource = BckResDataView;
      grdBackupList.DataBind();
      updMain.Update();
    }

    void UpdateDataSource(DataView updatedDataView)
    {
      // The previous cached DataView is disposed before the new one replaces it.
      if (this.Properties.ContainsKey("DataSource"))
      {
        if (this.Properties["DataSource"] is DataView)
        {
          ((DataView)Properties["DataSource"]).Dispose();
        }
      }

      Properties["DataSource"] = updatedDataView;
    }
    /// <summary>
    /// Calls DeleteBackup for every row visible in the cached view, ignoring Selected. It returns
    /// how many calls were made, not how many succeeded.
    /// </summary>
    protected int deleteAllIdsFromView()
    {
      int nInt = 0;
      BckResDataView = (DataView)Properties["DataSource"];
      foreach (DataRowView row in BckResDataView)
      {
        galsaRio.Logic.PermissionsCommon.DeleteBackup(row["BackupId"].ToString());
        nInt++;
      }
      return nInt;
    }

    /// <summary>
    /// Exactly one filter mode must be used. With both dates set, latest-only being checked or a
    /// start later than the end is an error. Without both dates, latest-only must be checked.
    /// </summary>
    protected bool ValidatePrompts()
    {
      bool bReturn = true;

      // Both checks below can fail together and add two messages.
      if ((!String.IsNullOrEmpty(dtstart.ValidationDate)) && (!String.IsNullOrEmpty(dtEnd.ValidationDate)))
      {
        DateTime sdate = dtstart.SelectedDate.Value, edate = dtEnd.SelectedDate.Value;
        if (sdate > edate)
        {
          bReturn = false;
          sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.StartEndMisMatch;
          nMsg++;
        }
        if (cbLatestOnly.Checked == true)
        {
          bReturn = false;
            sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.ManageBackupsCheckboxOrDateRange;
          nMsg++;
        }

      }
      else
      {
        if (cbLatestOnly.Checked == false)
        {
          bReturn = false;
          sMessage[nMsg] = "There must be either a valid date selection, or the Show Most Recent Backup checkbox must be checked";
          nMsg++;
        }
      }

      return bReturn;
    }

      /// <summary>
      /// Returns true when the selection is invalid. Every pair of selected rows with different
      /// BackupIds is compared by WebUrl, so for example two backups of the same web fail with
      /// DuplicateRestoreSites.
      /// </summary>
      private bool ValidateGrid()
      {
          bool valuesInvalid = false;
          long firstBackupId;
          long secondBackupId;
          string theURLOfFirst;
          string theURLOfSecond;
          if (grdBackupList.SelectedItems.Count == 0)
          {
              sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.MustSelect;
              nMsg++;
              valuesInvalid = true;
          }
          if (myMaster.jobSchedule.sJobCode != "DeletePermissionsBackups")
          {
              foreach (GridDataItem first in grdBackupList.SelectedItems)
              {
                  // The inner break only leaves the inner loop. This check then stops the outer
                  // loop, so at most one duplicate message is added.
                  if (valuesInvalid) break;
                  firstBackupId = galsaRio.Logic.CoreCommon.xc2long(first.OwnerTableView.DataKeyValues[first.ItemIndex]["BackupId"]);
                  theURLOfFirst = GetDataRowFromGrid(first)["WebUrl"].ToString();
                  foreach (GridDataItem second in grdBackupList.SelectedItems)
                {
                  secondBackupId = galsaRio.Logic.CoreCommon.xc2long(second.OwnerTableView.DataKeyValues[second.ItemIndex]["BackupId"]);
                  if (firstBackupId != secondBackupId)
                  {
                    theURLOfSecond = GetDataRowFromGrid(second)["WebUrl"].ToString();
                    if (theURLOfFirst == theURLOfSecond)
                    {
                      valuesInvalid = true;
                      sMessage[nMsg] = Belvovan.CommonCore.xcAdminResources.DuplicateRestoreSites;
                      nMsg++;
                      break;
                    }
                  }
                }
              }
          }
          return valuesInvalid;
      }
  }
}
