using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using selraDex.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel.Composition.Hosting;
using SilverlightDataTable;
using Belvovan.xcSLUILib;
using System.Windows.Browser;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Charting;
using Belvovan.xcSLUILib.UIControls;
using System.IO;
using System.Text;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls.Navigation;

namespace selraDex
{
    public partial class MainPage : UserControl
    {
        private MainPageViewModel viewModel;

        public MainPage()
        {
            InitializeComponent();
            // Extract ViewModel via composition
            CompositionInitializer.SatisfyImports(this);
        }   

        [Import("MainPageViewModel")]
        public MainPageViewModel ViewModel
        {
            get { return this.viewModel; }
            set { this.viewModel = value; }
        }

         public MainPage(string pageid, string SessionId, string CurrentCulture, string  CurrentUser)
        {
            // Set Style for MVVM Light based Telerik Controls
            Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Office_BlueTheme();

            if (String.IsNullOrEmpty(CurrentCulture))
                CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            else
            {
                // A culture name given by the host page is applied to the thread before any
                // controls are built, so formatting and resources follow it.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(CurrentCulture);
                // A neutral culture is applied only to the formatting culture and not to the UI
                // culture here; a specific culture sets both.
                if (!System.Threading.Thread.CurrentThread.CurrentCulture.IsNeutralCulture)
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(CurrentCulture);
            }
            // The Telerik localization manager is set before InitializeComponent so the controls
            // pick up the localized strings when they are created.
            LocalizationManager.Manager = new LocalizationManager();
            LocalizationManager.Manager.ResourceManager = selraDex.Resources.TelerikResource.ResourceManager;

            InitializeComponent();
            // Extract ViewModel from Application and assign viewmodel to Datacontext for usage of View
            CompositionInitializer.SatisfyImports(this);
            // The view model must be imported before it is used as DataContext and initialized;
            // the event hookups below also depend on it being set.
            this.LayoutRoot.DataContext = this.ViewModel;
            this.ViewModel.Initialize( pageid,  SessionId, CurrentCulture, CurrentUser);
            // End Block
            // Set Up Event Handlers for all actions that need to interact with view
            // Used to regenerate columns if Columns Are Not Parameterized in DataSet definition
            grdData.DataLoaded += new EventHandler<EventArgs>(grdData_DataLoaded);

            // Event to catch broadcast from viewModel and load data into grid
            // Implemented as such for PRISM 

            cmbDataSets.SelectionChanged += new Telerik.Windows.Controls.SelectionChangedEventHandler(radComboBox1_SelectionChanged);
            // FormatColumn returns true for columns that should not be generated, which cancels
            // them.
            grdData.AutoGeneratingColumn += new EventHandler<GridViewAutoGeneratingColumnEventArgs>(grdData_AutoGeneratingColumn);
            this.ViewModel.GridDataLoaded += new EventHandler(viewModelMP_GridDataLoaded);
            this.ViewModel.GridSettingsSaved += new EventHandler(ViewModel_GridSettingsSaved);
            this.ViewModel.GridSettingsLoaded += new EventHandler(ViewModel_GridSettingsLoaded);


            // Changes recommended to get labels vertical which display on chart background
            FirstChart.DefaultView.ChartArea.AxisX.AxisLabelsVisibility = System.Windows.Visibility.Collapsed;
            FirstChart.DefaultView.ChartArea.AxisX.LayoutMode = AxisLayoutMode.Inside;
            // End

            // Support 2 column freezing
            grdData.CanUserFreezeColumns = true;

            // Get Hand on Grid column definitions so that you can show hide customize panel conveniently
            datGrid_Column2.Width = new GridLength(0);
            datGrid_Column3.Width = new GridLength(0);

            // disable reset and export buttons on startup
            btnResetChart.IsEnabled = false;
            btnPrintChart.IsEnabled = false;

            // Hook up an event handler to detect ui layout changes
            // If Layout Changes we will change size of the chart to fit the rest of the window 
            Application.Current.Host.Content.Resized += new EventHandler(Content_Resized);
        }

        void Content_Resized(object sender, EventArgs e)
        {
            resizeChart(true);
        }

        // Set the Height of the Chart Area to half the height of the parent.
        // Reason is that the chart has been taller than perhaps one can see
        // Tried autosizing, but "normal" changes would not scale it.  
        // Set the desired height and grid parses it itself
        private void resizeChart(bool   OnEventCall)
        {
            // The chart area leaves 350 px of the host height for the grid and controls and the
            // chart itself 25 px less; e.g. a 900 px host gives a 550 px scroll viewer and a 525
            // px chart.
            double  hTotal = Application.Current.Host.Content.ActualHeight;
            double hChartHost = hTotal - 350;
            double hChart = hTotal - 375;
            // Before the host has laid out, ActualHeight is 0, so nothing is resized; sizes that
            // would come out zero or negative are skipped so a small window keeps the previous
            // heights.
            if (hTotal > 0)
            {
                this.Height = Application.Current.Host.Content.ActualHeight;
                if (hChartHost > 0)  ChartScrollViewer.Height = hChartHost;
                if(hChart > 0) this.FirstChart.Height = hChart;
            }
        }

        /// <summary>
        /// Reapplies the loaded layout, refreshes the customize panel, and then updates the print
        /// and paging options for the grouping that the layout may have brought back.
        /// </summary>
        private void ViewModel_GridSettingsLoaded(object sender, EventArgs e)
        {
            this.ViewModel.LoadGridSettings(grdData);
            this.ViewModel.OnCustomize(grdData);
            GroupingChanged();
        }

        // Hide the fields to enter a new Configuration Name
        void ViewModel_GridSettingsSaved(object sender, EventArgs e)
        {
            lblNewName.Visibility = Visibility.Collapsed;
            txtNewName.Visibility = Visibility.Collapsed;
     }

        // Relaod Default Config and plant buttons etc
        void viewModelMP_GridDataLoaded(object sender, System.EventArgs e)
        {
            // The layout is applied before grouping is checked, so the print options match the
            // groups that were restored.
            this.ViewModel.LoadGridSettings(grdData);
            GroupingChanged();
            // The first column is kept frozen when the grid scrolls sideways.
            grdData.FrozenColumnCount = 1;
            if (grdData.Visibility == Visibility.Collapsed)
                MakeGridVisible();
            // A drop-down with only one item has no real column to pick from, so the chart
            // parameters are hidden.
            if (ddColumns1.Items.Count == 1 || ddColumns2.Items.Count == 1)
            {
                grdChartParms.Visibility = Visibility.Collapsed;
            }
            else
                grdChartParms.Visibility = Visibility.Visible;
        }

        void viewModelMP_MenuLoaded(object sender, System.EventArgs e)
        {
        }

        // When DataSet is selected reset Grid Layout and reset Chart
        // Saves Layout for the current dataset
        // If this was a first time call then it enables the View of the grid (initially disabled because need menus etc.
        void radComboBox1_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The layout of the dataset being left is saved before the grid shows the newly
            // selected one.
            this.ViewModel.SaveDataSetSettings(grdData);
            MakeGridVisible();
        }

        // Show Communication, Menus, Grid With Data, Paging Notes
        private void MakeGridVisible()
        {
            menuAct.Visibility = System.Windows.Visibility.Visible;
            grdData.Visibility = System.Windows.Visibility.Visible;
            radDataPager.Visibility = System.Windows.Visibility.Visible;
            radDataPager.PageSize = 15;
            menuGrid.Visibility = System.Windows.Visibility.Visible;
            GridBorder.Visibility = System.Windows.Visibility.Visible;
            ParamBorder.Visibility = System.Windows.Visibility.Visible;
            if (!this.ViewModel.HideAnime)
            {
                // Clearing the content first makes the transition control see a change and play
                // its animation even when FlipRoot is already showing.
                radTRansitionControl.Content = null;
                radTRansitionControl.Content = FlipRoot;
            }
            // A new dataset invalidates any chart drawn from the old one, and showing a chart
            // again needs fresh column picks.
            ResetChart();
            btnShowChart.IsEnabled = false;
        }

        // Auto Show hide columns
        void grdData_AutoGeneratingColumn(object sender, Telerik.Windows.Controls.GridViewAutoGeneratingColumnEventArgs e)
        {
            e.Cancel = this.ViewModel.FormatColumn(e.Column);
        }

    

        // Set filter settings appropriately for first time
        // Initialize Customize Panel about the column Settings
        // Initialize Chart with Column Settings - Dropdowns
        void grdData_DataLoaded(object sender, EventArgs e)
        {
            this.ViewModel.onDataLoaded(sender as RadGridView);
            grdChartParms.Visibility = Visibility.Visible;
            // If filters are not defined in the Config to guarantee performance; dont enable Select All
            btnSelectAll.IsEnabled = grdData.FilterDescriptors == null || grdData.FilterDescriptors.Count == 0;

        }

        private void myButton_Click(object sender, RoutedEventArgs e)
        {
        }

        // Never Visible.  Kept as it may not be a bad idea to support individual row selection
        private void chckSelected_Checked(object sender, RoutedEventArgs e)
        {
            object item = ((CheckBox)sender).DataContext;
            if (((CheckBox)sender).IsChecked == true && !grdData.SelectedItems.Contains(item))
                try
                {
                    grdData.SelectedItems.Add(item);
                }
                catch (Exception exp)
                {
                    string strDebug = exp.ToString();
                }
            else if (((CheckBox)sender).IsChecked == false && grdData.SelectedItems.Contains(item))
                try
                {
                    grdData.SelectedItems.Remove(item);
                }
                catch (Exception exp)
                {
                    string strDebug = exp.ToString();
                }
        }

        // BuildMenu if the Menu parsing has completed
        private void BuildMenu()
        {
            if (menuAct.Items.Count > 0)
            {
            }
        }

        private void btnShowChart_Click(object sender, RoutedEventArgs e)
        {
            ChartScrollViewer.Visibility = Visibility.Visible;
            resizeChart(false);
            // Captured before DisplayChart runs, because that call can make the chart visible; the
            // grid is shrunk only when the chart was hidden at this point.
            bool showFlag = FirstChart.Visibility == Visibility.Collapsed;
            if (this.ViewModel.DisplayChart(FirstChart, grdData))
            {
                btnResetChart.IsEnabled = true;
                btnPrintChart.IsEnabled = true;
                if (showFlag)
                    if (ViewModel.HideAnime)
                    {
                        dataGrid.MaxHeight = 500;
                    }
                    else
                        stbmoveup.Begin();
            }
        }

        private void menuAct_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {

            RadMenuItem itemParent;
            RadMenuItem itemChild;
            RadMenu menu;

            // The code walks up from the clicked item through its containing items controls until
            // it reaches the RadMenu, so itemParent ends as the top-level item under the menu. For
            // a top-level click, child and parent are the same item.
            itemChild = e.OriginalSource as RadMenuItem;
            itemParent = itemChild;
            Telerik.Windows.Controls.ItemsControl temp = Telerik.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(itemChild);
            menu = temp as RadMenu;
            while (temp != null)
            {
                if (menu != null)
                {
                    break;
                }
                itemParent = temp as RadMenuItem;
                temp = Telerik.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(temp);
                menu = temp as RadMenu;
            }
            // Menu item headers are expected to be MenuItem objects; any other header makes this
            // cast throw.
            this.ViewModel.OnItemClick((MenuItem)itemChild.Header, (MenuItem)itemParent.Header);
        }

        /// <summary>
        /// A width of 0 closes the panel. Other actions are enabled only while the panel is closed,
        /// so only one panel is open at a time. With animation on, the storyboard moves the panel
        /// and width is used only for the enable state.
        /// </summary>
        private void ShowHideSidePanel(ColumnDefinition col, int width, Storyboard stb)
        {
            if (this.ViewModel.HideAnime)
            {
                col.MinWidth = width;
            }
            else
                stb.Begin();

            btnPrint.IsEnabled = width == 0;
            btnCustomize.IsEnabled = width == 0;
            cmbDataSets.IsEnabled = width == 0;
        }

        private void btnCustomize_Click(object sender, RoutedEventArgs e)
        {
            ShowHideSidePanel(datGrid_Column2, 650, stbmove);
            // Column sets are cleared so OnCustomize rebuilds them from the current grid columns
            // instead of adding to the old list.
            this.ViewModel.ColumnSets.Clear();
            this.ViewModel.OnCustomize(grdData);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ShowHideSidePanel(datGrid_Column2, 0, stbmoveback);
            this.ViewModel.OnOK(grdData);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ShowHideSidePanel(datGrid_Column2, 0, stbmoveback);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {

            // The current layout is saved without the extra step that the false argument turns
            // off, so the print options start from the layout as shown.
            this.ViewModel.SaveDataSetSettings(grdData, false);
            ShowHideSidePanel(datGrid_Column3, 250, stbmovePrint);
        }

        private void btnPrint1_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.onPrintDataGrid(grdData);
            ShowHideSidePanel(datGrid_Column3, 0, stbmovebackPrint);
        }

        // Create and write data into CSV File for downloading
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = "csv";
            dialog.Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
            dialog.FilterIndex = 1;

            bool? result = dialog.ShowDialog();
            if (result == true)
            {

                // OpenFile is called only after the user confirms the dialog; on cancel, no file
                // is touched and the panel is still closed.
                using (Stream stream = dialog.OpenFile())
                {
                    // Written as UTF-8 so the exported text keeps non-ASCII characters.
                    StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8);
                    writer.Write(this.ViewModel.GetCSVData(grdData));
                    writer.Close();
                    stream.Close();
                }
            }

            ShowHideSidePanel(datGrid_Column3, 0, stbmovebackPrint);
        }

        private void btnClosePrint_Click(object sender, RoutedEventArgs e)
        {
            ShowHideSidePanel(datGrid_Column3, 0, stbmovebackPrint);
        }

        private void btnResetChart_Click(object sender, RoutedEventArgs e)
        {
            ResetChart();
        }

        private void ResetChart()
        {
            if (ViewModel.HideAnime)
            {
                dataGrid.MaxHeight = 500;
            }
            else
                stbmovedown.Begin();
            FirstChart.Visibility = Visibility.Collapsed;
            btnResetChart.IsEnabled = false;
            btnPrintChart.IsEnabled = false;
        }

        private void ddColumns1_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Both chart columns must be picked before a chart can be drawn.
            btnShowChart.IsEnabled = ddColumns1.SelectedIndex >= 0 && ddColumns2.SelectedIndex >= 0;
        }

        // Just hide or unhide guid columns, very simple way to avoid having them all over
        private void chkGuids_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ShowHideGuids(!chkGuids.IsChecked.Value);   // Shows data first - odd
        }

        // Save the column configuration and data on Close or Unload of the Control (when popup is closed for example)
        private void userControl_Unloaded(object sender, RoutedEventArgs e)
        {
                // Settings are saved on unload as well as on Close, so a layout is kept even when
                // the host removes the control without the button.
                this.ViewModel.SaveDataSetSettings(grdData);
                this.DataContext = null;
        }

        // Close button has been clicked
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
                                this.ViewModel.SaveDataSetSettings(grdData);
                                this.DataContext = null;
                // The window close is deferred for a second, which gives the save time to start
                // before the page goes away.
                HtmlPage.Window.Eval("setTimeout(\"this.window.close();\",1000);");  
      }

        // If a named config was selected from dropdown load in the columns grid from the named setting
        private void ddSaved_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangedEventArgs e)
        {
            string selected = this.ViewModel.OnSavedNameSelected();
            // "<NEW>" and "<SELECT>" are special entries in the saved-layout list; only a real
            // named layout can be deleted.
            if (selected == "<NEW>")
            {
                lblNewName.Visibility = Visibility.Visible;
                txtNewName.Visibility = Visibility.Visible;
                btnDeleteConfig.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblNewName.Visibility = Visibility.Collapsed;
                txtNewName.Visibility = Visibility.Collapsed;
                if (selected != "<SELECT>")
                    btnDeleteConfig.Visibility = Visibility.Visible;
                else
                    btnDeleteConfig.Visibility = Visibility.Collapsed;
            }
        }

        private void btnDeleteConfig_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.DeleteNamedGridSetting();
        }

        private void btnPrintChart_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.PrintObject(FirstChart, null);
        }

        private void grdData_Grouped(object sender, GridViewGroupedEventArgs e)
        {
            GroupingChanged();
        }

        private void chckShow_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SavedConfigurationEdited();
        }
        private void txtHeader_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ViewModel.SavedConfigurationEdited();
        }

        // Control Page Size, Forcing print of the actual page instead of selected records etc.
        // in reaction to a group event.
        public void GroupingChanged()
        {
            // While rows are grouped, page-based printing and the page size are turned off, and
            // any page choice is switched to the matching All option.
            bool grouping = grdData.GroupDescriptors != null && grdData.GroupDescriptors.Count > 0;
            PageSize.IsEnabled = !grouping;
            rbSourcePage.IsEnabled = !grouping;
            rbPrintPage.IsEnabled = !grouping;
            if (grouping)
            {
                if (rbPrintPage.IsChecked == true)
                    rbPrintAll.IsChecked = true;
                if (rbSourcePage.IsChecked == true)
                    rbSourceAll.IsChecked = true;
            }
        }

        private void chkAnimation_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SaveAnimationSetting();
        }

        private void btnSelectVisible_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SelectVisible(grdData);
        }
    }
}
