/*
 * Drives a page that deletes selected lists or libraries, either at once or as a scheduled job,
 * with an option to export them first. A controller is built in Page_Init and owns the selection
 * and the delete settings. The page reads and writes those settings through properties that look
 * up child controls inside the title boxes by ID. The user's picks flow from the master page's
 * Selection into the controller, where only LIB and LIST nodes are kept. On Run or on saving a
 * schedule, the form values are pushed into the controller with SetData and validated before the
 * controller acts or serializes them.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using xcAdmin.Logic;
using galsaRio.Logic;
using System.Globalization;
using Telerik.Web.UI;
using System.Collections.Generic; 
using cpPresenter.Presenter;
using cpPresenter.IView;
using Belvovan.SPAccessCore;
using Resources;

namespace xcAdmin
{
  public class xcDeleteLists : xcPage, IDeleteListsView, xcIView
  {
    /// <summary>
    /// Used both for the browser title and for the master page's heading, in Page_Load and again in
    /// InitControls.
    /// </summary>
    string sRealTitle = Belvovan.CommonCore.xcAdminResources.DeleteList;

    /// <summary>
    /// Created in Page_Init, so every later handler and property in this class can rely on it being
    /// set.
    /// </summary>
    private xcDeleteListsController controller;

    protected UpdatePanel updtDeleteListMain;
    protected xcTitleBox titleBoxExport;
    protected xcTitleBox titleBoxDelete;
    protected xcTitleBox titleBoxTrust;

    protected xcButton btnCancel
    {
      get { return Master.btnCancel; }
    }

    protected xcButton btnRun
    {
      get { return Master.btnRun; }
    }

    protected xcButton btnReset
    {
      get { return Master.btnReset; }
    }
  
    #region Form Init / Load / Prerender
    protected void Page_Init(object sender, EventArgs e)
    {
      // Building the controller in Init rather than Load makes it exist before Page_Load calls
      // InitView and before the Selection and schedule events fire.
      controller = new xcDeleteListsController(this, Master.ctrlr);
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
      // only register this when not in post-back
      if (!IsPostBack)
      {
        // The confirm dialog is attached only on the first request; returning false from
        // confirmDelete stops the Run postback.
        btnRun.Attributes.Add("onclick", "return confirmDelete('" + xcAdminResources.AreYouSureToDeleteSelectedLists + "');");
      }
      string sExportCheckBoxName = "chkExportLists";
      // The toggle script is registered on every render, but only when the export checkbox exists
      // in the export title box.
      Control chkExportLists = FindControlRecursive(titleBoxExport, sExportCheckBoxName);

      if (chkExportLists != null)
      {
          ScriptManager.RegisterClientScriptBlock(
          this,
          typeof(Page),
          "ToggleExportScript",
          GenerateScripts(),
              true);   
      
      }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      Title = sRealTitle;
       
      Master.SetTitle(sRealTitle);

      controller.InitView(this.Page.IsPostBack);
      // When the master can run the action asynchronously, these handlers are not attached here.
      // InitControls sets runGeneric and canCancel from the same flag.
      if (!this.Master.canRunAsync)
      {
        btnCancel.Click += new EventHandler(btnCancel_Click);
      }
      
      btnReset.Click += new EventHandler(btnReset_Click);            
      if(!this.Master.canRunAsync)
      {
        btnRun.Click += new EventHandler(btnRun_Click);
      }
      

      // Loading a saved job and saving job parameters both go through the master's schedule
      // control, so the page supplies and restores the parameter XML through these events.
      Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
      Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            
      Master.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);
      Master.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);


      // In this mode the parameter panel is hidden and export-before-delete is forced off after
      // InitView has run.
      if (SPAccessC.isClientOM)
      {

        Master.showParameters = false;

        Control chkExportLists = FindControlRecursive(titleBoxExport, "chkExportLists");
        
        if (chkExportLists != null)
        {
          ((xcCheckBox)chkExportLists).Checked = false;
        }
      }

    }

    /// <summary>
    /// Event Binding and Styling for the various levels of Export Before Delete Options
    /// </summary>
    /// <returns></returns>
    protected string GenerateScripts()
    {
      // Holds the optional part of the handler that enables or disables the version combo and the
      // compress checkbox. It stays empty when either control is missing.
      string generatedScriptsString = string.Empty;

      const string newLine = "\r\n";
      Control ddlVersions = FindControlRecursive(titleBoxExport, "ddlVersions");
      Control chkCompress = FindControlRecursive(titleBoxExport, "chkCompress");

      if ((ddlVersions != null) && (chkCompress != null))
      {
        // $find returns the client object of the Telerik combo, which exposes enable and disable.
        // The compress checkbox is a plain DOM element reached through jQuery.
        generatedScriptsString += string.Format("var combo1 = $find(\"{0}\");", ddlVersions.ClientID);
        generatedScriptsString += newLine;
        generatedScriptsString += string.Format("var chk1 = $(\"#{0}\").get(0);", chkCompress.ClientID);
        generatedScriptsString += newLine;
        generatedScriptsString += "if ($(this).is(':checked'))";
        generatedScriptsString += newLine;
        generatedScriptsString += "{";
        generatedScriptsString += newLine;
        generatedScriptsString += "combo1.enable(); $(chk1).removeAttr('disabled');";
        generatedScriptsString += newLine;
        generatedScriptsString += "}";
        generatedScriptsString += newLine;
        generatedScriptsString += "else";
        generatedScriptsString += newLine;
        generatedScriptsString += "{";
        generatedScriptsString += newLine;
        generatedScriptsString += "combo1.disable(); $(chk1).attr('disabled', true); ";
        generatedScriptsString += newLine;
        generatedScriptsString += "}";
      }

      StringBuilder generatedScripts = new StringBuilder();
      // The handler binds to any input whose id ends with chkExportLists, so it does not depend on
      // the full generated client ID. It toggles the controls in td.siblings cells and then runs
      // the optional combo and compress block.
      generatedScripts.Append("$(\"input[id$='chkExportLists']\").on(\"click\", function() {");
      generatedScripts.AppendLine(string.Empty);
      generatedScripts.Append("var siblings = $(\"td.siblings\").children();");
      generatedScripts.AppendLine(string.Empty);
      generatedScripts.Append("ToggleEnabledStateByControl(this, siblings);");
      generatedScripts.AppendLine(string.Empty);
      generatedScripts.Append("if ($(this).not(':checked')) { $(\"input[id$='chkCompress']\").attr('checked', false); }");
      generatedScripts.AppendLine(string.Empty);
      generatedScripts.Append(generatedScriptsString);
      generatedScripts.AppendLine(string.Empty);
      generatedScripts.Append("});");
       
      return generatedScripts.ToString();
    }

    #region Selection Event Handles
    /// <summary>
    /// Once the selection has load we can set the selection
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Selection_AfterLoad(object sender, EventArgs e)
    {
      // Guarantees a non-null list before UpdateSelection calls AddRange on it. An empty list is
      // also replaced.
      if (controller.DeleteListSelection == null || controller.DeleteListSelection.Count == 0)
      {
        controller.DeleteListSelection = new List<PTTreeNode>();
      }
       
      // On the first request the selection is pulled in here. On postbacks
      // Selection_SelectionChanged does it instead.
      if (!IsPostBack)
      {
        UpdateSelection();
      }

    }

    /// <summary>
    /// Update the selection into the list
    /// </summary>
    private void UpdateSelection()
    {
      // Merges the master's current picks into the controller's list. Distinct is given
      // theMatcher, which keys each node by a GUID chosen from its type.
      controller.DeleteListSelection.AddRange(Master.SelectionList);
      controller.DeleteListSelection = controller.DeleteListSelection.Distinct(theMatcher).ToList();

      // Only LIB and LIST nodes can be deleted. For example, a selection of one LIST and one SITE
      // leaves only the LIST, and the Selection control is refreshed with that shorter list.
      PTTreeNode[] invalIDNodes = controller.DeleteListSelection.Where(node => node.type != "LIB" && node.type != "LIST").ToArray();
      if (invalIDNodes != null && invalIDNodes.Count() > 0)
      {
        foreach (PTTreeNode node in invalIDNodes)
        {
          controller.DeleteListSelection.Remove(node);
        }
        List<PTTreeNode> invalIDNodesTmp = new List<PTTreeNode>(controller.DeleteListSelection);
        Master.Selection.Refresh(invalIDNodesTmp);

      }

      // The controller's list is rebuilt from Master.SelectionList after any refresh, so it ends
      // up holding whatever the master reports at this point.
      controller.DeleteListSelection = new List<PTTreeNode>();
      controller.DeleteListSelection.AddRange(Master.SelectionList);
    }

    /// <summary>
    /// Update the selection list
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Selection_SelectionChanged(object sender, EventArgs e)
    {
      if (IsPostBack)
      {
        UpdateSelection();
      }
    }
    #endregion

    #region Scheduling
    /// <summary>
    /// Populate the XML Sechdule Container
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
    {
      // Form values are copied into the controller first, because Validate checks the controller
      // and not the controls.
      controller.SetData(IsExportBeforeDelete, IsRecycleBin, ExportLocation, IsCompressFile, (DeleteListsData.IncludeVersionType)SelectedVersion);
      
      // Setting isGood to false tells the schedule control not to save the job.
      if (!Validate())
      {
        e.isGood = false;
        return;
      }

      // Stored before SerializeData so the export location is part of the saved parameter XML.
      controller.PersonalExportLocation = ExportLocation;
      Master.jobSchedule.parmXML = controller.SerializeData();
      Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection(Master.getSelection());
      e.isGood = true;
    }

    /// <summary>
    /// XML Schedule Container AfterLoad
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void jobSchedule_AfterLoad(object sender, EventArgs e)
    {


      // Saved parameters and selection are restored only on the first request of an Update, so
      // later postbacks keep the user's edits.
      if (!this.IsPostBack)
        if (Master.jobSchedule.FormMaintMode == "Update")
        {
          string parmsXML = Master.jobSchedule.parmXML;
          controller.DeserializeData(parmsXML);
          Master.Selection.Refresh(Master.jobSchedule.selectionList);
        }

    }
     
    #endregion

    #endregion

    #region Control Event Handlers
    /// <summary>
    /// Main Action Run
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnRun_Click(object sender, EventArgs e)
    {

      // Master-level validation runs before the delete-specific checks. If it fails, nothing is
      // copied into the controller.
      if (!Master.GenericallyValidated)
        return;
      controller.SetData(IsExportBeforeDelete, IsRecycleBin, ExportLocation, IsCompressFile, (DeleteListsData.IncludeVersionType)SelectedVersion);

      if (!Validate())
      {
        return;
      }

      // After the action completes, Run is hidden and the results shown; ResetControls or
      // SetControls makes it visible again.
      controller.PerformAction();

       
      Master.showRunResults();
      btnRun.Visible = false;
       
    }

    /// <summary>
    /// Reset the form to the initial state
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnReset_Click(object sender, EventArgs e)
    {
      // go back to initial state
      ResetControls();
    }

    /// <summary>
    /// Use the Cancel Action Code
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnCancel_Click(object sender, EventArgs e)
    {

      // Cancellation goes by the master's TaskID, so it only affects the task the master is
      // tracking.
      ProgressMonitor monitor = new ProgressMonitor();
      monitor.Cancel(this.Master.TaskID);
      Master.SetStatus(xcAdminResources.Cancelling);
      
    }
    /// <summary>
    /// Hide the report control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnHide_Click(object sender, EventArgs e)
    {
      ToggleReport("", false);
    }
     
    /// <summary>
    /// Toggle the report control
    /// </summary>
    /// <param name="sUrl"></param>
    /// <param name="show"></param>
    protected void ToggleReport(String sUrl, Boolean show)
    {
      Master.ToggleReport(sUrl, show);
    }

    #endregion

    #region IView Methods

    /// <summary>
    /// Init the Controls with a clean slate
    /// </summary>
    public void InitControls()
    {
      // Sets up the page on a fresh load: list-only tree modes, the DeleteList job code for
      // scheduling, and default control values through SetControls(null).
      MenuCommon.PageLoad(this, false);
      Title = sRealTitle;
      Master.SetTitle(sRealTitle);
      Master.isSchedulingAvailable = true;      

      Master.pnlPicker.Visible = false;

      Master.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
      Master.Selection.TreeBuilder.trvTB.Mode = "LIST";
      
      Master.isSchedulingAvailable = true;
      Master.jobSchedule.ParentActionMode = "Action";
      Master.jobSchedule.sJobCode = "DeleteList";

      Master.enforcePolicy = true;
      
      // Mixed node types are disallowed in both the tree builder and the quick search.
      Master.Selection.TreeBuilder.QuickSearch.trv.minimumRank = 5;
      Master.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
      Master.Selection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
      Master.HelpLink = Help.DeleteLists;
      Master.runTimer = true;

      Master.runGeneric = Master.canRunAsync;
      Master.canCancel = Master.canRunAsync;
      btnCancel.Visible = false;
      // Reset must work even when the form holds invalid input, so it skips page validation.
      btnReset.CausesValidation = false;

      SetControls(null);
    }

    /// <summary>
    /// Populate the controls with the appropriate data
    /// </summary>
    /// <param name="data"></param>
    public void SetControls(DeleteListsData data)
    {
      btnCancel.Visible = false;
      btnRun.Visible = true;

      // With null data the defaults are: export on, recycle bin on, permanent delete off, the
      // controller's personal export location, version -1 and compress off.
      IsExportBeforeDelete = data != null ? data.IsExportLists : true;

      IsRecycleBin = data != null ? data.IsRecycleBin : true;
      IsPermanentDelete = data != null ? !data.IsRecycleBin : false;

      ExportLocation = data != null ? data.ExportLocation : controller.PersonalExportLocation;
      
      // The combo must be bound before SelectedVersion is set, because the setter searches the
      // bound items. If no item's value parses to -1, the null case selects nothing here.
      SetIncludeVersionsDDL();
      SelectedVersion = data != null ? (int)data.IncludeVersion : -1;

      IsCompressFile = data != null ? data.IsCompressFile : false;
    }

    /// <summary>
    /// Reset the Controls on the interface
    /// </summary>
    public void ResetControls()
    {
      Master.SetStatus(string.Empty);
      btnCancel.Visible = false;
      btnRun.Visible = true;

      // The report is hidden and pointed back at this page, and the job mode returns to Action,
      // before the controls get their defaults.
      string sRedirectUrl = CoreCommon.FSLayoutsBelvovan() + "xcDeleteLists.aspx";
      ToggleReport(sRedirectUrl, false);
      btnRun.Visible = true;
      Master.jobSchedule.ParentActionMode = "Action";
      SetControls(null);
      
    }

    /// <summary>
    /// Validate the page state and error message on an invalid state
    /// </summary>
    /// <returns></returns>
    public Boolean Validate()
    {
      // Stays null, so SetAlertProperties receives no control to focus.
      WebControl focusControl = null;
      
      // Returns false only when the controller is invalid and at least one alert message exists.
      // An invalid controller that reports no errors still passes.
      if(!controller.IsValid())
      {
        AlertMsgs.AddRange(controller.GetErrors());
        if (AlertMsgs.Count > 0)
        {
          SetAlertProperties(btnRun, Master.updButtons, focusControl);
          return false;
        }

      }
      
      return true;
    }

    /// <summary>
    /// Set any statuses on the page
    /// </summary>
    /// <example>
    /// "Completed at 12:00 PM"
    /// </example>
    /// <param name="message"></param>
    public void SetStatus(string message)
    {
      Master.SetStatus(message);
    }

    /// <summary>
    /// IViewControls interface method
    /// </summary>
    /// <param name="resourceKey"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object GetLocalResourceObject(string resourceKey, CultureInfo culture)
    {
      // Looks up a resource local to this page, keyed by its app-relative virtual path.
      return HttpContext.GetLocalResourceObject(this.Page.AppRelativeVirtualPath, resourceKey, culture);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Export Before Delete Checkbox Property
    /// </summary>
    public bool IsExportBeforeDelete
    {
      get
      {
        // Each property below looks its control up by ID on every access. A missing control makes
        // the getter return a fixed default: true for the export, recycle bin, permanent delete
        // and compress properties, and an empty string for ExportLocation.
        Control chkExportLists = FindControlRecursive(titleBoxExport, "chkExportLists");
        if (chkExportLists != null)
          return ((xcCheckBox)chkExportLists).Checked;
        return true;
      }
      set
      {
        Control chkExportLists = FindControlRecursive(titleBoxExport, "chkExportLists");
        if (chkExportLists != null)
          ((xcCheckBox)chkExportLists).Checked = value;
      }
    }

    /// <summary>
    /// Recycle Bin Radio Button Property
    /// </summary>
    public bool IsRecycleBin
    {
      get
      {
        Control rdbRecycleBin = FindControlRecursive(titleBoxDelete, "rdbRecycleBin");
        if (rdbRecycleBin != null)
          return ((xcRadioButton)rdbRecycleBin).Checked;
        return true;
      }
      set
      {
        Control rdbRecycleBin = FindControlRecursive(titleBoxDelete, "rdbRecycleBin");
        if (rdbRecycleBin != null)
          ((xcRadioButton)rdbRecycleBin).Checked = value;
      }
    }
    /// <summary>
    /// Permanent Delete Radio Button Property
    /// </summary>
    public bool IsPermanentDelete
    {
      get
      {
        Control rdbPermanentDelete = FindControlRecursive(titleBoxDelete, "rdbPermanentDelete");
        if (rdbPermanentDelete != null)
          return ((xcRadioButton)rdbPermanentDelete).Checked;
        return true;
      }
      set
      {
        Control rdbPermanentDelete = FindControlRecursive(titleBoxDelete, "rdbPermanentDelete");
        if (rdbPermanentDelete != null)
          ((xcRadioButton)rdbPermanentDelete).Checked = value;
      }
    }
    /// <summary>
    /// Export Location Textbox Property
    /// </summary>
    public string ExportLocation
    {
      get
      {
        Control txtBxFileLocation = FindControlRecursive(titleBoxExport, "txtBxFileLocation");
        if (txtBxFileLocation != null)
          return ((xcTextBox)txtBxFileLocation).Text;
        return string.Empty;
      }
      set
      {
        Control txtBxFileLocation = FindControlRecursive(titleBoxExport, "txtBxFileLocation");
        if (txtBxFileLocation != null)
          ((xcTextBox)txtBxFileLocation).Text = value;
      }
    }
    /// <summary>
    /// Export Compress Checkbox Property
    /// </summary>
    public bool IsCompressFile
    {
      get
      {
        Control chkCompress = FindControlRecursive(titleBoxExport, "chkCompress");
        if (chkCompress != null)
          return ((xcCheckBox)chkCompress).Checked;
         return true;
      }
      set
      {
        Control chkCompress = FindControlRecursive(titleBoxExport, "chkCompress");
        if (chkCompress != null)
          ((xcCheckBox)chkCompress).Checked = value;
      }
    }
    /// <summary>
    /// Drop Down List Of Version to Export
    /// </summary>
    public int SelectedVersion
    {
      get
      {
        Control ddlVersions = FindControlRecursive(titleBoxExport, "ddlVersions");
        if (ddlVersions != null)
        {
          // Enum.Parse is case-insensitive here and accepts either a member name or a numeric
          // string. It returns -1 when the combo is missing or has no selected item.
          RadComboBoxItem oSelVers = ((RadComboBox)ddlVersions).SelectedItem;
          if (oSelVers == null)
            return -1;
          else
            return (int)Enum.Parse(typeof(DeleteListsData.IncludeVersionType), oSelVers.Value, true);
        }
        else
          return -1;
      }
      set
      {
        Control ddlVersions = FindControlRecursive(titleBoxExport, "ddlVersions");
        if (ddlVersions != null)
        {
          // Selects the first item whose value parses to the given number; int.Parse throws if any
          // item checked before a match has a non-integer value.
          foreach (RadComboBoxItem item in ((RadComboBox)ddlVersions).Items.Cast<RadComboBoxItem>())
          {
            if (value == int.Parse(item.Value))
            {
              item.Selected = true;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Setting the number of version to be exported
    /// </summary>
    public void SetIncludeVersionsDDL()
    {
      // Clears and rebinds the version combo from the controller's list, taking the item text from
      // each entry's Key and the value from its Value.
      Control ddlVersions = FindControlRecursive(titleBoxExport, "ddlVersions");
      if (ddlVersions != null)
      {
        RadComboBox item = ((RadComboBox)ddlVersions);
        item.Items.Clear();
        item.DataSource = controller.IncludeVersionsList;
        item.DataValueField = "Value";
        item.DataTextField = "Key";
        item.DataBind();
      }
    }
    #endregion

    //-------------------------- private functions ---------------------------------------
    #region Internal Methods 
     
    private static Control FindControlRecursive(Control root, string id)
    {

      // Breadth-first search: the root is checked first, then each child's ID. Only children that
      // have their own children are queued for a later pass, since childless ones were already
      // checked. Returns null if nothing matches or the root is null.
      Control ret = root;
      LinkedList<Control> list = new LinkedList<Control>();
      while (ret != null)
      {
        if (ret.ID == id)
        {
          return ret; 
        }
        else
        {
          foreach (Control child in ret.Controls)
          {
            if (child.ID == id)
              return child;
            if (child.HasControls())
              list.AddLast(child);
          }
        }
        if (list.First == null)
          break;
        ret = list.First.Value;
        list.Remove(ret);
      }
      return null;
    }
    #endregion

    #region New Page Members
    /// <summary>
    /// Access the Master Page
    /// </summary>
    public xcAdminActions Master
    {
      // Casts the page's master to xcAdminActions, so a page placed under any other master throws
      // on first access.
      get { return (xcAdminActions)Page.Master; }
    }
    #endregion

    /// <summary>
    /// Key used to remove duplicate selection nodes: FARM, WAP, SITE and WEB nodes are compared by
    /// their level's GUID, and every other type, LIST and LIB included, by node.guid.
    /// </summary>
    private Func<PTTreeNode, object> theMatcher = (node) => node.type == "FARM" ? node.FARMGUID :
                                            node.type == "WAP" ? node.WAPGUID :
                                            node.type == "SITE" ? node.SITEGUID :
                                            node.type == "WEB" ? node.WEBGUID : (object)node.guid;
  }
}
