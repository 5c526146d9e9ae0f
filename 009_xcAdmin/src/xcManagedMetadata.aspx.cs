/*
 * Collects the settings for creating or filling a managed metadata column from a text column:
 * content type, source text column, target column, term set or default term, and column options.
 * On Run or on scheduling, the page copies every control into a CreateManagedMetadataData object
 * and hands it to the controller. It then asks the controller to validate and either performs the
 * action or serializes the data as job parameters. The controller calls back into the page's view
 * methods (SetTypes, SetColumns, EnableMMD and others) to fill the dropdowns and switch controls
 * on or off. The three field Guids survive postbacks in ViewState, while dryRunClicked lives only
 * for one request. Page_Init must run first, because it creates the controller and resolves the
 * controls that Page_Load and every handler use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Belvovan.Lib;
using Belvovan.CommonCore;
using xcAdmin.Logic;
using galsaRio.Logic;
using cpPresenter;
using cpPresenter.Presenter;
using cpPresenter.IView;
using xcAdmin;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint;
using xcAdmin.UserControls;

namespace xcAdmin
{
 public class xcManagedMetadata : xcPage, ICreateManagedMetadataView, xcIView
 {
  /// <summary>
  /// Created in Page_Init with this page as its view; every handler below delegates to it, so it
  /// must exist before Page_Load runs.
  /// </summary>
  private xcCreateManagedMetadataController controller;
  /// <summary>
  /// Plain field, so it is false on every new request unless btnDryRun_Click sets it earlier in the
  /// same request.
  /// </summary>
  private bool dryRunClicked = false;
  protected xcTextBox filterType;
  protected xcButton btnGetTypes;
  protected xcDropDownList typeDropDown;
  protected xcDropDownList columnDropDown;
  protected xcTextBox txtRename;
  public xcCheckBox chkOverwrite;
  public xcCheckBox chkAppend;
  public xcRadioButton rbDefaultTerm;
  public xcRadioButton rbBlank;
  public xcRadioButton rbSkipIt;
  protected xcDropDownList MMDDropDown;
  public xcTextBox txtDescription;
  public xcCheckBox chkRequireInfo;
  public xcCheckBox chkEnforceUnique;
  public xcCheckBox chkAdd2AllCts;
  public xcCheckBox chkAdd2DView;
  public xcCheckBox chkMultipleVal;
  public xcCheckBox chkFillin;
  public xcTaxonomyTree taxtreeMMDTermset;
  protected xcCPTaxonomyPicker taxCPControlWrapper;
  public xcLabel lblSelectedTerm;
  public xcRadioButton rbDisplayTerm;
  public xcRadioButton rbDisplayPath;
  public xcLabel lblDescription;
  public xcLabel lblTermset;
  public xcLabel lblMMDTerm;

  /// <summary>
  /// Backed by ViewState so it survives postbacks; returns Guid.Empty until something has been
  /// stored.
  /// </summary>
  public Guid FieldGuid
  {
   get
   {
    object o = ViewState["FieldGuid"];
    return o != null ? (Guid)o : Guid.Empty;
   }
   set
   {
    ViewState["FieldGuid"] = value;
   }
  }

  /// <summary>
  /// Read in Page_Load for both the browser title and the master page title.
  /// </summary>
  private string sRealTitle = xcAdminResources.CreateManagedMetadata;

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

  protected xcButton btnDryRun
  {
   get { return Master.btnDryRun; }
  }

  /// <summary>
  /// Guid of the source text column, resolved in jobSchedule_getParmsXML and copied into the data
  /// by InitializeDataFromPage; Guid.Empty when never set.
  /// </summary>
  public Guid TextFieldGuid
  {
   get
   {
    object o = ViewState["TextFieldGuid"];
    return o != null ? (Guid)o : Guid.Empty;
   }
   set
   {
    ViewState["TextFieldGuid"] = value;
   }
  }

  /// <summary>
  /// Guid of the target metadata column, resolved and consumed the same way as TextFieldGuid.
  /// </summary>
  public Guid MMDFieldGuid
  {
   get
   {
    object o = ViewState["MMDFieldGuid"];
    return o != null ? (Guid)o : Guid.Empty;
   }
   set
   {
    ViewState["MMDFieldGuid"] = value;
   }
  }

  private static Dictionary<string, Dictionary<string, List<string>>> contentTypeDict = null;

  protected UpdatePanel UpdatePanel1;
  protected xcTitleBox tbSelectColumn;
  protected UpdatePanel UpdatePanel2;
  protected xcTitleBox tbProperties;
  protected xcTitleBox tbOptions;

  /// <summary>
  /// Hides the base Master so the scheduling, selection and button members of xcAdminActions are
  /// reachable; the cast throws if the page runs under another master type.
  /// </summary>
  public new xcAdminActions Master
  {
   get { return (xcAdminActions)base.Master; }
  }

  /// <summary>
  /// The designer fields are reassigned from the title boxes' child controls, so all later code
  /// works with the instances nested inside tbSelectColumn, tbOptions and tbProperties.
  /// </summary>
  protected void Page_Init(object sender, EventArgs e)
  {
   //initialize MVP
   controller = new xcCreateManagedMetadataController(this, Master.ctrlr);
   filterType = (xcTextBox)tbSelectColumn.FindControl("filterType");
   btnGetTypes = (xcButton)tbSelectColumn.FindControl("btnGetTypes");
   typeDropDown = (xcDropDownList)tbSelectColumn.FindControl("typeDropDown");
   columnDropDown = (xcDropDownList)tbSelectColumn.FindControl("columnDropDown");
   txtRename = (xcTextBox)tbSelectColumn.FindControl("txtRename");

   chkOverwrite = (xcCheckBox)tbOptions.FindControl("chkOverwrite");
   chkAppend = (xcCheckBox)tbOptions.FindControl("chkAppend");
   rbDefaultTerm = (xcRadioButton)tbOptions.FindControl("rbDefaultTerm");
   rbBlank = (xcRadioButton)tbOptions.FindControl("rbBlank");
   rbSkipIt = (xcRadioButton)tbOptions.FindControl("rbSkipIt");

   MMDDropDown = (xcDropDownList)tbProperties.FindControl("MMDDropDown");
   txtDescription = (xcTextBox)tbProperties.FindControl("txtDescription");
   chkRequireInfo = (xcCheckBox)tbProperties.FindControl("chkRequireInfo");
   chkEnforceUnique = (xcCheckBox)tbProperties.FindControl("chkEnforceUnique");
   chkAdd2AllCts = (xcCheckBox)tbProperties.FindControl("chkAdd2AllCts");
   chkAdd2DView = (xcCheckBox)tbProperties.FindControl("chkAdd2DView");
   chkMultipleVal = (xcCheckBox)tbProperties.FindControl("chkMultipleVal");
   chkFillin = (xcCheckBox)tbProperties.FindControl("chkFillin");
   taxCPControlWrapper = (xcCPTaxonomyPicker)tbProperties.FindControl("taxonomyPickerCtrl");
   taxtreeMMDTermset = (xcTaxonomyTree)tbProperties.FindControl("taxtreeMMDTermset");
   rbDisplayTerm = (xcRadioButton)tbProperties.FindControl("rbDisplayTerm");
   rbDisplayPath = (xcRadioButton)tbProperties.FindControl("rbDisplayPath");
   lblDescription = (xcLabel)tbProperties.FindControl("lblDescription");
   lblTermset = (xcLabel)tbProperties.FindControl("lblTermset");
   lblMMDTerm = (xcLabel)tbProperties.FindControl("lblMMDTerm");
  }

  /// <summary>
  /// Event handlers are attached on every request because dynamically added handlers are not kept
  /// between postbacks; controller.InitView comes last so it sees a fully wired page.
  /// </summary>
  protected void Page_Load(object sender, EventArgs e)
  {
   // Do not delete: sRealTitle is used to generate the page title
   Title = sRealTitle;
   Master.SetTitle(sRealTitle);
   Master.isDryRunVisible = true;
   btnDryRun.Click += new EventHandler(btnDryRun_Click);
   // Add event handlers for Scheduling
   Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
   Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
   Master.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(SelectionChanged);

   // When the master can run asynchronously, Run and Cancel are not wired here; InitControls also
   // derives runGeneric and canCancel from the same flag.
   if (!Master.canRunAsync)
   {
    btnCancel.Click += new EventHandler(btnCancel_Click);
   }
   btnReset.Click += new EventHandler(btnReset_Click);
   if (!Master.canRunAsync)
   {
    btnRun.Click += new EventHandler(btnRun_Click);
   }
   // treeTermset is looked up by id inside the taxonomy tree and can be null, so node clicks are
   // only hooked when it is found.
   if (treeTermset != null)
   {
    treeTermset.NodeClick += new Telerik.Web.UI.RadTreeViewEventHandler(OnTermsetNodeChanged);
   }
   controller.InitView(IsPostBack);

  }

  protected void onTypeSelected(object sender, EventArgs e)
  {
   controller.fillColumnDropDown();
  }

  /// <summary>
  /// Picking a target column changes which properties are editable, so the controller re-evaluates
  /// controls and any term set selection is cleared.
  /// </summary>
  protected void onMMDSelected(object sender, EventArgs e)
  {
   controller.EnableControls();
   taxtreeMMDTermset.TreeControl.UnselectAllNodes();
  }

  protected void onMMDTextChanged(object sender, EventArgs e)
  {
   controller.EnableControls();
   taxtreeMMDTermset.TreeControl.UnselectAllNodes();
  }

  /// <summary>
  /// A new site or list selection invalidates the loaded term stores and content types, so both are
  /// reloaded.
  /// </summary>
  protected void SelectionChanged(object sender, EventArgs e)
  {
   taxtreeMMDTermset.LoadTermStoresAndGroups();
   controller.resetTypes();
  }

  protected void SetMultipleValues(Object sender, EventArgs e)
  {
   controller.allowMultipleValues();
  }

  protected void SetEnforceUnique(object sender, EventArgs e)
  {
   controller.EnforceUnique();
  }

  protected void getTypes(object sender, EventArgs e)
  {
   // The filter text is lowercased before the controller searches for content types.
   controller.getTypes(filterType.Text.ToLower());
  }

  protected void OnOverwriteChanged(object sender, EventArgs e)
  {
   controller.setAppend();
  }

  /// <summary>
  /// Runs after the schedule form loads. On the first request it fills columns, and in Update mode
  /// it restores the saved parameters and selection into the page.
  /// </summary>
  protected void jobSchedule_AfterLoad(object sender, EventArgs e)
  {
   if (!IsPostBack)
   {
    controller.fillColumnDropDown();  
   }
   
   if (!IsPostBack && (Master.jobSchedule.FormMaintMode == "Update"))
   {
    string parms = Master.jobSchedule.parmXML;
    controller.DeserializeData(parms);
    Master.Selection.Refresh(Master.jobSchedule.selectionList);
   }
  }

  /// <summary>
  /// Resolves both column Guids before building the data, so the serialized parameters carry them.
  /// If validation fails, e.isGood is false and parmXML and selectionXML are left untouched.
  /// </summary>
  protected void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
  {
   MMDFieldGuid = controller.GetfieldID(typeDropDown.Text, "METADATA", MMDDropDown.Text);
   TextFieldGuid = controller.GetfieldID(typeDropDown.Text, "Text", columnDropDown.Text);

   CreateManagedMetadataData Data = new CreateManagedMetadataData();
   InitializeDataFromPage(Data);
   controller.SetData(Data);

   if (!Validate())
   {
    e.isGood = false;
    return;
   }
   Master.jobSchedule.parmXML = controller.SerializeData();
   Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection(Master.getSelection());
   e.isGood = true;
  }

  protected void btnDryRun_Click(object sender, EventArgs e)
  {
   // The flag is set before the run is triggered, so data built later in this request records a
   // dry run.
   dryRunClicked = true;
   Master.RunClickWithValidation();
  }

  protected void btnRun_Click(object sender, EventArgs e)
  {
   // Nothing is built or validated unless the master's generic checks have passed.
   if (!Master.GenericallyValidated)
   {
    return;
   }

   CreateManagedMetadataData Data = new CreateManagedMetadataData();
   InitializeDataFromPage(Data);
   controller.SetData(Data);

   if (!Validate())
   {
    return;
   }

   // After the action, Run and Dry Run are hidden; ResetControls is what shows them again.
   controller.PerformAction();

   Master.showRunResults();
   btnRun.Visible = false;
   btnDryRun.Visible = false;
  }

  protected void btnReset_Click(object sender, EventArgs e)
  {
   ResetControls();
  }

  /// <summary>
  /// Asks the progress monitor to cancel the task the master is tracking and shows a cancelling
  /// status; the run itself is not stopped here.
  /// </summary>
  protected void btnCancel_Click(object sender, EventArgs e)
  {
   ProgressMonitor Status = new ProgressMonitor();
   Status.Cancel(Master.TaskID);
   Master.SetStatus(xcAdminResources.Cancelling);
  }

  public xcTreeView treeTermset
  {
   get 
   { 
    return (taxtreeMMDTermset.FindControl("xcTree") as xcTreeView);
   }
  }

  /// <summary>
  /// Only TermSet and Term nodes feed the term picker; clicking any other node type (for example a
  /// store or group) clears the tree selection. For a term, the picker gets the term and its term
  /// set; for a term set, the term is cleared. Ids are only reassigned when they differ from the
  /// current ones, and the picker is reset either way.
  /// </summary>
  private void OnTermsetNodeChanged(object sender, EventArgs e)
  {
   if (taxtreeMMDTermset.SelectedObjectType == "TermSet" || taxtreeMMDTermset.SelectedObjectType == "Term")
   {
    taxCPControlWrapper.TermStoreId = taxtreeMMDTermset.TermStoreId;
    if (taxtreeMMDTermset.SelectedObjectType == "Term")
    {
     if (!taxtreeMMDTermset.SelectedObjectId.Equals(taxCPControlWrapper.TermId))
     {
      taxCPControlWrapper.TermId = taxtreeMMDTermset.SelectedObjectId;
      taxCPControlWrapper.TermSetId = taxtreeMMDTermset.SelectedObjectTermSetId;
     }
    }
    else
    {
     taxCPControlWrapper.TermId = Guid.Empty;
     if (!taxtreeMMDTermset.SelectedObjectId.Equals(taxCPControlWrapper.TermSetId))
     {
      taxCPControlWrapper.TermSetId = taxtreeMMDTermset.SelectedObjectId;
     }
    }
    taxCPControlWrapper.Reset();
   }
   else
   {
    treeTermset.UnselectAllNodes();
   }

  }

  /// <summary>
  /// Copies every control value into the data object the controller validates and serializes. Term
  /// set fields are filled only when a tree node is selected, and term fields only when the picker
  /// has text and at least one selected Guid; otherwise those members keep whatever the new object
  /// holds.
  /// </summary>
  protected void InitializeDataFromPage(CreateManagedMetadataData Data)
  {
   Data.overwriteTerms = chkOverwrite.Checked;
   Data.appendTerms = chkAppend.Checked;
   Data.bUseDefaultValue = rbDefaultTerm.Checked;
   Data.bUseBlank = rbBlank.Checked;
   Data.bSkipIt = rbSkipIt.Checked;
   Data.bDryRun = dryRunClicked;
   Data.ContentTypeName = typeDropDown.Text;
   Data.SelectedSrcColumn = columnDropDown.Text;
   Data.TextFieldGuid = TextFieldGuid;
   Data.RenamedColumnName = txtRename.Text;
   Data.MMDColumnName = MMDDropDown.Text;
   Data.MMDFieldGuid = MMDFieldGuid;

   Data.TermPickerText = taxCPControlWrapper.Text;
   // The picker text serves as both the displayed picker text and the default term value.
   Data.defaultTerm = taxCPControlWrapper.Text;
   if (!string.IsNullOrEmpty(taxtreeMMDTermset.SelectedObjectName))
   {
    Data.termsetName = taxtreeMMDTermset.SelectedObjectName;
    Data.termsetType = taxtreeMMDTermset.SelectedObjectType;
    Data.termset_TermstoreID = taxtreeMMDTermset.TermStoreId;
    Data.termset_TermsetID = taxtreeMMDTermset.TermSetId;
    // Only a Term node has a term id; for a TermSet node this stays Guid.Empty.
    Data.termset_TermID = taxtreeMMDTermset.SelectedObjectType == "Term" ? taxtreeMMDTermset.SelectedObjectId : Guid.Empty;
   }

   if (!string.IsNullOrEmpty(taxCPControlWrapper.Text) && taxCPControlWrapper.SelectedGuids.Count > 0)
   {
    Data.term_TermsetID = taxCPControlWrapper.TermSetId;
    Data.termName = taxCPControlWrapper.Text;
    // Only the first selected Guid is used, even if the picker holds several.
    Data.termId = taxCPControlWrapper.SelectedGuids[0];
    Data.term_TermstoreID = taxCPControlWrapper.TermStoreId;
   }
   Data.Description = txtDescription.Text;
   Data.bRequireInfo = chkRequireInfo.Checked;
   Data.bEnforceUnique = chkEnforceUnique.Checked;
   Data.bAddtoAllContentTypes = chkAdd2AllCts.Checked;
   Data.bAddtoDefaultView = chkAdd2DView.Checked;
   Data.bAllowMultiple = chkMultipleVal.Checked;
   Data.bAllowFillIn = chkFillin.Checked;
   Data.bDisplayPath = rbDisplayPath.Checked;
   Data.bDisplayTerm = rbDisplayTerm.Checked;
  }

  protected void ToggleReport(string sUrl, bool show)
  {
   Master.ToggleReport(sUrl, show);
  }

  #region ICreateManagedMetadataView Implemantations

  #region xcIView Members

  /// <summary>
  /// Called through the view interface when the page starts. It configures the master for this job
  /// (job code, list-mode selection tree, help link, timer) and ends with ResetControls to set
  /// defaults.
  /// </summary>
  public void InitControls()
  {
   MenuCommon.PageLoad(this, false);
   //load buttons and menus
   Master.isSchedulingAvailable = true;
   Master.jobSchedule.sJobCode = "CreateManagedMetadata";
   Master.jobSchedule.ParentActionMode = "Action";
   Master.pnlPicker.Visible = false;
   Master.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
   Master.Selection.TreeBuilder.trvTB.Mode = "LIST";
   Master.Selection.TreeBuilder.QuickSearch.trv.UseSecurityTrimming = false;
   Master.HelpLink = Resources.Help.CreateManagedMetadata;
   Master.runTimer = true;
   // Generic running and cancelling follow the async flag, matching the handler wiring in
   // Page_Load.
   Master.runGeneric = Master.canRunAsync;
   Master.canCancel = Master.canRunAsync;
   btnCancel.Visible = false;
   // Reset must work even when the form is invalid.
   btnReset.CausesValidation = false;
   ResetControls();
  }

  public List<PTTreeNode> SelectionList
  {
   get
   {
    return Master.SelectionList;
   }
  }
  #endregion

  /// <summary>
  /// Applies saved data only on the first request, so values posted by the user are never
  /// overwritten. Type is set before column, and column before target, because each step fills the
  /// list the next one selects from.
  /// </summary>
  public void SetControls(CreateManagedMetadataData data)
  {
   if (!IsPostBack)
   {
    dryRunClicked = false;
    chkOverwrite.Checked = data.overwriteTerms;
    chkAppend.Checked = data.appendTerms;
    rbDefaultTerm.Checked = data.bUseDefaultValue;
    rbBlank.Checked = data.bUseBlank;
    rbSkipIt.Checked = data.bSkipIt;
    SetSelectedType(data.ContentTypeName);
    SetSelectedColumn(data.SelectedSrcColumn);
    SetTargetColumn(data.MMDColumnName);
    txtRename.Text = data.RenamedColumnName;
    txtDescription.Text = data.Description;
    chkRequireInfo.Checked = data.bRequireInfo;
    chkEnforceUnique.Checked = data.bEnforceUnique;
    chkAdd2AllCts.Checked = data.bAddtoAllContentTypes;
    chkAdd2DView.Checked = data.bAddtoDefaultView;
    chkMultipleVal.Checked = data.bAllowMultiple;
    chkFillin.Checked = data.bAllowFillIn;
    rbDisplayTerm.Checked = data.bDisplayTerm;
    rbDisplayPath.Checked = data.bDisplayPath;
    taxtreeMMDTermset.TreeControl.UnselectAllNodes();
    taxtreeMMDTermset.TreeControl.CollapseAllNodes();
    // Expands the first root node, which assumes the tree has at least one node after loading.
    taxtreeMMDTermset.TreeControl.Nodes[0].Expanded = true;
    taxCPControlWrapper.Reset();
   }
  }

  /// <summary>
  /// Selects the item whose text equals name. If no item matches, the lookup gives nothing, the
  /// Selected assignment throws, and the catch adds name as a new item and selects it, so a saved
  /// target column always shows. Controls are then re-evaluated for that column.
  /// </summary>
  private void SetTargetColumn(string name)
  {
   try
   {
    MMDDropDown.ClearSelection();
    MMDDropDown.Items.FindItem(item => { return item.Text == name; }).Selected = true;
    MMDDropDown.Text = name;
   }
   catch
   {
    MMDDropDown.Items.Add(new Telerik.Web.UI.RadComboBoxItem(name));
    MMDDropDown.Items.FindItem(item => { return item.Text == name; }).Selected = true;
    MMDDropDown.Text = name;
   }
   controller.EnableControls();
   taxtreeMMDTermset.TreeControl.UnselectAllNodes();
  }

  /// <summary>
  /// The column list is refilled for the current type first; if name is not in it, the thrown
  /// exception is swallowed and the selection stays cleared.
  /// </summary>
  private void SetSelectedColumn(string name)
  {
   try
   {
    controller.fillColumnDropDown();
    columnDropDown.ClearSelection();
    columnDropDown.Items.FindItem(item => { return item.Text == name; }).Selected = true;
    columnDropDown.Text = name;
   }
   catch
   {
   }
  }

  /// <summary>
  /// Unlike the getTypes handler, the filter text is passed here without lowercasing.
  /// </summary>
  private void SetSelectedType(string name)
  {
   // make sure that the types has been loaded before setting the selection.
   if(typeDropDown.Items.Count == 0)
   {
    controller.getTypes(filterType.Text);
   }
   try
   {
    typeDropDown.ClearSelection();
    typeDropDown.Items.FindItem(item => { return item.Text == name; }).Selected = true;
    typeDropDown.Text = name;
   }
   catch
   {
   }
  }

  /// <summary>
  /// Restores defaults: skip is the fallback choice, new columns are added to all content types and
  /// the default view, and the term is displayed without its path. Column lists are cleared and
  /// then refilled by the controller, the report is hidden, and both update panels are refreshed.
  /// </summary>
  public void ResetControls()
  {
   btnDryRun.Visible = true;
   Master.SetStatus("");
   btnCancel.Visible = false;
   btnRun.Visible = true;
   chkOverwrite.Checked = false;
   chkAppend.Checked = false;
   rbDefaultTerm.Checked = false;
   rbBlank.Checked = false;
   rbSkipIt.Checked = true;
   columnDropDown.Items.Clear();
   columnDropDown.Text = "";
   txtRename.Text = "";
   MMDDropDown.Items.Clear();
   MMDDropDown.Text = "";
   txtDescription.Text = "";
   chkEnforceUnique.Checked = false;
   chkAdd2DView.Checked = true;
   chkAdd2AllCts.Checked = true;
   controller.fillColumnDropDown();
   chkRequireInfo.Checked = false;
   chkMultipleVal.Checked = false;
   chkFillin.Checked = false;
   rbDisplayTerm.Checked = true;
   rbDisplayPath.Checked = false;
   taxtreeMMDTermset.TreeControl.UnselectAllNodes();
   taxCPControlWrapper.Reset();

   EnableMMDControls(true);
   string reportUrl = galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcManagedMetadata.aspx";
   ToggleReport(reportUrl, false);
   //reset IsParent to true in case user ran create MMD and then clicked reset without navigating away from page.
   Master.jobSchedule.ParentActionMode = "Action";
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  /// <summary>
  /// Returns false only when the controller reports invalid data and the alert list then holds at
  /// least one message; those messages are shown against btnRun.
  /// </summary>
  public bool Validate()
  {
   WebControl errorControl = null;
   if (!controller.IsValid())
   {
    AlertMsgs.AddRange(controller.GetErrors());
    if (AlertMsgs.Count > 0)
    {
     SetAlertProperties(btnRun, Master.updButtons, errorControl);
     return false;
    }
   }
   return true;
  }

  public void SetStatus(string message)
  {
   Master.SetStatus(message);
  }

  #region ICreateMMDView Members

  /// <summary>
  /// The target dropdown follows the same typing rule as the source column dropdown, so a new
  /// target name can be typed.
  /// </summary>
  public void ColumnAllowTyping(bool canType)
  {
   columnDropDown.AllowCustomText = canType;
   MMDDropDown.AllowCustomText = canType;
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  public void TypeAllowTyping(bool canType)
  {
   typeDropDown.AllowCustomText = canType;
   MMDDropDown.AllowCustomText = canType;
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  public void ClearColumns()
  {
   columnDropDown.Items.Clear();
   columnDropDown.Text = "";
   MMDDropDown.Items.Clear();
   MMDDropDown.Text = "";
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  public void ClearTypes()
  {
   typeDropDown.Items.Clear();
   typeDropDown.Text = "";
   MMDDropDown.Items.Clear();
   MMDDropDown.Text = "";
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  /// <summary>
  /// Sorts the caller's list in place, selects the first name as the combo text, and sorts the
  /// items again in the control. For example, ["Task", "Document"] gives items Document, Task with
  /// text Document.
  /// </summary>
  public void SetTypes(List<string> names)
  {
   typeDropDown.Items.Clear();
   names.Sort();
   foreach (string name in names)
   {
    typeDropDown.Items.Add(new Telerik.Web.UI.RadComboBoxItem(name));
   }
   if (names.Count > 0)
   {
    typeDropDown.Text = names[0];
   }
   typeDropDown.SortItems();
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  public string GetColumnType()
  {
   return "TEXT";
  }

  /// <summary>
  /// Falls back to the typed text when no item is selected, which happens when custom text is
  /// allowed.
  /// </summary>
  public string GetColumnName()
  {
   if (columnDropDown.SelectedItem != null)
   {
    return columnDropDown.SelectedItem.Text;
   }
   else
   {
    return columnDropDown.Text;
   }
  }

  public string GetContentType()
  {
   return typeDropDown.Text;
  }

  public void SetMMDColumn(ManagedMetadataColumnValues columnSet)
  {
  }

  /// <summary>
  /// Both lists are emptied first. If the current column text equals the Select placeholder, the
  /// method stops there, leaving both lists empty and the panels not updated.
  /// </summary>
  public void SetColumns(List<string> names, List<string> mmdNames)
  {
   columnDropDown.Items.Clear();
   MMDDropDown.Items.Clear();
   if (GetColumnName() == xcAdminResources.Select)
   {
    return;
   }
   foreach (string name in names)
   {
    columnDropDown.Items.Add(new Telerik.Web.UI.RadComboBoxItem(name));
   }
   foreach (string name in mmdNames)
   {
    MMDDropDown.Items.Add(new Telerik.Web.UI.RadComboBoxItem(name));
   }
   columnDropDown.SortItems();
   MMDDropDown.SortItems();
   UpdatePanel2.Update();
   UpdatePanel1.Update();
  }

  /// <summary>
  /// A case-insensitive match of the typed target against the existing items means the column
  /// already exists. Example: items ["Region"] and text "region" give EditColumns false, so
  /// property controls are locked and overwrite and append are enabled. No match means a new
  /// column: overwrite and append are cleared and the term label is shown.
  /// </summary>
  public void EnableMMD()
  {
   string sColumnName = MMDDropDown.Text;
   bool EditColumns = true;

   for (int i = 0; i < MMDDropDown.Items.Count; i++)
   {
    if (MMDDropDown.Items[i].Text.ToString().ToLower() == sColumnName.ToLower())
    {
     EditColumns = false;
     break;
    }
   }
   if (EditColumns == true)
   {
    chkOverwrite.Checked = false;
    chkAppend.Checked = false;
   }
   EnableMMDControls(EditColumns);
   SetAppendCheckBox();
   lblMMDTerm.Visible = EditColumns;
   UpdatePanel2.Update();
  }

  /// <summary>
  /// Append is allowed only when the existing target field accepts multiple values and overwrite is
  /// unchecked; otherwise it is unchecked and disabled.
  /// </summary>
  public void SetAppendCheckBox()
  {
   if (!controller.DoesSelectedFieldAllowMultiValues(typeDropDown.Text, "METADATA", MMDDropDown.Text) ||
    chkOverwrite.Checked == true)
   {
    chkAppend.Checked = false;
    chkAppend.Enabled = false;
   }
   else
   {
    chkAppend.Enabled = true;
   }
  }

  /// <summary>
  /// true means a new column: property and term set controls and the term picker are enabled, while
  /// overwrite and append, which only apply to an existing column, are disabled. The picker is
  /// reset in both cases.
  /// </summary>
  public void EnableMMDControls(bool bNewCol)
  {
   lblDescription.Enabled = bNewCol;
   txtDescription.Enabled = bNewCol;
   chkRequireInfo.Enabled = bNewCol;
   chkEnforceUnique.Enabled = bNewCol;
   chkAdd2AllCts.Enabled = bNewCol;
   chkAdd2DView.Enabled = bNewCol;
   chkMultipleVal.Enabled = bNewCol;
   chkFillin.Enabled = bNewCol;
   rbDisplayTerm.Enabled = bNewCol;
   rbDisplayPath.Enabled = bNewCol;
   lblTermset.Enabled = bNewCol;
   taxtreeMMDTermset.TreeControl.Enabled = bNewCol;
   // SetAppendCheckBox may disable append again after this, depending on the field and the
   // overwrite box.
   chkOverwrite.Enabled = !bNewCol;
   chkAppend.Enabled = !bNewCol;
   taxCPControlWrapper.Visible = bNewCol;
   taxCPControlWrapper.Reset();
  }

  /// <summary>
  /// Multiple values and enforce unique exclude each other; checking multiple values clears and
  /// locks enforce unique.
  /// </summary>
  public void SetAllowMultipleCheckbox()
  {
   if (chkMultipleVal.Checked)
   {
    chkEnforceUnique.Checked = false;
    chkEnforceUnique.Enabled = false;
   }
   else
   {
    chkEnforceUnique.Enabled = true;
   }
   UpdatePanel2.Update();
  }

  public void EnableAppendCheckbox()
  {
   SetAppendCheckBox();
  }

  /// <summary>
  /// The mirror of SetAllowMultipleCheckbox: checking enforce unique clears and locks multiple
  /// values.
  /// </summary>
  public void SetEnforceUniqueCheckbox()
  {
   if (chkEnforceUnique.Checked)
   {
    chkMultipleVal.Checked = false;
    chkMultipleVal.Enabled = false;
   }
   else
   {
    chkMultipleVal.Enabled = true;
   }
   UpdatePanel2.Update();
  }

  #endregion

  #endregion

 }

}
