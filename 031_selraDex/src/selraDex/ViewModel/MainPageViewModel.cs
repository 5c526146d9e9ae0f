/*
 * Backs a reporting page: it fetches the data-set names and the action menus from a service, loads
 * the chosen data set into a DataTable shown in a grid, and builds charts, CSV text and printouts
 * from it. Initialize sends two async requests through ReportDataModel, whose completion handlers
 * are wired in the constructor. When exactly one data set is allowed, it opens once both the names
 * and the menus have arrived. Every data-set result is cached by name in CachedDataSets, together
 * with its grid-layout settings. Named layouts are picked, saved and deleted through the
 * SavedNames list, with the SavingConfiguration flag linking a "<NEW>" choice to the next save and
 * its completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml.Schema;
using selraDex.Model;
using selraDex.SLClient;
using selraDex.Helpers;
using selraDex.Resources;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Browser;

using galsaRio.Logic ;
using Telerik.Windows.Controls.Charting;
using Telerik.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.Settings;
using Telerik.Windows.Data;
using System.Windows.Printing;
using System.IO.IsolatedStorage;
using Telerik.Data;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using System.Windows.Threading;
using Belvovan.xcSLUILib;
using Belvovan.xcSLUILib.Model;

namespace selraDex.ViewModel
{
    /// <summary>
    /// NonShared creation policy makes MEF build a separate instance for each import, so no state
    /// is shared between two pages.
    /// </summary>
    [Export("MainPageViewModel"), PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class MainPageViewModel : ViewModelBase
    {
        #region Events

        /// <summary>
        /// These events are raised with a null sender and null arguments once the matching async
        /// completion or data load has been processed.
        /// </summary>
        public event EventHandler MenuLoaded;
        public event EventHandler GridDataLoaded;
        public event EventHandler GridSettingsLoaded;
        public event EventHandler GridSettingsSaved;
        public event EventHandler GridSettingsDeleted;
        public event EventHandler GridSettingsNotDeleted;

        #endregion


        #region Private Variables
        /// <summary>
        /// Holds the loading message, the "Total Loaded" row count or the text of a caught
        /// exception.
        /// </summary>
        private string status = "";
        private string newConfig = "";
        /// <summary>
        /// Data-set names only; client_GetDSNamesCompleted strips the trailing central URL and
        /// animation flag before storing them.
        /// </summary>
        private List<string> choices = new List<string>();
        private List<ChoiceItem> xcolumns = new List<ChoiceItem>();
        private List<ChoiceItem> ycolumns = new List<ChoiceItem>();
        /// <summary>
        /// After LoadGridData this holds "&lt;SELECT&gt;" first, then the saved layout names, then
        /// "&lt;NEW&gt;" last.
        /// </summary>
        private List<ChoiceItem> savednames = new List<ChoiceItem>();

        private DataTable gridData = new DataTable();
        private ObservableCollection<MenuItem> menuData = new ObservableCollection<MenuItem>();
        /// <summary>
        /// Full menu built from the service; LoadGridData copies entries from it by index, so its
        /// order must follow model.tops.
        /// </summary>
        private ObservableCollection<MenuItem> menuDataHolder = new ObservableCollection<MenuItem>();

        /// <summary>
        /// Three radio groups: chart type, chart source rows and print rows; the constructor starts
        /// them at Bar, Page and Page.
        /// </summary>
        private bool rbDispBarSelected = false;
        private bool rbDispLineSelected = false;
        private bool rbDispPieSelected = false;

        private bool rbSourcePageSelected = false;
        private bool rbSourceSelectedSelected = false;
        private bool rbSourceAllSelected = false;

        private bool rbPrintPageSelected = false;
        private bool rbPrintSelectedSelected = false;
        private bool rbPrintAllSelected = false;

        /// <summary>
        /// Public fields next to notifying properties; writing the field directly skips the change
        /// notification.
        /// </summary>
        public ChoiceItem selectedX = null;
        public ChoiceItem selectedY = null;
        public ChoiceItem selectedconfig = null;
        /// <summary>
        /// Row cap for chart data; the constructor sets it to 100, and a value of 0 or less applies
        /// no cap (see GetSourceData).
        /// </summary>
        public int limitedTo = 0;
        private bool hideGuids = false;
        private bool hideAnime = false;
        private bool isBusy = false;
        public string ReportName = "" ;
        private ObservableCollection<ColumnSettings> colset = new ObservableCollection<ColumnSettings>();
        /// <summary>
        /// Target of the last menu click; model_SetChachedSelectionCompleted appends returned
        /// metadata to it before opening the window.
        /// </summary>
        private string sURLRequested = "";
        /// <summary>
        /// Created on the first save or load from whichever grid is passed then, and reused by
        /// later calls and by GetCSVData.
        /// </summary>
        private RadGridViewSettings GridSettings ;
        private string sCentralURL = "";
        /// <summary>
        /// Set when "&lt;NEW&gt;" is chosen; it routes the next SaveDataSetSettings to a new named
        /// record and is read and cleared by the save completion.
        /// </summary>
        private bool SavingConfiguration = false;
        /// <summary>
        /// Print paging state shared between onPrintDataGrid and doc_PrintPage.
        /// </summary>
        private double offsetY;
        private double totalHeight;
        private Canvas canvas;
        private RadGridView grid;

        private ReportDataModel model = new ReportDataModel();
        public string SelectedDSName = "";
        /// <summary>
        /// The first result for a name is kept; its Settings can later be replaced by
        /// model_GetGridSettingsCompleted or modified by the save paths.
        /// </summary>
        private Dictionary<string, DataSetDataContract> CachedDataSets = new Dictionary<string, DataSetDataContract>();
        /// <summary>
        /// Set by OnOK and cleared when settings load; SavedConfigurationEdited uses it to snap the
        /// selection back to the first saved-name entry.
        /// </summary>
        private bool SavedConfigurationChosen = false;
        #endregion

        #region Properties
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                RaisePropertyChanged("Status");
            }
        }
        public string NewConfig
        {
            get
            {
                return newConfig;
            }
            set
            {
                newConfig = value;
                RaisePropertyChanged("NewConfig");
            }
        }
        /// <summary>
        /// client_GetDSNamesCompleted writes the backing field and raises "Choices" itself after
        /// trimming the list.
        /// </summary>
        public List<string> Choices
        {
            get
            {
                return choices;
            }
            set 
            {
                choices = value;
                RaisePropertyChanged("Choices"); 
            }
        }

        public List<ChoiceItem> XColumns
        {
            get
            {
                return xcolumns;
            }
            set
            {
                xcolumns = value;
                RaisePropertyChanged("XColumns");
            }
        }

        public List<ChoiceItem> YColumns
        {
            get
            {
                return ycolumns;
            }
            set
            {
                ycolumns = value;
                RaisePropertyChanged("YColumns");
            }
        }

        public List<ChoiceItem> SavedNames
        {
            get
            {
                return savednames;
            }
            set
            {
                savednames = value;
                RaisePropertyChanged("SavedNames");
            }
        }

        /// <summary>
        /// Replaced as a whole by LoadGridData; chart, CSV, select-all and customize code all read
        /// the current table.
        /// </summary>
        public DataTable GridData
        {
            get
            {
                return gridData;
            }
            set
            {
                gridData = value;
                RaisePropertyChanged("GridData");
            }
        }

        public ObservableCollection<MenuItem> MenuData
        {
            get
            {
                return menuData;
            }
            set
            {
                menuData = value;
                RaisePropertyChanged("MenuData");
            }
        }
         

        public bool RbDispBarSelected
        {
            get
            {
                return rbDispBarSelected;
            }
            set
            {
                rbDispBarSelected = value;
                RaisePropertyChanged("RbDispBarSelected");
            }
        }

        public bool RbDispLineSelected
        {
            get
            {
                return rbDispLineSelected;
            }
            set
            {
                rbDispLineSelected = value;
                RaisePropertyChanged("RbDispLineSelected");
            }
        }

        public bool RbDispPieSelected
        {
            get
            {
                return rbDispPieSelected;
            }
            set
            {
                rbDispPieSelected = value;
                RaisePropertyChanged("RbDispPieSelected");
            }
        }

        public bool RbSourcePageSelected
        {
            get
            {
                return rbSourcePageSelected;
            }
            set
            {
                rbSourcePageSelected = value;
                RaisePropertyChanged("RbSourcePageSelected");
            }
        }

        public bool RbSourceSelectedSelected
        {
            get
            {
                return rbSourceSelectedSelected;
            }
            set
            {
                rbSourceSelectedSelected = value;
                RaisePropertyChanged("RbSourceSelectedSelected");
            }
        }

        public bool RbSourceAllSelected
        {
            get
            {
                return rbSourceAllSelected;
            }
            set
            {
                rbSourceAllSelected = value;
                RaisePropertyChanged("RbSourceAllSelected");
            }
        }

        public bool RbPrintPageSelected
        {
            get
            {
                return rbPrintPageSelected;
            }
            set
            {
                rbPrintPageSelected = value;
                RaisePropertyChanged("RbPrintPageSelected");
            }
        }

        public bool RbPrintSelectedSelected
        {
            get
            {
                return rbPrintSelectedSelected;
            }
            set
            {
                rbPrintSelectedSelected = value;
                RaisePropertyChanged("RbPrintSelectedSelected");
            }
        }

        public bool RbPrintAllSelected
        {
            get
            {
                return rbPrintAllSelected;
            }
            set
            {
                rbPrintAllSelected = value;
                RaisePropertyChanged("RbPrintAllSelected");
            }
        }

        public ChoiceItem SelectedX { 
            get
            {
                return selectedX;
            }
            set
            {
                selectedX = value;
                RaisePropertyChanged("SelectedX");
            }
        }

        public ChoiceItem SelectedY {
            get
            {
                return selectedY;
            }
            set
            {
                selectedY = value;
                RaisePropertyChanged("SelectedY");
            }
        }

        public ChoiceItem SelectedConfig {
            get
            {
                return selectedconfig;
            }
            set
            {
                selectedconfig = value;
                RaisePropertyChanged("SelectedConfig");
            }
        }

        /// <summary>
        /// Used by GetSourceData only when its limit flag is true, so charts are capped and
        /// printing is not.
        /// </summary>
        public int LimitedTo
        {
            get
            {
                return limitedTo;
            }
            set
            {
                limitedTo = value;
                RaisePropertyChanged("LimitedTo");
            }
        }

        public bool HideGuids
        {
            get
            {
                return hideGuids;
            }
            set
            {
                hideGuids = value;
                RaisePropertyChanged("HideGuids");
            }
        }

        public bool HideAnime
        {
            get
            {
                return hideAnime;
            }
            set
            {
                hideAnime = value;
                RaisePropertyChanged("HideAnime");
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Working list for the column-customize dialog: OnCustomize fills it and ShowHideColumns
        /// applies it to the grid.
        /// </summary>
        public ObservableCollection<ColumnSettings> ColumnSets
        {
            get
            {
                return colset;
            }
            set
            {
                colset = value;
                RaisePropertyChanged("ColumnSets");
            }
        }
        #region RelayCommand

        /// <summary>
        /// Commands are created lazily on first access and then reused.
        /// </summary>
        RelayCommand<Telerik.Windows.Controls.SelectionChangedEventArgs> _DSNameCahnged;
        public RelayCommand<Telerik.Windows.Controls.SelectionChangedEventArgs> DSNameChangedCommand
        {
            get
            {
                if (_DSNameCahnged == null)
                    _DSNameCahnged = new RelayCommand<Telerik.Windows.Controls.SelectionChangedEventArgs>(e => OnHandleDSNameChanged(e));
                return _DSNameCahnged;
            }
        }

        RelayCommand<Telerik.Windows.Controls.SelectionChangeEventArgs> _gridSelectionCahnged;
        public RelayCommand<Telerik.Windows.Controls.SelectionChangeEventArgs> GridSelectionChangedCommand
        {
            get
            {
                if (_gridSelectionCahnged == null)
                    _gridSelectionCahnged = new RelayCommand<Telerik.Windows.Controls.SelectionChangeEventArgs>(e => OnHandleGridSelectionChanged(e));
                return _gridSelectionCahnged;
            }
        }


        /// <summary>
        /// Sets the Selected value on every row of GridData, including rows the grid currently
        /// filters out.
        /// </summary>
        RelayCommand _selectAllCommand = null;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                    _selectAllCommand = new RelayCommand(() => OnSelectAll(true));

                return _selectAllCommand;
            }
        }

        RelayCommand _unselectAllCommand = null;
        public RelayCommand UnselectAllCommand
        {
            get
            {
                if (_unselectAllCommand == null)
                    _unselectAllCommand = new RelayCommand(() => OnSelectAll(false));

                return _unselectAllCommand;
            }
        }

        RelayCommand _okCommand = null;
        public RelayCommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                    _okCommand = new RelayCommand(() => OnOK());

                return _okCommand;
            }
        }
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Each model completion event is subscribed once here; the radio defaults are written to
        /// fields before any binding exists, and LimitedTo goes through its property.
        /// </summary>
        [ImportingConstructor]
        public MainPageViewModel()
        {
            model.GetDSNamesCompleted += new EventHandler<GetDSNamesCompletedEventArgs>(client_GetDSNamesCompleted);
            model.GetDataSetCompleted += new EventHandler<GetDataSetCompletedEventArgs>(client_GetDataSetCompleted);
            model.GetMenusCompleted += new EventHandler<GetMenusCompletedEventArgs>(model_GetMenusCompleted);
            model.SetChachedSelectionCompleted += new EventHandler<SetChachedSelectionCompletedEventArgs>(model_SetChachedSelectionCompleted);
            model.SaveGridSettingCompleted += new EventHandler<SaveGridSettingsCompletedEventArgs>(client_SaveGridSettingsCompleted);
            model.GetGridSettingsCompleted += new EventHandler<GetGridSettingsCompletedEventArgs>(model_GetGridSettingsCompleted);
            model.DeleteGridSettingsCompleted += new EventHandler<DeleteGridSettingsCompletedEventArgs>(model_DeleteGridSettingsCompleted);
            rbSourcePageSelected = true;
            rbPrintPageSelected = true;
            rbDispBarSelected = true;
            LimitedTo = 100;
        }
        #endregion

        #region UI Interface Function

        /// <summary>
        /// Builds one entry per data column, not per grid column. A column with a grid match copies
        /// its visibility and header; one without a match is shown with its column name as the
        /// header. For example, if column "SiteGUID" has a hidden grid column headed "Site Id", its
        /// entry gets Show=false and ColumnHeader="Site Id".
        /// </summary>
        public void OnCustomize(xcGridView radGrid)
        {
            ColumnSets.Clear();

            foreach (DataColumn col in GridData.Columns )
            {
                bool show = true;
                string columnheader = col.ColumnName;

                GridViewColumn[] gridcol = GetGridCoulmn(radGrid, col);

                if (gridcol.Length > 0)
                {
                    show = gridcol[0].IsVisible;
                    columnheader = gridcol[0].Header.ToString();
                }
                ColumnSets.Add(new ColumnSettings { ColumnName = col.ColumnName, Show = show, ColumnHeader = columnheader });
            }
        }

        /*********************************************************
         * Function Name : GetGridCoulmn 
         *                 
         * Purpose       : Get the sigle column from grid with giver column name
         * 
         * Parameter inputs are:
         *           xcGridView radGrid - Grid Object
         *           DataColumn col - Column need to find
         * 
         * Return        : GridViewColumn[] 
         ********************************************************/                
        private static GridViewColumn[] GetGridCoulmn(xcGridView radGrid, DataColumn col)
        {
           // Matches on the grid column's UniqueName equal to the data column name; the result may
           // be empty, and callers use only the first match.
           return radGrid.Columns.Cast<GridViewColumn>().Where(colg => colg.UniqueName == col.ColumnName).ToArray();
        }   


        /*********************************************************
         * Function Name : OnOK 
         *                 
         * Purpose       : Perform Action based on user selection
         * 
         * Parameter inputs are:
         *           xcGridView radGrid - Grid Object
         * 
         * Return        : void 
         * 
         ********************************************************/   
        public void OnOK()
        {
        }
        /// <summary>
        /// Order matters: the column settings are pushed into the grid first, so the state snapshot
        /// saved next already holds the new visibility and headers.
        /// </summary>
        public void OnOK(xcGridView radGrid)
        {
            ShowHideColumns(radGrid);
            SaveDataSetSettings(radGrid);
            // Marks whether the current selection is a real saved name rather than one of the
            // placeholder values.
            SavedConfigurationChosen = SelectedConfig.Value != "@<NEW>" && SelectedConfig.Value != "<SELECT>" && SelectedConfig.Value != "";
        }
        #endregion

        #region Upstream Event Handling

        /*********************************************************
         * Function Name : client_SaveGridSettingsCompleted 
         *                 
         * Purpose       : Handling Event while Success or failur 
         *                 of SaveGridSetting at Server side
         *                 (Using Local Event ).
         * 
         * Parameter inputs are:
         *           object sender 
         *           SaveGridSettingsCompletedEventArgs e 
        * 
         * Return        : void 
         * 
         ********************************************************/  
        private void client_SaveGridSettingsCompleted(object sender, selraDex.SLClient.SaveGridSettingsCompletedEventArgs e)
        {
            // The flag is copied and cleared before the error check, so a failed call does not
            // leave the next save routed to a new record.
            bool Saving = SavingConfiguration;
            SavingConfiguration = false;
            if (!ReportDataModel.HandleWCFError(e)) return;
            if (Saving)
            {

                // A non-empty result is treated as a server-side failure message; a null or empty
                // result means the save succeeded.
                if (e.Result != null && e.Result.ToString() != "")
                {
                    Common.ShowMessage(string.Format( selraDex.Resources.xcUIResource.ConfigNotSaved, NewConfig));
                }
                else
                {
                    Common.ShowMessage(string.Format( selraDex.Resources.xcUIResource.ConfAdded, NewConfig));
                    GridSettingsSaved(null, null);       // Raise an Event

                    //Add new name in Combo box list
                    savednames.Add(new ChoiceItem() { Name = NewConfig, Value = NewConfig });
                    // The cached data set is updated too, so reloading it from the cache later
                    // still lists the new name.
                    if (CachedDataSets.ContainsKey(SelectedDSName))
                    {

                        CachedDataSets[SelectedDSName].AvailableNamedSettings.Add(NewConfig);
                    }
                    // Assigns a fresh list so bound controls see the new entry.
                    RebindSavedNames();
                }
            }
        }
        #endregion

        #region UI Interface Function

        /// <summary>
        /// Method for when the grid data is loaded; selects the rows flagged as selected
        /// </summary>
        public void onDataLoaded(RadGridView grid)
        {
            // Mirrors each row's stored Selected value into the grid's selection.
            SelectSelected(grid);
        }

        /// <summary>
        /// Only DynamicObject items are checked; items already in SelectedItems are skipped, so
        /// calling this again adds no duplicates.
        /// </summary>
        private void SelectSelected(RadGridView grid)
        {
            foreach (object o in grid.Items)
            {
                if (o is DynamicObject)
                {
                    if (((DynamicObject)o).GetVal<bool>("Selected"))
                    {
                        if (!grid.SelectedItems.Contains(o))
                        {
                            try
                            {
                                grid.SelectedItems.Add(o);
                            }
                            catch (Exception ex)
                            {
                                string a = ex.ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first added item is used; a cached data set is shown at once without a server
        /// round trip.
        /// </summary>
        private void OnHandleDSNameChanged(Telerik.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SelectedDSName = e.AddedItems[0].ToString();

                if (CachedDataSets.ContainsKey(SelectedDSName))
                {
                    LoadGridData(CachedDataSets[SelectedDSName]);
                }
                else
                {
                    LoadNewDataSet();
                }
            }
        }

        /// <summary>
        /// The result arrives in client_GetDataSetCompleted, which caches it and loads it if it is
        /// still the selected set.
        /// </summary>
        private void LoadNewDataSet()
        {
            model.GetDataSetAsync(SelectedDSName);
            Status = xcUIResource.DataLoading;
        }

        private void OnHandleGridSelectionChanged(Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
        }

        /// <summary>
        /// The name comes from the result's settings when present, else from SelectedDSName. If the
        /// user picks A and then B before A returns, A is cached but not shown, because it no
        /// longer matches SelectedDSName.
        /// </summary>
        private void client_GetDataSetCompleted(object sender, GetDataSetCompletedEventArgs e)
        {
            if (!ReportDataModel.HandleWCFError(e)) return;
            //Get Data returned by WCF Result
            DataSetDataContract result = e.Result;
            string dsName = (result.Settings != null && !string.IsNullOrEmpty(result.Settings.DataSetName)) ? result.Settings.DataSetName : SelectedDSName;

            //Cached the DataSet
            if (!CachedDataSets.ContainsKey(dsName)) CachedDataSets.Add(dsName, result);

            if (dsName == SelectedDSName) LoadGridData(result);
        }

        /// <summary>
        /// The service list ends with two extra items: the central admin URL, then before it an
        /// animation flag. For example [A, B, url, "true"] leaves Choices = [A, B], sCentralURL =
        /// url and HideAnime = true; a flag that does not parse leaves HideAnime false. A list
        /// shorter than two raises inside the try and the exception text goes to Status.
        /// </summary>
        private void client_GetDSNamesCompleted(object sender, GetDSNamesCompletedEventArgs e)
        {
            if (!ReportDataModel.HandleWCFError(e)) return;
            try
            {
                // Deal With the Result
                Status = "";
                choices = new List<string>(e.Result);

                //Central Admin URL
                sCentralURL = choices[choices.Count - 1];
                choices.RemoveAt(choices.Count - 1);

                string animON = choices[choices.Count - 1];
                bool anim = false;
                bool.TryParse(animON, out anim);
                
                HideAnime = anim  ;
                choices.RemoveAt(choices.Count - 1);
                RaisePropertyChanged("Choices");

                // Names and menus arrive in either order; each completion checks for the other, so
                // the single data set opens once, after both are present.
                if (choices.Count == 1 && menuDataHolder.Count > 0)
                {
                    OpenDataSetByDefault();
                }
            }
            catch (Exception ex)
            {
                Status = ex.ToString();
            } 
        }

        private void model_GetMenusCompleted(object sender, GetMenusCompletedEventArgs e)
        {
            if (!ReportDataModel.HandleWCFError(e)) return;
            // Three nested levels of dictionaries are turned by the model into the menu tree.
            Dictionary<string, Dictionary<string, Dictionary<string, PTAction>>> data = e.Result;

            MenuData = model.BuildMenu(data);
            // The holder keeps this full menu; LoadGridData later replaces MenuData with a
            // filtered copy and leaves the holder untouched.
            menuDataHolder = MenuData;
            if (MenuLoaded != null) MenuLoaded(null, null);

            // The busy indicator is cleared only here, when menus arrive, not when the names do.
            IsBusy = false;

            if (choices.Count == 1)
            {
                OpenDataSetByDefault();
            }
        }

        private void OpenDataSetByDefault()
        {
            //If only one dataset is permited then open the the dataset
            SelectedDSName = choices[0];
            LoadNewDataSet();
        }

        private void model_SetChachedSelectionCompleted(object sender, SetChachedSelectionCompletedEventArgs e)
        {
            if (!ReportDataModel.HandleWCFError(e)) return;
            // Doubled backslashes in the returned metadata are collapsed to single ones before
            // being appended to the requested URL.
            string sMetaData = e.Result.Replace("\\\\", "\\");
            OpenWindow(sURLRequested + sMetaData);
        }

        /// <summary>
        /// Loaded settings replace the cached Settings of the current data set, so a later
        /// LoadGridSettings applies them.
        /// </summary>
        private void model_GetGridSettingsCompleted(object sender, GetGridSettingsCompletedEventArgs e)
        {
            if (!ReportDataModel.HandleWCFError(e)) return;
            if (e.Result != null)
            {
                ReportSettingsDataContract loadedSettings = e.Result;
                if (CachedDataSets.ContainsKey(SelectedDSName)) CachedDataSets[SelectedDSName].Settings = loadedSettings;
                GridSettingsLoaded(null, null);       // Raise an Event
                SavedConfigurationChosen = false;
            }
        }
        #endregion

        #region OnMenu Selection Operation

        public bool OnItemClick(MenuItem item, MenuItem topLevelItem)
        {
            
            string sURL = model.GetActionURL(item.action);

            sURL = sURL.Replace("@@CentralAdmin@@", sCentralURL);

            

            bool bLocalStrechOpen = false;
            if (sURL.Substring(0, Math.Min(8, sURL.Length)).IndexOf("://") > 0 || sURL.IndexOf("@@SiteURL@@") >= 0)
            {
                sURLRequested = sURL;
                bLocalStrechOpen = true;
            }
            else
                sURLRequested = Common.GetServiceURL(HtmlPage.Document.DocumentUri.AbsoluteUri, sURL);

            // The top-level menu Code must name a NodeType member; the match ignores case.
            NodeType ent = (NodeType)Enum.Parse(typeof(NodeType), topLevelItem.Code, true);
            // SPACTION actions and actions excluding "NOMS" are passed to ValidateSelection as
            // no-multi-select.
            bool bNoMS = item.action.actiontype == "SPACTION" || (item.action.exclusions != null && item.action.exclusions.Contains("NOMS"));
            // The last argument is true only for URLs that were resolved against the page rather
            // than kept as absolute or site URLs.
            bool bSelectionFound = model.ValidateSelection(gridData, ent, bNoMS, !bLocalStrechOpen);

            if (bSelectionFound && sURLRequested.IndexOf("@@SiteURL@@") >= 0)
            {
                // With no site URL from the selection, a message is shown, nothing opens and the
                // click reports failure.
                if (model.SiteURL == "")
                {
                    Common.ShowMessage(selraDex.Resources.xcUIResource.NOINFOSELECTION);
                    return false ;
                }
                // Input the selected site URL
                sURLRequested = sURLRequested.Replace("@@SiteURL@@", model.SiteURL);
            }

            // Relative URLs are not opened here; model_SetChachedSelectionCompleted opens
            // sURLRequested with metadata appended.
            if (bSelectionFound && bLocalStrechOpen)
                OpenWindow(sURLRequested);

            return bSelectionFound;
        }

        #endregion

        #region Settings Related Function
        /// <summary>
        /// Writes straight to the DataRow values of GridData, so hidden and filtered rows change
        /// too.
        /// </summary>
        private void OnSelectAll(bool select)
        {
            foreach (DataRow row in GridData.Rows)
            {
                row["Selected"] = select;
            }
        }

        /// <summary>
        /// Only items currently in grid.Items (after filtering) are flagged, and it only sets true,
        /// never clears.
        /// </summary>
        public void SelectVisible(RadGridView grid)
        {
            foreach (object o in grid.Items)
            {
                if (o is DynamicObject)
                {
                    ((DynamicObject)o).SetVal<bool>("Selected", true);
                    
                }
            }
        }


        /// <summary>
        /// Columns whose names end in "GUID" in any case are changed. A new collection holding the
        /// same objects is assigned so the ColumnSets setter raises a change.
        /// </summary>
        public void ShowHideGuids(bool show)
        {
            ObservableCollection<ColumnSettings> t = new ObservableCollection<ColumnSettings>();

            foreach (ColumnSettings col in ColumnSets)
            {
                if (col.ColumnName.ToUpper().EndsWith("GUID"))
                    col.Show = show;
                t.Add(col);
            }
            ColumnSets = t;
            SavedConfigurationEdited();
        }

        

        /// <summary>
        /// Returns the selected value, or "" when nothing is selected. "&lt;NEW&gt;" arms
        /// SavingConfiguration; a real name with a cached data set requests its stored layout,
        /// which arrives in model_GetGridSettingsCompleted.
        /// </summary>
        public string OnSavedNameSelected()
        {
            //Get Saved name and return the code
            string name = "";

            if (SelectedConfig != null)
            {
                name = SelectedConfig.Value;

                SavingConfiguration = name == "<NEW>";
                if (!SavingConfiguration && CachedDataSets.ContainsKey(SelectedDSName) && name != "<SELECT>")
                {
                    model.GetGridSettingsAsync(CachedDataSets[SelectedDSName].Settings.ReportName, SelectedDSName, name);
                }
            }
            return name;

        }

        /// <summary>
        /// Only a real saved name of a cached data set is sent for deletion; the placeholders are
        /// ignored.
        /// </summary>
        public void DeleteNamedGridSetting()
        {
            if (SelectedConfig != null && SelectedConfig.Value != "<NEW>" && SelectedConfig.Value != "<SELECT>" && CachedDataSets.ContainsKey(SelectedDSName))
            {
                model.DeleteGridSettingsAsync(CachedDataSets[SelectedDSName].Settings.ReportName, SelectedDSName, SelectedConfig.Value);
            }
        }

        /// <summary>
        /// On success the deleted entry is removed and selection moves to the first entry, which is
        /// "&lt;SELECT&gt;" after LoadGridData.
        /// </summary>
        private void model_DeleteGridSettingsCompleted(object sender, DeleteGridSettingsCompletedEventArgs e)
        {
            if (!ReportDataModel.HandleWCFError(e)) return;
            if (e.Result != null && e.Result.ToString() != "")
            {
                Common.ShowMessage(string.Format(selraDex.Resources.xcUIResource.ConfigNotDeleted, SelectedConfig));
            }
            else
            {
                Common.ShowMessage(string.Format(selraDex.Resources.xcUIResource.ConfDeleted, SelectedConfig.Name));
                savednames.Remove(SelectedConfig);
                if (savednames.Count > 0)
                    SelectedConfig = savednames[0];
                RebindSavedNames();
                ClearConfigurationName();
            }
        }

        /// <summary>
        /// Nothing is sent until a data set has been chosen.
        /// </summary>
        public void SaveAnimationSetting()
        {
            if (SelectedDSName != "" )
                model.SaveAnimationSetting(HideAnime);
        }
        /// <summary>
        /// Blanks the name on the cached settings of the current data set; other cached sets are
        /// unaffected.
        /// </summary>
        public void ClearConfigurationName()
        {
            if (CachedDataSets.ContainsKey(SelectedDSName))
                CachedDataSets[SelectedDSName].Settings.Name = "";
        }

        #endregion  

        #region Common support Function

        /// <summary>
        /// Entry point: it stores the session data on the model and starts both async requests.
        /// IsBusy stays true until the menus arrive, and a synchronous exception is shown in
        /// Status.
        /// </summary>
        public void Initialize(string pageid, string SessionId, string CurrentCulture, string CurrentUser )
        {
            try
            {
                IsBusy = true;
                model.SessionId = SessionId;
                model.sCurrentCulture = CurrentCulture;
                model.sCurrentUser = CurrentUser;
                model.GetDSNamesAsync(pageid);  // Get DataSet Names
                model.GetMenus();  // Get Menu Action List
                Status = xcUIResource.DataLoading;
            }
            catch (Exception ex)
            {
                Status = ex.ToString();
            }
        }

        /// <summary>
        /// Returns true only for the "Selected" column. Other columns get right alignment when
        /// their data type is numeric, and the search stops at the first name match.
        /// </summary>
        public bool FormatColumn(GridViewColumn Column)
        {
            if (Column.UniqueName == "Selected") return true;

            for (int i = 0; i < gridData.Columns.Count; i++)
            {
                if (gridData.Columns[i].ColumnName == Column.UniqueName)
                {
                    DataColumn col = gridData.Columns[i];
                    if (ReportDataModel.IsTypeNumeric(col.DataType))
                        Column.TextAlignment = System.Windows.TextAlignment.Right;

                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Grid columns without a ColumnSets entry keep their state. The chart lists are rebuilt
        /// afterwards because FillChartColumns uses the grid headers, which may just have changed.
        /// </summary>
        public void ShowHideColumns(xcGridView radGrid)
        {

                    
            foreach (GridViewColumn Column in radGrid.Columns)
            {
                ColumnSettings[] columns = ColumnSets.Where(col => col.ColumnName == Column.UniqueName).ToArray();
                if (columns.Length > 0)
                {
                    Column.IsVisible = columns[0].Show;
                    Column.Header = columns[0].ColumnHeader;
                }
            }
            FillChartColumns(radGrid);
        }
        
        // The function called from Model after GetDataSet Completed
        private void LoadGridData(DataSetDataContract data)
        {
            // Rebuilds the grid, the menu and the saved-name list for a data set, whether it came
            // from the service or the cache.
            GridData = model.GetDataConverted(data);
            // Create Menu Data required for current dataset
            
            ObservableCollection<MenuItem> menu = new ObservableCollection<MenuItem>();
            // The last entry of model.tops is skipped in this loop; entry i of menuDataHolder is
            // copied when a column named tops[i]+"GUID" exists. The last holder entry is added
            // only right after the "WEB" entry and only when a "USER" column exists. If the menus
            // have not loaded yet, the holder is too short and the menu stays empty.
            for (int i = 0; i < model.tops.Count - 1; i++)
            {
                string ent = model.tops[i];
                //Check the data availability

                if (GridData.ContainsColumn(ent + "GUID" ) && menuDataHolder.Count >= model.tops.Count )
                {
                    menu.Add(menuDataHolder[i].Copy());
                    if (ent == "WEB" && GridData.ContainsColumn("USER")) 
                        menu.Add(menuDataHolder[model.tops.Count - 1].Copy());
                }
                    
            }

            MenuData = menu;


            // A new list is built so the SavedNames setter raises a change even when the same
            // names are shown.
            savednames = new List<ChoiceItem>();

            SelectedConfig = new ChoiceItem() {Name = xcUIResource.SELECT, Value = "<SELECT>" };
            savednames.Add(SelectedConfig);                
                // Saved Name
                foreach (string name in data.AvailableNamedSettings)
                    savednames.Add(new ChoiceItem { Name = name, Value = name });

                savednames.Add(new ChoiceItem() { Name = xcUIResource.SaveAsNew, Value = "<NEW>" }); 

            SavedNames = savednames;
            // The first entry, "<SELECT>", becomes the current choice again after every load.
            SelectedConfig = SavedNames[0];

            if (GridDataLoaded != null) GridDataLoaded(null, null);
            // Update Status
            Status = string.Format("Total Loaded:{0}", GridData.Rows.Count);
         }
        /// <summary>
        /// Saves to the server by default.
        /// </summary>
        public void SaveDataSetSettings(xcGridView radGrid)
        {
            SaveDataSetSettings(radGrid, true );
        }

        /// <summary>
        /// Snapshots the grid state as XML. While SavingConfiguration is false the XML goes into
        /// the cached settings, and is sent when SaveToServer is true. While it is true, a new
        /// settings record named NewConfig is always sent and the cached settings are left
        /// unchanged. On a cache miss the snapshot is taken but nothing is stored.
        /// </summary>
        public void SaveDataSetSettings(xcGridView radGrid , bool SaveToServer)
        {
            if (GridSettings == null) GridSettings = new RadGridViewSettings(radGrid);
            GridSettings.SaveState();
            string setting = GridSettings.Settings.SaveXml() ;
            //Save Grid Settings arrange columns dispaly order
            if (CachedDataSets.ContainsKey(SelectedDSName))
            {
                if (!SavingConfiguration)
                {
                    // Save in XML 
                    CachedDataSets[SelectedDSName].Settings.settings = setting;
                    if (SaveToServer ) model.SaveGridSettings(CachedDataSets[SelectedDSName].Settings);

                }
                else
                {
                    ReportSettingsDataContract setting2Save = new ReportSettingsDataContract();
                    setting2Save.Name = NewConfig ;
                    setting2Save.DataSetName = SelectedDSName;
                    setting2Save.ReportName = CachedDataSets[SelectedDSName].Settings.ReportName;
                    setting2Save.settings = setting;
                    model.SaveGridSettings(setting2Save);

                    
                }
            }
        }
        /// <summary>
        /// Applies stored XML when present. With no stored XML, a grid showing exactly one column
        /// defers the default GUID hiding to its Loaded event; any other grid gets it at once. The
        /// chart lists are refreshed in every case.
        /// </summary>
        public void LoadGridSettings(xcGridView radGrid)
        {
            
            if (GridSettings == null) GridSettings = new RadGridViewSettings(radGrid);
            if (CachedDataSets.ContainsKey(SelectedDSName))
            {
                string setting = CachedDataSets[SelectedDSName].Settings.settings;
                if (!string.IsNullOrEmpty(setting))
                {
                    GridSettings.Settings.LoadXml(setting);
                    GridSettings.LoadState();
                }
                else
                {
                    if (radGrid.Columns.Count == 1)
                    {
                            // The Loaded handler is attached at most once for the life of this
                            // view model.
                            if (!GridLoadedEventAdded)
                        {
                            radGrid.Loaded += new RoutedEventHandler(radGrid_Loaded);
                            GridLoadedEventAdded = true;
                        }
                        NoSettingsFound = true;
                    }
                    else
                    {
                        HideGuidsByDefault(radGrid);
                    }
                }
            }
            FillChartColumns(radGrid);           
        }

        private bool GridLoadedEventAdded = false;
        private bool NoSettingsFound = false;
        /// <summary>
        /// NoSettingsFound makes the handler act only once per pending request; later Loaded events
        /// return at once.
        /// </summary>
        private void radGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!NoSettingsFound) return;
            NoSettingsFound = false;
            xcGridView grid = sender as xcGridView;
            HideGuidsByDefault(grid);
        }

        /// <summary>
        /// When HideGuids is already true, GUID columns are hidden; otherwise this call only turns
        /// HideGuids on. OnOK then applies the settings and saves the layout, and ColumnSets is
        /// emptied afterwards.
        /// </summary>
        private void HideGuidsByDefault(xcGridView radGrid)
        {
            OnCustomize(radGrid);
            if (HideGuids ) ShowHideGuids(false);
            else HideGuids = true ;
            OnOK(radGrid);
            ColumnSets.Clear();
        }
        /*********************************************************
         * Function Name : FillChartColumns 
         *                 
         * Purpose       : Update X,Y axis avaliable data based on grid column information
         *                 The string, Guid and DateTime columns are added in X axis list.
         *                 The Number columns are added in Y axis list.
         *        
         *  Tables used  : None  
         * 
         * Parameter inputs are:
         *           RadGridView radGrid - Grid Object to get the column information
         * 
         * Return        : void 
         ********************************************************/
        private void FillChartColumns(xcGridView radGrid)
        {
            // The X list takes string, Guid and DateTime columns; the Y list takes Int16, Int32,
            // Int64, Decimal and Double columns. Other types, such as bool or Single, appear in
            // neither. Both lists start with a "<SELECT>" entry, and the grid header is used as
            // the display name when a grid column matches.
            DataTable dt = gridData;
            
            xcolumns = new List<ChoiceItem>();
            ycolumns = new List<ChoiceItem>();
             SelectedX = new ChoiceItem { Name = xcUIResource.SELECT, Value = "<SELECT>" };
            xcolumns.Add(SelectedX);
             SelectedY = new ChoiceItem { Name = xcUIResource.SELECT, Value = "<SELECT>" };
            
            ycolumns.Add(SelectedY);

            foreach (DataColumn col in dt.Columns)
            {
                Type type = col.DataType;
                Boolean isString = type == typeof(string) || type == typeof(System.Guid) || type == typeof(string) || type == typeof(DateTime);

                Boolean isNumeric = type == typeof(Int64) || type == typeof(Int16) || type == typeof(Int32) ||
                           type == typeof(Int64) || type == typeof(Decimal) || type == typeof(Double);

                string colname = col.ColumnName ;

                GridViewColumn[] gridcol = GetGridCoulmn(radGrid, col);
                if (gridcol.Length > 0)
                {
                    colname = gridcol[0].Header.ToString();
                }
                if (isString)
                    xcolumns.Add(new ChoiceItem { Name = colname , Value = col.ColumnName });    

                if (isNumeric)
                    ycolumns.Add(new ChoiceItem { Name = colname, Value = col.ColumnName });
            }
            // Both selections are reset to the "<SELECT>" entries after each rebuild.
            XColumns = xcolumns;
            SelectedX = XColumns[0];
            YColumns = ycolumns;
            SelectedY = YColumns[0];
        }


        // Called while double leaving the Saving Name in GridSettings
        public void SavedConfigurationEdited()
        {
            // After an edit to a loaded saved layout, the selection returns to the first entry and
            // the cached settings name is blanked.
            if (SavedConfigurationChosen && SavedNames.Count > 0 && SelectedConfig != SavedNames[0]) SelectedConfig = SavedNames[0];
            ClearConfigurationName();
        }

        // Call from View's Control when Dispaly button pressed on Chart Window
        public bool DisplayChart(RadChart radChart, xcGridView radGrid)
        {
            // The chart type comes from the radio flags, in the order Bar, then Line; Pie is used
            // when neither is set.
            return CreateSeriesMappings(radChart, radGrid, SelectedX.Value, SelectedY.Value, rbDispBarSelected ? "Bar" : rbDispLineSelected ? "Line" : "Pie");

        }

        // Call from View to get data for printing
        public string GetCSVData(RadGridView radGrid)   
        {
            // Depends on GridSettings having been created by an earlier save or load. Columns that
            // are visible or have no visibility setting are exported in settings order. Each
            // line's trailing comma is replaced by a newline, so headers "Name" and "Size" give
            // "Name,Size" followed by a newline. Values are appended as returned, without quoting.
            StringBuilder st = new StringBuilder(1000);
            List<string> cols = new List<string>();
            for (int i = 0; i < GridSettings.Settings.ColumnSettings.Count; i++)
            {
                if (GridSettings.Settings.ColumnSettings[i].IsVisible.GetValueOrDefault() || !GridSettings.Settings.ColumnSettings[i].IsVisible.HasValue)
                {
                    cols.Add(GridSettings.Settings.ColumnSettings[i].UniqueName);
                    st.Append(GridSettings.Settings.ColumnSettings[i].Header + ",");
                }
            }
            st.Replace(",", Environment.NewLine, st.Length - 1, 1);

            // Selected and All read GridData, with All taking every row; Page reads only the
            // grid's current items.
            if (rbPrintSelectedSelected || rbPrintAllSelected)
            {
                foreach (DataRow row in GridData.Rows)
                {
                    if ((rbPrintSelectedSelected && row["Selected"].ToString().ToLower() == "true") || rbPrintAllSelected)
                    {
                        for (int i = 0; i < cols.Count; i++)
                        {
                            st.Append(Common.xc2string(row[cols[i]]) + ",");
                        }
                        st.Replace(",", Environment.NewLine, st.Length - 1, 1);
                    }
                }
            }
            else if (RbPrintPageSelected)
            {
                foreach (object row in radGrid.Items)
                {
                    if (row is DynamicObject)
                    {
                        DynamicObject ob = (DynamicObject)row;

                        for (int i = 0; i < cols.Count; i++)
                        {
                             st.Append(ob.GetStringValue(cols[i]) + ",");
                        }
                        st.Replace(",", Environment.NewLine, st.Length - 1, 1);
                    
                    }
                }
            }
            return st.ToString(); 
        }

        #endregion

        #region Local Support Function - Not Call from External
        /*********************************************************
         * Function Name : CreateSeriesMappings 
         *                 
         * Purpose       : Internal function
         *                 Create Chart's data
         * 
         * Parameter inputs are:
         *           RadChart radChart
         *           RadGridView radGrid
         *           string XFieldName
         *           string YFieldName
         * 
         * Return        : bool 
         ********************************************************/
        public bool CreateSeriesMappings(RadChart radChart, RadGridView radGrid, string XFieldName, string YFieldName, string Mode)
        {
            // Both field names must be columns of GridData, so a "<SELECT>" value fails the check;
            // the chart is then collapsed and false is returned.
            bool bX = false;
            bool bY = false;

            foreach (DataColumn col in GridData.Columns)
            {
                bX = bX || col.ColumnName == XFieldName;
                bY = bY || col.ColumnName == YFieldName;
            }

            if (!(bX && bY))
            {
                radChart.Visibility = System.Windows.Visibility.Collapsed;
                return false;
            }
            else
            {
                radChart.Visibility = System.Windows.Visibility.Visible;
                radChart.DefaultView.ChartArea.AxisY.AutoRange = true;
                radChart.SeriesMappings.Clear();
                SeriesMapping seriesMapping = new SeriesMapping();
                seriesMapping.SeriesDefinition = Mode == "Bar" ? (ISeriesDefinition)new BarSeriesDefinition() : Mode == "Line" ? (ISeriesDefinition)new LineSeriesDefinition() : (ISeriesDefinition)new PieSeriesDefinition();


                
                ItemMapping item = null;

                // Custom Binding for Pie, Line(DataPointMember = XValue) and Bar(DataPointMember = YValue, XCategory )
                
                seriesMapping.SeriesDefinition.LegendDisplayMode = Telerik.Windows.Controls.Charting.LegendDisplayMode.DataPointLabel;
                if (Mode == "Bar")  seriesMapping.SeriesDefinition.LegendDisplayMode = Telerik.Windows.Controls.Charting.LegendDisplayMode.SeriesLabel;

                // The Y field is aggregated with Count, grouped by the X field. Rows with X values
                // A, A, B give points A=2 and B=1, whatever the Y values are.
                item = new ItemMapping(YFieldName, DataPointMember.YValue, ChartAggregateFunction.Count);
                
                seriesMapping.GroupingSettings.GroupDescriptors.Add(new ChartGroupDescriptor(XFieldName));
                seriesMapping.GroupingSettings.ShouldCreateSeriesForLastGroup = true;

                // Only Bar keeps one series per group; the other modes flatten the groups into a
                // single series.
                seriesMapping.GroupingSettings.ShouldFlattenSeries = Mode != "Bar";         // For Bar Chart

                seriesMapping.SeriesDefinition.ShowItemToolTips = true;

                seriesMapping.ItemMappings.Add(item);

                // Bar uses the X value as its category; all modes label points and legend entries
                // with it.
                if (Mode == "Bar") seriesMapping.ItemMappings.Add(new ItemMapping(XFieldName, DataPointMember.XCategory));    // For Bar Chart
               
                seriesMapping.ItemMappings.Add(new ItemMapping(XFieldName, DataPointMember.LegendLabel));
                seriesMapping.ItemMappings.Add(new ItemMapping(XFieldName, DataPointMember.Label));
                
                
                // Animation follows the HideAnime setting that came with the data-set names.
                radChart.DefaultView.ChartArea.EnableAnimations = !hideAnime;
                radChart.SeriesMappings.Add(seriesMapping);
                radChart.ItemsSource = GetChartData(radGrid);
                return true;
            }

        }
   
        public DataTable GetChartData(RadGridView radGrid)
        {
            // Uses the chart source radio flags and caps the rows at LimitedTo.
            return GetSourceData(radGrid, RbSourcePageSelected, RbSourceSelectedSelected, rbSourceAllSelected, true  );
        }

        /// <summary>
        /// Returns rows in a table with GridData's columns; Selected and All take precedence over
        /// Page. With All and LimitedTo at least the row count, GridData itself is returned, not a
        /// copy. The cap is checked after each added row, so 250 rows with LimitedTo 100 copy the
        /// first 100, and LimitedTo 0 never matches and copies all. Page mode walks the grid's
        /// current items, in their current filter and sort order.
        /// </summary>
        public DataTable GetSourceData(RadGridView radGrid, bool blnPage, bool blnSelected, bool blnAll , bool blnLimit)
        {
            DataTable dtnew = GridData.Clone();
            if ( blnAll && LimitedTo >= gridData.Rows.Count ) return GridData ;
                
            
            int count = 0;
            if (blnSelected || blnAll)
            {
                foreach (DataRow row in GridData.Rows)
                {
                    if ((blnSelected && row["Selected"].ToString().ToLower() == "true") || blnAll)
                    {
                        count = AddNewRow(dtnew, count, row);
                        if ( blnLimit && count == LimitedTo ) { break ;}
                    }
                }
            }
            else if (blnPage )
            {
                foreach (object row in radGrid.Items)
                {
                    count = AddNewRow(dtnew, count, row);
                    if ( blnLimit && count == LimitedTo ) { break ;}
                }

            }
            return dtnew;
 
        }

        /// <summary>
        /// Items that are neither DynamicObject nor DataRow are skipped and the count is returned
        /// unchanged.
        /// </summary>
        private static int AddNewRow(DataTable dt, int rowcount, object item)
        {
            if (item is DynamicObject || item is DataRow)
            {
                DataRow newRow = dt.NewRow();
                if (item is DynamicObject ) newRow.CopyData(item as DynamicObject);
                else newRow.CopyData(item as DataRow);
                dt.Rows.Add(newRow);
                rowcount++;
            }
            return rowcount;
        }

        /// <summary>
        /// Assigns a new list instance holding the same items, so bound controls refresh.
        /// </summary>
        private void RebindSavedNames()
        {
            List<ChoiceItem> tmp = new List<ChoiceItem>();
            tmp.AddRange(savednames); 
            SavedNames = tmp;
        }

        /// <summary>
        /// The URL must be absolute for the Uri constructor. The named target "_newWindow" makes
        /// later calls load into that same browser window.
        /// </summary>
        public void OpenWindow(string sURL)
        {
            HtmlPage.Window.Navigate(new Uri(sURL), "_newWindow", "toolbar=1,menubar=1,resizable=1,scrollbars=1,addressbar=1");
        }
     

        /// <summary>
        /// This method is used to print the RadGridView Object. 
        /// </summary>
        /// <param name="gridSource"></param>
        public void onPrintDataGrid(RadGridView gridSource)
        {
            // Builds an off-screen copy of the grid for printing, with no row cap. Columns are
            // copied with their bindings, and widths and display order follow the source. Sorting,
            // grouping and filtering descriptors are copied so the printout matches the screen.
            offsetY = 0;
            totalHeight = 0;

            grid = new RadGridView();
            grid.DataContext = gridSource.DataContext;
            grid.ItemsSource = GetSourceData(gridSource, RbPrintPageSelected, RbPrintSelectedSelected, rbPrintAllSelected ,false);
            grid.RowIndicatorVisibility = Visibility.Collapsed;
            grid.ShowGroupPanel = false;
            grid.CanUserFreezeColumns = false;
            grid.IsFilteringAllowed = false;
            grid.AutoExpandGroups = true;
            grid.AutoGenerateColumns = false;

            foreach (GridViewDataColumn col in gridSource.Columns.OfType<GridViewDataColumn>())
            {
                GridViewDataColumn copyColumn = new GridViewDataColumn();
                copyColumn.DataMemberBinding = new Binding(col.UniqueName);
                grid.Columns.Add(copyColumn);
            }

            foreach (GridViewDataColumn currentColumn in grid.Columns.OfType<GridViewDataColumn>())
            {
                GridViewDataColumn c = gridSource.Columns.OfType<GridViewDataColumn>().Where(col => col.UniqueName == currentColumn.UniqueName).FirstOrDefault();
                if (c != null)
                {
                    currentColumn.Width = c.ActualWidth;
                    currentColumn.DisplayIndex = c.DisplayIndex;
                }
            }

            StyleManager.SetTheme(grid, StyleManager.GetTheme(gridSource));
            grid.SortDescriptors.AddRange(gridSource.SortDescriptors);
            grid.GroupDescriptors.AddRange(gridSource.GroupDescriptors);
            grid.FilterDescriptors.AddRange(gridSource.FilterDescriptors);
            ScrollViewer.SetHorizontalScrollBarVisibility(grid, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(grid, ScrollBarVisibility.Hidden);
            canvas = new Canvas();
            canvas.Children.Add(grid);
            PrintObject(canvas, doc_PrintPage);
        }

        /// <summary>
        /// This method is used to handle the printing of page. 
        /// </summary>
        private void doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Each page shows the same canvas, shifted up by the height already printed. With a
            // grid 2500 high and a printable height of 1000, the offsets go 0, 1000, 2000, and the
            // offset of 3000 after the third page ends the job.
            e.PageVisual = canvas;

            if (totalHeight == 0)
            {
                totalHeight = grid.DesiredSize.Height;
            }

            // Move the RadGridView downwards so that the visible part is on the canvas.
            Canvas.SetTop(grid, -offsetY);
            // Increase the scroll position with the height of the printable area.
            offsetY += e.PrintableArea.Height;
            // Determine if the next iteration of the PrintPage event will fire - if the offset is greater than the total height of the control. 
            e.HasMorePages = offsetY <= totalHeight;
        }

        /// <summary>
        /// This method is responsible for the printing object
        /// </summary>
        /// <param name="o"></param>
        /// <param name="printPage"></param>
        public void PrintObject(UIElement o, EventHandler<PrintPageEventArgs> printPage)
        {
            // With no handler, the element is printed as a single page. A message is shown when
            // the job ends, and "ControlPoint" is the document name passed to the print job.
            PrintDocument doc = new PrintDocument();
            if (printPage != null)
            {
                doc.PrintPage += printPage;
            }
            else
            {
                doc.PrintPage += (p, args) =>
                {
                    args.PageVisual = o;
                    args.HasMorePages = false;
                };
            }

            doc.EndPrint += (p, args) => { Common.ShowMessage(xcUIResource.PrintJobCompleted); };
            doc.Print("ControlPoint");
        }
        #endregion

        /// <summary>
        /// One row of the column-customize dialog: data column name, visibility and header text.
        /// </summary>
        public class ColumnSettings
        {
            public bool Show { get; set; }
            public string ColumnName { get; set; }
            public string ColumnHeader { get; set; }
        }
    }
}
