namespace DiscoverySetup
{
    
    using System;
    using System.Diagnostics;
    
    public partial class DiscoverySetupForm1 : System.Windows.Forms.Form
    {
        
        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscoverySetupForm1));
            System.Windows.Forms.DataGridViewCellStyle DataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle DataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle DataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle DataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle DataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.scNav = new System.Windows.Forms.SplitContainer();
            this.tsNav = new System.Windows.Forms.ToolStrip();
            this.tslblHeader = new System.Windows.Forms.ToolStripLabel();
            this.tslblSubHeader = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbGeneral = new System.Windows.Forms.ToolStripButton();
            this.tsbHost = new System.Windows.Forms.ToolStripButton();
            this.tsbTrace = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbPermissions = new System.Windows.Forms.ToolStripButton();
            this.tsbActivity = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbService = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbQueue = new System.Windows.Forms.ToolStripButton();
            this.scButton = new System.Windows.Forms.SplitContainer();
            this.scTab = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblSectionHeader = new System.Windows.Forms.Label();
            this.tcSettings = new DiscoverySetup.NoTabsTabControl();
            this.tpGeneral = new System.Windows.Forms.TabPage();
            this.panel8 = new System.Windows.Forms.Panel();
            this.btnSetDates = new System.Windows.Forms.Button();
            this.chklstTasks = new System.Windows.Forms.CheckedListBox();
            this.btnRunNow = new System.Windows.Forms.Button();
            this.lblNextDiscoveryRunTime = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.tcTimes = new DiscoverySetup.NoTabsTabControl();
            this.tpHourly = new System.Windows.Forms.TabPage();
            this.cbHourlyMin = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.tpDaily = new System.Windows.Forms.TabPage();
            this.cbDailyStartMin = new System.Windows.Forms.ComboBox();
            this.cbDailyStartHour = new System.Windows.Forms.ComboBox();
            this.label23 = new System.Windows.Forms.Label();
            this.tbWeekly = new System.Windows.Forms.TabPage();
            this.cbWeeklyStartMin = new System.Windows.Forms.ComboBox();
            this.cbWeeklyStartHour = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.cbWeeklyStartDay = new System.Windows.Forms.ComboBox();
            this.label25 = new System.Windows.Forms.Label();
            this.tpMonthly = new System.Windows.Forms.TabPage();
            this.pnlByDay = new System.Windows.Forms.Panel();
            this.cbMonthlyNum = new System.Windows.Forms.ComboBox();
            this.cbMonthlyMin = new System.Windows.Forms.ComboBox();
            this.cbMonthlyHour = new System.Windows.Forms.ComboBox();
            this.label27 = new System.Windows.Forms.Label();
            this.cbMonthlyDay = new System.Windows.Forms.ComboBox();
            this.rbByDay = new System.Windows.Forms.RadioButton();
            this.pnlByDate = new System.Windows.Forms.Panel();
            this.cbMonthlyStartMin = new System.Windows.Forms.ComboBox();
            this.cbMonthlyStartHour = new System.Windows.Forms.ComboBox();
            this.label26 = new System.Windows.Forms.Label();
            this.cbMonthlyStartNum = new System.Windows.Forms.ComboBox();
            this.rbByDate = new System.Windows.Forms.RadioButton();
            this.rbMonthly = new System.Windows.Forms.RadioButton();
            this.rbWeekly = new System.Windows.Forms.RadioButton();
            this.rbDaily = new System.Windows.Forms.RadioButton();
            this.rbHourly = new System.Windows.Forms.RadioButton();
            this.panel7 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.cmbRunType = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtSQLConnection = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.tpTraceSettings = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.dgvTraceSettings = new System.Windows.Forms.DataGridView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.tpPermsSettings = new System.Windows.Forms.TabPage();
            this.chkBa = new System.Windows.Forms.CheckBox();
            this.chkPermissions = new System.Windows.Forms.CheckBox();
            this.tpActivity = new System.Windows.Forms.TabPage();
            this.gbStatTypes = new System.Windows.Forms.GroupBox();
            this.chkSiteCollection = new System.Windows.Forms.CheckBox();
            this.chkWAP = new System.Windows.Forms.CheckBox();
            this.chkFarm = new System.Windows.Forms.CheckBox();
            this.chkWebParts = new System.Windows.Forms.CheckBox();
            this.chkStats = new System.Windows.Forms.CheckBox();
            this.chkStorage = new System.Windows.Forms.CheckBox();
            this.chkActivity = new System.Windows.Forms.CheckBox();
            this.tpServiceProps = new System.Windows.Forms.TabPage();
            this.panel6 = new System.Windows.Forms.Panel();
            this.chkChange = new System.Windows.Forms.CheckBox();
            this.btnApply = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.txtConfirmPwd = new System.Windows.Forms.MaskedTextBox();
            this.txtPassword = new System.Windows.Forms.MaskedTextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtServiceAccount = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.btnResume = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.lblServiceStatus = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lblServiceDisplayName = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lblServiceName = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tpViewQueue = new System.Windows.Forms.TabPage();
            this.dgvQueue = new System.Windows.Forms.DataGridView();
            this.QueueID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.farmguid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.active = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ImageStatus = new System.Windows.Forms.DataGridViewImageColumn();
            this.QueueDateTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Title = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueueOrder = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastRunStartDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastRunEndDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueueMessage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlQueue = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbRefreshRate = new System.Windows.Forms.ComboBox();
            this.chkAutoRefresh = new System.Windows.Forms.CheckBox();
            this.lblQueueMessage = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TabPage();
            this.txtTenantUrl = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.txtSiteUrl = new System.Windows.Forms.TextBox();
            this.txtTenantPwd = new System.Windows.Forms.MaskedTextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.txtTenantAccount = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.scNav)).BeginInit();
            this.scNav.Panel1.SuspendLayout();
            this.scNav.Panel2.SuspendLayout();
            this.scNav.SuspendLayout();
            this.tsNav.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scButton)).BeginInit();
            this.scButton.Panel1.SuspendLayout();
            this.scButton.Panel2.SuspendLayout();
            this.scButton.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scTab)).BeginInit();
            this.scTab.Panel1.SuspendLayout();
            this.scTab.Panel2.SuspendLayout();
            this.scTab.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tcSettings.SuspendLayout();
            this.tpGeneral.SuspendLayout();
            this.panel8.SuspendLayout();
            this.tcTimes.SuspendLayout();
            this.tpHourly.SuspendLayout();
            this.tpDaily.SuspendLayout();
            this.tbWeekly.SuspendLayout();
            this.tpMonthly.SuspendLayout();
            this.pnlByDay.SuspendLayout();
            this.pnlByDate.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tpTraceSettings.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTraceSettings)).BeginInit();
            this.panel2.SuspendLayout();
            this.tpPermsSettings.SuspendLayout();
            this.tpActivity.SuspendLayout();
            this.gbStatTypes.SuspendLayout();
            this.tpServiceProps.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel5.SuspendLayout();
            this.tpViewQueue.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvQueue)).BeginInit();
            this.pnlQueue.SuspendLayout();
            this.tbHost.SuspendLayout();
            this.SuspendLayout();
            // 
            // scNav
            // 
            this.scNav.BackColor = System.Drawing.Color.CornflowerBlue;
            this.scNav.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scNav.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.scNav.IsSplitterFixed = true;
            this.scNav.Location = new System.Drawing.Point(0, 0);
            this.scNav.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.scNav.Name = "scNav";
            // 
            // scNav.Panel1
            // 
            this.scNav.Panel1.BackColor = System.Drawing.Color.CornflowerBlue;
            this.scNav.Panel1.Controls.Add(this.tsNav);
            // 
            // scNav.Panel2
            // 
            this.scNav.Panel2.BackColor = System.Drawing.Color.White;
            this.scNav.Panel2.Controls.Add(this.scButton);
            this.scNav.Size = new System.Drawing.Size(983, 650);
            this.scNav.SplitterDistance = 166;
            this.scNav.SplitterWidth = 1;
            this.scNav.TabIndex = 0;
            // 
            // tsNav
            // 
            this.tsNav.BackColor = System.Drawing.Color.CornflowerBlue;
            this.tsNav.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tsNav.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsNav.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsNav.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                        this.tslblHeader,
                        this.tslblSubHeader,
                        this.toolStripSeparator4,
                        this.tsbGeneral,
                        this.tsbHost,
                        this.tsbTrace,
                        this.toolStripSeparator3,
                        this.tsbPermissions,
                        this.tsbActivity,
                        this.toolStripSeparator1,
                        this.tsbService,
                        this.toolStripSeparator2,
                        this.tsbQueue});
            this.tsNav.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.tsNav.Location = new System.Drawing.Point(0, 0);
            this.tsNav.Name = "tsNav";
            this.tsNav.Size = new System.Drawing.Size(166, 650);
            this.tsNav.TabIndex = 0;
            this.tsNav.Text = "toolStrip1";
            // 
            // tslblHeader
            // 
            this.tslblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tslblHeader.ForeColor = System.Drawing.Color.White;
            this.tslblHeader.Name = "tslblHeader";
            this.tslblHeader.Size = new System.Drawing.Size(164, 39);
            this.tslblHeader.Text = "Brabefen";
            // 
            // tslblSubHeader
            // 
            this.tslblSubHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tslblSubHeader.ForeColor = System.Drawing.Color.White;
            this.tslblSubHeader.Name = "tslblSubHeader";
            this.tslblSubHeader.Size = new System.Drawing.Size(164, 24);
            this.tslblSubHeader.Text = "Discovery Setup";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(164, 6);
            // 
            // tsbGeneral
            // 
            this.tsbGeneral.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbGeneral.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbGeneral.ForeColor = System.Drawing.Color.White;
            this.tsbGeneral.Image = ((System.Drawing.Image)(resources.GetObject("tsbGeneral.Image")));
            this.tsbGeneral.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGeneral.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbGeneral.Name = "tsbGeneral";
            this.tsbGeneral.Size = new System.Drawing.Size(164, 20);
            this.tsbGeneral.Tag = "0";
            this.tsbGeneral.Text = "General";
            this.tsbGeneral.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbGeneral.Click += new System.EventHandler(this.tsb_Click);
            // 
            // tsbHost
            // 
            this.tsbHost.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbHost.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.tsbHost.ForeColor = System.Drawing.Color.White;
            this.tsbHost.Image = ((System.Drawing.Image)(resources.GetObject("tsbHost.Image")));
            this.tsbHost.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbHost.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbHost.Name = "tsbHost";
            this.tsbHost.Size = new System.Drawing.Size(164, 20);
            this.tsbHost.Tag = "6";
            this.tsbHost.Text = "Host Settings";
            this.tsbHost.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbHost.Click += new System.EventHandler(this.tsb_Click);
            // 
            // tsbTrace
            // 
            this.tsbTrace.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbTrace.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbTrace.ForeColor = System.Drawing.Color.White;
            this.tsbTrace.Image = ((System.Drawing.Image)(resources.GetObject("tsbTrace.Image")));
            this.tsbTrace.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTrace.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbTrace.Name = "tsbTrace";
            this.tsbTrace.Size = new System.Drawing.Size(164, 20);
            this.tsbTrace.Tag = "1";
            this.tsbTrace.Text = "Trace Settings";
            this.tsbTrace.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbTrace.Click += new System.EventHandler(this.tsb_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(164, 6);
            // 
            // tsbPermissions
            // 
            this.tsbPermissions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbPermissions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbPermissions.ForeColor = System.Drawing.Color.White;
            this.tsbPermissions.Image = ((System.Drawing.Image)(resources.GetObject("tsbPermissions.Image")));
            this.tsbPermissions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPermissions.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbPermissions.Name = "tsbPermissions";
            this.tsbPermissions.Size = new System.Drawing.Size(164, 20);
            this.tsbPermissions.Tag = "2";
            this.tsbPermissions.Text = "Permissions";
            this.tsbPermissions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbPermissions.Click += new System.EventHandler(this.tsb_Click);
            // 
            // tsbActivity
            // 
            this.tsbActivity.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbActivity.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbActivity.ForeColor = System.Drawing.Color.White;
            this.tsbActivity.Image = ((System.Drawing.Image)(resources.GetObject("tsbActivity.Image")));
            this.tsbActivity.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbActivity.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbActivity.Name = "tsbActivity";
            this.tsbActivity.Size = new System.Drawing.Size(164, 20);
            this.tsbActivity.Tag = "3";
            this.tsbActivity.Text = "Site Analytics";
            this.tsbActivity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbActivity.Click += new System.EventHandler(this.tsb_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(164, 6);
            // 
            // tsbService
            // 
            this.tsbService.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbService.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbService.ForeColor = System.Drawing.Color.White;
            this.tsbService.Image = ((System.Drawing.Image)(resources.GetObject("tsbService.Image")));
            this.tsbService.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbService.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbService.Name = "tsbService";
            this.tsbService.Size = new System.Drawing.Size(164, 20);
            this.tsbService.Tag = "4";
            this.tsbService.Text = "Service Properties";
            this.tsbService.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbService.Click += new System.EventHandler(this.tsb_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(164, 6);
            // 
            // tsbQueue
            // 
            this.tsbQueue.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbQueue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbQueue.ForeColor = System.Drawing.Color.White;
            this.tsbQueue.Image = ((System.Drawing.Image)(resources.GetObject("tsbQueue.Image")));
            this.tsbQueue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbQueue.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbQueue.Name = "tsbQueue";
            this.tsbQueue.Size = new System.Drawing.Size(164, 20);
            this.tsbQueue.Tag = "5";
            this.tsbQueue.Text = "View Queue";
            this.tsbQueue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbQueue.Click += new System.EventHandler(this.tsb_Click);
            // 
            // scButton
            // 
            this.scButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scButton.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.scButton.IsSplitterFixed = true;
            this.scButton.Location = new System.Drawing.Point(0, 0);
            this.scButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.scButton.Name = "scButton";
            this.scButton.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scButton.Panel1
            // 
            this.scButton.Panel1.AutoScroll = true;
            this.scButton.Panel1.Controls.Add(this.scTab);
            // 
            // scButton.Panel2
            // 
            this.scButton.Panel2.Controls.Add(this.btnOk);
            this.scButton.Panel2.Controls.Add(this.btnCancel);
            this.scButton.Size = new System.Drawing.Size(816, 650);
            this.scButton.SplitterDistance = 600;
            this.scButton.SplitterWidth = 8;
            this.scButton.TabIndex = 0;
            // 
            // scTab
            // 
            this.scTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scTab.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.scTab.Location = new System.Drawing.Point(0, 0);
            this.scTab.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.scTab.Name = "scTab";
            this.scTab.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scTab.Panel1
            // 
            this.scTab.Panel1.Controls.Add(this.tableLayoutPanel1);
            // 
            // scTab.Panel2
            // 
            this.scTab.Panel2.Controls.Add(this.tcSettings);
            this.scTab.Size = new System.Drawing.Size(816, 600);
            this.scTab.SplitterDistance = 44;
            this.scTab.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblSectionHeader, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(816, 44);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(2, 3);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(36, 38);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lblSectionHeader
            // 
            this.lblSectionHeader.AutoSize = true;
            this.lblSectionHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSectionHeader.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblSectionHeader.Location = new System.Drawing.Point(42, 0);
            this.lblSectionHeader.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblSectionHeader.Name = "lblSectionHeader";
            this.lblSectionHeader.Size = new System.Drawing.Size(772, 44);
            this.lblSectionHeader.TabIndex = 1;
            this.lblSectionHeader.Text = "Tab texted Goes here";
            this.lblSectionHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tcSettings
            // 
            this.tcSettings.Controls.Add(this.tpGeneral);
            this.tcSettings.Controls.Add(this.tpTraceSettings);
            this.tcSettings.Controls.Add(this.tpPermsSettings);
            this.tcSettings.Controls.Add(this.tpActivity);
            this.tcSettings.Controls.Add(this.tpServiceProps);
            this.tcSettings.Controls.Add(this.tpViewQueue);
            this.tcSettings.Controls.Add(this.tbHost);
            this.tcSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcSettings.Location = new System.Drawing.Point(0, 0);
            this.tcSettings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tcSettings.Name = "tcSettings";
            this.tcSettings.SelectedIndex = 0;
            this.tcSettings.Size = new System.Drawing.Size(816, 552);
            this.tcSettings.TabIndex = 1;
            // 
            // tpGeneral
            // 
            this.tpGeneral.AutoScroll = true;
            this.tpGeneral.BackColor = System.Drawing.Color.White;
            this.tpGeneral.Controls.Add(this.panel8);
            this.tpGeneral.Controls.Add(this.panel7);
            this.tpGeneral.Controls.Add(this.panel4);
            this.tpGeneral.Controls.Add(this.panel1);
            this.tpGeneral.Location = new System.Drawing.Point(4, 22);
            this.tpGeneral.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpGeneral.Name = "tpGeneral";
            this.tpGeneral.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpGeneral.Size = new System.Drawing.Size(808, 526);
            this.tpGeneral.TabIndex = 0;
            this.tpGeneral.Text = "General";
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.btnSetDates);
            this.panel8.Controls.Add(this.chklstTasks);
            this.panel8.Controls.Add(this.btnRunNow);
            this.panel8.Controls.Add(this.lblNextDiscoveryRunTime);
            this.panel8.Controls.Add(this.label17);
            this.panel8.Controls.Add(this.tcTimes);
            this.panel8.Controls.Add(this.rbMonthly);
            this.panel8.Controls.Add(this.rbWeekly);
            this.panel8.Controls.Add(this.rbDaily);
            this.panel8.Controls.Add(this.rbHourly);
            this.panel8.Location = new System.Drawing.Point(20, 264);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(716, 256);
            this.panel8.TabIndex = 11;
            // 
            // btnSetDates
            // 
            this.btnSetDates.Location = new System.Drawing.Point(487, 224);
            this.btnSetDates.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnSetDates.Name = "btnSetDates";
            this.btnSetDates.Size = new System.Drawing.Size(74, 25);
            this.btnSetDates.TabIndex = 10;
            this.btnSetDates.Text = "Set Discovery Dates";
            this.btnSetDates.UseVisualStyleBackColor = true;
            this.btnSetDates.Click += new System.EventHandler(this.btnSetDates_Click);
            // 
            // chklstTasks
            // 
            this.chklstTasks.FormattingEnabled = true;
            this.chklstTasks.Location = new System.Drawing.Point(583, 28);
            this.chklstTasks.Name = "chklstTasks";
            this.chklstTasks.Size = new System.Drawing.Size(120, 184);
            this.chklstTasks.TabIndex = 9;
            // 
            // btnRunNow
            // 
            this.btnRunNow.Location = new System.Drawing.Point(627, 224);
            this.btnRunNow.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnRunNow.Name = "btnRunNow";
            this.btnRunNow.Size = new System.Drawing.Size(74, 25);
            this.btnRunNow.TabIndex = 8;
            this.btnRunNow.Text = "Run Now";
            this.btnRunNow.UseVisualStyleBackColor = true;
            this.btnRunNow.Click += new System.EventHandler(this.btnRunNow_Click);
            // 
            // lblNextDiscoveryRunTime
            // 
            this.lblNextDiscoveryRunTime.AutoSize = true;
            this.lblNextDiscoveryRunTime.Location = new System.Drawing.Point(201, 229);
            this.lblNextDiscoveryRunTime.Name = "lblNextDiscoveryRunTime";
            this.lblNextDiscoveryRunTime.Size = new System.Drawing.Size(129, 13);
            this.lblNextDiscoveryRunTime.TabIndex = 7;
            this.lblNextDiscoveryRunTime.Text = "Next RunTime Goes Here";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(113, 229);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(82, 13);
            this.label17.TabIndex = 6;
            this.label17.Text = "Next Discovery:";
            // 
            // tcTimes
            // 
            this.tcTimes.Controls.Add(this.tpHourly);
            this.tcTimes.Controls.Add(this.tpDaily);
            this.tcTimes.Controls.Add(this.tbWeekly);
            this.tcTimes.Controls.Add(this.tpMonthly);
            this.tcTimes.Location = new System.Drawing.Point(113, 3);
            this.tcTimes.Name = "tcTimes";
            this.tcTimes.SelectedIndex = 0;
            this.tcTimes.Size = new System.Drawing.Size(452, 215);
            this.tcTimes.TabIndex = 5;
            // 
            // tpHourly
            // 
            this.tpHourly.BackColor = System.Drawing.Color.White;
            this.tpHourly.Controls.Add(this.cbHourlyMin);
            this.tpHourly.Controls.Add(this.label18);
            this.tpHourly.Controls.Add(this.label19);
            this.tpHourly.Location = new System.Drawing.Point(4, 22);
            this.tpHourly.Name = "tpHourly";
            this.tpHourly.Padding = new System.Windows.Forms.Padding(3);
            this.tpHourly.Size = new System.Drawing.Size(444, 189);
            this.tpHourly.TabIndex = 1;
            this.tpHourly.Text = "tabPage2";
            // 
            // cbHourlyMin
            // 
            this.cbHourlyMin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHourlyMin.FormattingEnabled = true;
            this.cbHourlyMin.Location = new System.Drawing.Point(32, 44);
            this.cbHourlyMin.Name = "cbHourlyMin";
            this.cbHourlyMin.Size = new System.Drawing.Size(46, 21);
            this.cbHourlyMin.TabIndex = 12;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(78, 44);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(108, 13);
            this.label18.TabIndex = 5;
            this.label18.Text = "minutes past the hour";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(29, 12);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(96, 13);
            this.label19.TabIndex = 3;
            this.label19.Text = "Starting every hour";
            // 
            // tpDaily
            // 
            this.tpDaily.BackColor = System.Drawing.Color.White;
            this.tpDaily.Controls.Add(this.cbDailyStartMin);
            this.tpDaily.Controls.Add(this.cbDailyStartHour);
            this.tpDaily.Controls.Add(this.label23);
            this.tpDaily.Location = new System.Drawing.Point(4, 22);
            this.tpDaily.Name = "tpDaily";
            this.tpDaily.Size = new System.Drawing.Size(444, 189);
            this.tpDaily.TabIndex = 2;
            this.tpDaily.Text = "tabPage1";
            // 
            // cbDailyStartMin
            // 
            this.cbDailyStartMin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDailyStartMin.FormattingEnabled = true;
            this.cbDailyStartMin.Location = new System.Drawing.Point(119, 48);
            this.cbDailyStartMin.Name = "cbDailyStartMin";
            this.cbDailyStartMin.Size = new System.Drawing.Size(46, 21);
            this.cbDailyStartMin.TabIndex = 11;
            // 
            // cbDailyStartHour
            // 
            this.cbDailyStartHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDailyStartHour.FormattingEnabled = true;
            this.cbDailyStartHour.Location = new System.Drawing.Point(49, 48);
            this.cbDailyStartHour.Name = "cbDailyStartHour";
            this.cbDailyStartHour.Size = new System.Drawing.Size(64, 21);
            this.cbDailyStartHour.TabIndex = 10;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(46, 24);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(92, 13);
            this.label23.TabIndex = 7;
            this.label23.Text = "Starting every day";
            // 
            // tbWeekly
            // 
            this.tbWeekly.BackColor = System.Drawing.Color.White;
            this.tbWeekly.Controls.Add(this.cbWeeklyStartMin);
            this.tbWeekly.Controls.Add(this.cbWeeklyStartHour);
            this.tbWeekly.Controls.Add(this.label16);
            this.tbWeekly.Controls.Add(this.cbWeeklyStartDay);
            this.tbWeekly.Controls.Add(this.label25);
            this.tbWeekly.Location = new System.Drawing.Point(4, 22);
            this.tbWeekly.Name = "tbWeekly";
            this.tbWeekly.Size = new System.Drawing.Size(444, 189);
            this.tbWeekly.TabIndex = 3;
            this.tbWeekly.Text = "tabPage1";
            // 
            // cbWeeklyStartMin
            // 
            this.cbWeeklyStartMin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbWeeklyStartMin.FormattingEnabled = true;
            this.cbWeeklyStartMin.Location = new System.Drawing.Point(255, 49);
            this.cbWeeklyStartMin.Name = "cbWeeklyStartMin";
            this.cbWeeklyStartMin.Size = new System.Drawing.Size(46, 21);
            this.cbWeeklyStartMin.TabIndex = 14;
            // 
            // cbWeeklyStartHour
            // 
            this.cbWeeklyStartHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbWeeklyStartHour.FormattingEnabled = true;
            this.cbWeeklyStartHour.Location = new System.Drawing.Point(185, 49);
            this.cbWeeklyStartHour.Name = "cbWeeklyStartHour";
            this.cbWeeklyStartHour.Size = new System.Drawing.Size(64, 21);
            this.cbWeeklyStartHour.TabIndex = 13;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(163, 52);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(16, 13);
            this.label16.TabIndex = 11;
            this.label16.Text = "at";
            // 
            // cbWeeklyStartDay
            // 
            this.cbWeeklyStartDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbWeeklyStartDay.FormattingEnabled = true;
            this.cbWeeklyStartDay.Location = new System.Drawing.Point(36, 48);
            this.cbWeeklyStartDay.Name = "cbWeeklyStartDay";
            this.cbWeeklyStartDay.Size = new System.Drawing.Size(121, 21);
            this.cbWeeklyStartDay.TabIndex = 9;
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(33, 27);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(101, 13);
            this.label25.TabIndex = 7;
            this.label25.Text = "Starting every week";
            // 
            // tpMonthly
            // 
            this.tpMonthly.BackColor = System.Drawing.Color.White;
            this.tpMonthly.Controls.Add(this.pnlByDay);
            this.tpMonthly.Controls.Add(this.rbByDay);
            this.tpMonthly.Controls.Add(this.pnlByDate);
            this.tpMonthly.Controls.Add(this.rbByDate);
            this.tpMonthly.Location = new System.Drawing.Point(4, 22);
            this.tpMonthly.Name = "tpMonthly";
            this.tpMonthly.Size = new System.Drawing.Size(444, 189);
            this.tpMonthly.TabIndex = 4;
            this.tpMonthly.Text = "tabPage1";
            // 
            // pnlByDay
            // 
            this.pnlByDay.Controls.Add(this.cbMonthlyNum);
            this.pnlByDay.Controls.Add(this.cbMonthlyMin);
            this.pnlByDay.Controls.Add(this.cbMonthlyHour);
            this.pnlByDay.Controls.Add(this.label27);
            this.pnlByDay.Controls.Add(this.cbMonthlyDay);
            this.pnlByDay.Enabled = false;
            this.pnlByDay.Location = new System.Drawing.Point(29, 142);
            this.pnlByDay.Name = "pnlByDay";
            this.pnlByDay.Size = new System.Drawing.Size(397, 40);
            this.pnlByDay.TabIndex = 31;
            // 
            // cbMonthlyNum
            // 
            this.cbMonthlyNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyNum.FormattingEnabled = true;
            this.cbMonthlyNum.Location = new System.Drawing.Point(178, 10);
            this.cbMonthlyNum.Name = "cbMonthlyNum";
            this.cbMonthlyNum.Size = new System.Drawing.Size(68, 21);
            this.cbMonthlyNum.TabIndex = 33;
            // 
            // cbMonthlyMin
            // 
            this.cbMonthlyMin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyMin.FormattingEnabled = true;
            this.cbMonthlyMin.Location = new System.Drawing.Point(78, 10);
            this.cbMonthlyMin.Name = "cbMonthlyMin";
            this.cbMonthlyMin.Size = new System.Drawing.Size(46, 21);
            this.cbMonthlyMin.TabIndex = 32;
            // 
            // cbMonthlyHour
            // 
            this.cbMonthlyHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyHour.FormattingEnabled = true;
            this.cbMonthlyHour.Location = new System.Drawing.Point(8, 10);
            this.cbMonthlyHour.Name = "cbMonthlyHour";
            this.cbMonthlyHour.Size = new System.Drawing.Size(64, 21);
            this.cbMonthlyHour.TabIndex = 31;
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(135, 13);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(37, 13);
            this.label27.TabIndex = 30;
            this.label27.Text = "on the";
            // 
            // cbMonthlyDay
            // 
            this.cbMonthlyDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyDay.FormattingEnabled = true;
            this.cbMonthlyDay.Location = new System.Drawing.Point(261, 10);
            this.cbMonthlyDay.Name = "cbMonthlyDay";
            this.cbMonthlyDay.Size = new System.Drawing.Size(121, 21);
            this.cbMonthlyDay.TabIndex = 29;
            // 
            // rbByDay
            // 
            this.rbByDay.AutoSize = true;
            this.rbByDay.Location = new System.Drawing.Point(10, 119);
            this.rbByDay.Name = "rbByDay";
            this.rbByDay.Size = new System.Drawing.Size(160, 17);
            this.rbByDay.TabIndex = 30;
            this.rbByDay.Text = "By Day: starting every month";
            this.rbByDay.UseVisualStyleBackColor = true;
            this.rbByDay.CheckedChanged += new System.EventHandler(this.rbByDate_CheckedChanged);
            // 
            // pnlByDate
            // 
            this.pnlByDate.Controls.Add(this.cbMonthlyStartMin);
            this.pnlByDate.Controls.Add(this.cbMonthlyStartHour);
            this.pnlByDate.Controls.Add(this.label26);
            this.pnlByDate.Controls.Add(this.cbMonthlyStartNum);
            this.pnlByDate.Location = new System.Drawing.Point(29, 31);
            this.pnlByDate.Name = "pnlByDate";
            this.pnlByDate.Size = new System.Drawing.Size(374, 37);
            this.pnlByDate.TabIndex = 29;
            // 
            // cbMonthlyStartMin
            // 
            this.cbMonthlyStartMin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyStartMin.FormattingEnabled = true;
            this.cbMonthlyStartMin.Location = new System.Drawing.Point(73, 7);
            this.cbMonthlyStartMin.Name = "cbMonthlyStartMin";
            this.cbMonthlyStartMin.Size = new System.Drawing.Size(46, 21);
            this.cbMonthlyStartMin.TabIndex = 32;
            // 
            // cbMonthlyStartHour
            // 
            this.cbMonthlyStartHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyStartHour.FormattingEnabled = true;
            this.cbMonthlyStartHour.Location = new System.Drawing.Point(3, 7);
            this.cbMonthlyStartHour.Name = "cbMonthlyStartHour";
            this.cbMonthlyStartHour.Size = new System.Drawing.Size(64, 21);
            this.cbMonthlyStartHour.TabIndex = 31;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(130, 15);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(37, 13);
            this.label26.TabIndex = 30;
            this.label26.Text = "on the";
            // 
            // cbMonthlyStartNum
            // 
            this.cbMonthlyStartNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonthlyStartNum.FormattingEnabled = true;
            this.cbMonthlyStartNum.Location = new System.Drawing.Point(173, 7);
            this.cbMonthlyStartNum.Name = "cbMonthlyStartNum";
            this.cbMonthlyStartNum.Size = new System.Drawing.Size(68, 21);
            this.cbMonthlyStartNum.TabIndex = 29;
            // 
            // rbByDate
            // 
            this.rbByDate.AutoSize = true;
            this.rbByDate.Checked = true;
            this.rbByDate.Location = new System.Drawing.Point(10, 12);
            this.rbByDate.Name = "rbByDate";
            this.rbByDate.Size = new System.Drawing.Size(164, 17);
            this.rbByDate.TabIndex = 0;
            this.rbByDate.TabStop = true;
            this.rbByDate.Text = "By Date: starting every month";
            this.rbByDate.UseVisualStyleBackColor = true;
            this.rbByDate.CheckedChanged += new System.EventHandler(this.rbByDate_CheckedChanged);
            // 
            // rbMonthly
            // 
            this.rbMonthly.AutoSize = true;
            this.rbMonthly.Location = new System.Drawing.Point(21, 137);
            this.rbMonthly.Name = "rbMonthly";
            this.rbMonthly.Size = new System.Drawing.Size(62, 17);
            this.rbMonthly.TabIndex = 4;
            this.rbMonthly.Tag = "3";
            this.rbMonthly.Text = "Monthly";
            this.rbMonthly.UseVisualStyleBackColor = true;
            this.rbMonthly.CheckedChanged += new System.EventHandler(this.rbDaily_CheckedChanged);
            // 
            // rbWeekly
            // 
            this.rbWeekly.AutoSize = true;
            this.rbWeekly.Location = new System.Drawing.Point(21, 101);
            this.rbWeekly.Name = "rbWeekly";
            this.rbWeekly.Size = new System.Drawing.Size(61, 17);
            this.rbWeekly.TabIndex = 3;
            this.rbWeekly.Tag = "2";
            this.rbWeekly.Text = "Weekly";
            this.rbWeekly.UseVisualStyleBackColor = true;
            this.rbWeekly.CheckedChanged += new System.EventHandler(this.rbDaily_CheckedChanged);
            // 
            // rbDaily
            // 
            this.rbDaily.AutoSize = true;
            this.rbDaily.Checked = true;
            this.rbDaily.Location = new System.Drawing.Point(21, 67);
            this.rbDaily.Name = "rbDaily";
            this.rbDaily.Size = new System.Drawing.Size(48, 17);
            this.rbDaily.TabIndex = 2;
            this.rbDaily.TabStop = true;
            this.rbDaily.Tag = "1";
            this.rbDaily.Text = "Daily";
            this.rbDaily.UseVisualStyleBackColor = true;
            this.rbDaily.CheckedChanged += new System.EventHandler(this.rbDaily_CheckedChanged);
            // 
            // rbHourly
            // 
            this.rbHourly.AutoSize = true;
            this.rbHourly.Location = new System.Drawing.Point(21, 31);
            this.rbHourly.Name = "rbHourly";
            this.rbHourly.Size = new System.Drawing.Size(55, 17);
            this.rbHourly.TabIndex = 1;
            this.rbHourly.Tag = "0";
            this.rbHourly.Text = "Hourly";
            this.rbHourly.UseVisualStyleBackColor = true;
            this.rbHourly.CheckedChanged += new System.EventHandler(this.rbDaily_CheckedChanged);
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.Color.Gainsboro;
            this.panel7.Controls.Add(this.label5);
            this.panel7.Location = new System.Drawing.Point(9, 230);
            this.panel7.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(744, 28);
            this.panel7.TabIndex = 10;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(2, 6);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(196, 16);
            this.label5.TabIndex = 0;
            this.label5.Text = "Discovery Runtime settings";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.linkLabel1);
            this.panel4.Controls.Add(this.cmbRunType);
            this.panel4.Controls.Add(this.label8);
            this.panel4.Controls.Add(this.txtSQLConnection);
            this.panel4.Controls.Add(this.label6);
            this.panel4.Location = new System.Drawing.Point(20, 52);
            this.panel4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(716, 151);
            this.panel4.TabIndex = 9;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(70, 78);
            this.linkLabel1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(85, 13);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Test Connection";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // cmbRunType
            // 
            this.cmbRunType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRunType.FormattingEnabled = true;
            this.cmbRunType.Location = new System.Drawing.Point(269, 3);
            this.cmbRunType.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.cmbRunType.Name = "cmbRunType";
            this.cmbRunType.Size = new System.Drawing.Size(234, 21);
            this.cmbRunType.TabIndex = 3;
            this.cmbRunType.Tag = "";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(7, 9);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(162, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "Configure Discovery to run under";
            // 
            // txtSQLConnection
            // 
            this.txtSQLConnection.Location = new System.Drawing.Point(269, 39);
            this.txtSQLConnection.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtSQLConnection.Multiline = true;
            this.txtSQLConnection.Name = "txtSQLConnection";
            this.txtSQLConnection.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSQLConnection.Size = new System.Drawing.Size(434, 83);
            this.txtSQLConnection.TabIndex = 1;
            this.txtSQLConnection.Tag = "";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 42);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(259, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "SQL Server Connection String for xcAdmin Database ";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.Controls.Add(this.label2);
            this.panel1.Location = new System.Drawing.Point(6, 18);
            this.panel1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(744, 28);
            this.panel1.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(2, 6);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(135, 16);
            this.label2.TabIndex = 0;
            this.label2.Text = "Discovery Options";
            // 
            // tpTraceSettings
            // 
            this.tpTraceSettings.BackColor = System.Drawing.Color.White;
            this.tpTraceSettings.Controls.Add(this.panel3);
            this.tpTraceSettings.Controls.Add(this.panel2);
            this.tpTraceSettings.Location = new System.Drawing.Point(4, 22);
            this.tpTraceSettings.Name = "tpTraceSettings";
            this.tpTraceSettings.Size = new System.Drawing.Size(808, 526);
            this.tpTraceSettings.TabIndex = 5;
            this.tpTraceSettings.Text = "Trace";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.dgvTraceSettings);
            this.panel3.Location = new System.Drawing.Point(25, 63);
            this.panel3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(667, 425);
            this.panel3.TabIndex = 8;
            // 
            // dgvTraceSettings
            // 
            this.dgvTraceSettings.AllowUserToAddRows = false;
            this.dgvTraceSettings.AllowUserToDeleteRows = false;
            this.dgvTraceSettings.BackgroundColor = System.Drawing.Color.White;
            DataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            DataGridViewCellStyle1.BackColor = System.Drawing.Color.CornflowerBlue;
            DataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            DataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            DataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            DataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            DataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvTraceSettings.ColumnHeadersDefaultCellStyle = DataGridViewCellStyle1;
            this.dgvTraceSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTraceSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvTraceSettings.Location = new System.Drawing.Point(0, 0);
            this.dgvTraceSettings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dgvTraceSettings.Name = "dgvTraceSettings";
            DataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            DataGridViewCellStyle2.BackColor = System.Drawing.Color.CornflowerBlue;
            DataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            DataGridViewCellStyle2.ForeColor = System.Drawing.Color.White;
            DataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            DataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            DataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvTraceSettings.RowHeadersDefaultCellStyle = DataGridViewCellStyle2;
            this.dgvTraceSettings.Size = new System.Drawing.Size(667, 425);
            this.dgvTraceSettings.TabIndex = 1;
            this.dgvTraceSettings.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTraceSettings_CellEnter);
            this.dgvTraceSettings.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvTraceSettings_EditingControlShowing);
            this.dgvTraceSettings.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgvTraceSettings_CellFormatting);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Controls.Add(this.label7);
            this.panel2.Location = new System.Drawing.Point(13, 29);
            this.panel2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(742, 28);
            this.panel2.TabIndex = 7;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(2, 6);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(183, 16);
            this.label7.TabIndex = 0;
            this.label7.Text = "Discovery Trace Settings";
            // 
            // tpPermsSettings
            // 
            this.tpPermsSettings.BackColor = System.Drawing.Color.White;
            this.tpPermsSettings.Controls.Add(this.chkBa);
            this.tpPermsSettings.Controls.Add(this.chkPermissions);
            this.tpPermsSettings.Location = new System.Drawing.Point(4, 22);
            this.tpPermsSettings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpPermsSettings.Name = "tpPermsSettings";
            this.tpPermsSettings.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpPermsSettings.Size = new System.Drawing.Size(808, 526);
            this.tpPermsSettings.TabIndex = 1;
            this.tpPermsSettings.Text = "Perms";
            // 
            // chkBa
            // 
            this.chkBa.AutoSize = true;
            this.chkBa.Checked = true;
            this.chkBa.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBa.Location = new System.Drawing.Point(61, 114);
            this.chkBa.Name = "chkBa";
            this.chkBa.Size = new System.Drawing.Size(181, 17);
            this.chkBa.TabIndex = 4;
            this.chkBa.Text = "Discover Business Administrators";
            this.chkBa.UseVisualStyleBackColor = true;
            // 
            // chkPermissions
            // 
            this.chkPermissions.AutoSize = true;
            this.chkPermissions.Checked = true;
            this.chkPermissions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPermissions.Location = new System.Drawing.Point(41, 80);
            this.chkPermissions.Name = "chkPermissions";
            this.chkPermissions.Size = new System.Drawing.Size(126, 17);
            this.chkPermissions.TabIndex = 3;
            this.chkPermissions.Text = "Discover Permissions";
            this.chkPermissions.UseVisualStyleBackColor = true;
            this.chkPermissions.CheckedChanged += new System.EventHandler(this.chkPermissions_CheckedChanged);
            // 
            // tpActivity
            // 
            this.tpActivity.BackColor = System.Drawing.Color.White;
            this.tpActivity.Controls.Add(this.gbStatTypes);
            this.tpActivity.Controls.Add(this.chkWebParts);
            this.tpActivity.Controls.Add(this.chkStats);
            this.tpActivity.Controls.Add(this.chkStorage);
            this.tpActivity.Controls.Add(this.chkActivity);
            this.tpActivity.Location = new System.Drawing.Point(4, 22);
            this.tpActivity.Name = "tpActivity";
            this.tpActivity.Padding = new System.Windows.Forms.Padding(3);
            this.tpActivity.Size = new System.Drawing.Size(808, 526);
            this.tpActivity.TabIndex = 6;
            this.tpActivity.Text = "Activity";
            // 
            // gbStatTypes
            // 
            this.gbStatTypes.Controls.Add(this.chkSiteCollection);
            this.gbStatTypes.Controls.Add(this.chkWAP);
            this.gbStatTypes.Controls.Add(this.chkFarm);
            this.gbStatTypes.Location = new System.Drawing.Point(93, 176);
            this.gbStatTypes.Name = "gbStatTypes";
            this.gbStatTypes.Size = new System.Drawing.Size(230, 100);
            this.gbStatTypes.TabIndex = 7;
            this.gbStatTypes.TabStop = false;
            this.gbStatTypes.Text = "Statistic Tasks";
            // 
            // chkSiteCollection
            // 
            this.chkSiteCollection.AutoSize = true;
            this.chkSiteCollection.Checked = true;
            this.chkSiteCollection.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSiteCollection.Location = new System.Drawing.Point(26, 73);
            this.chkSiteCollection.Name = "chkSiteCollection";
            this.chkSiteCollection.Size = new System.Drawing.Size(176, 17);
            this.chkSiteCollection.TabIndex = 8;
            this.chkSiteCollection.Text = "Record Site Collection Statistics";
            this.chkSiteCollection.UseVisualStyleBackColor = true;
            // 
            // chkWAP
            // 
            this.chkWAP.AutoSize = true;
            this.chkWAP.Checked = true;
            this.chkWAP.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkWAP.Location = new System.Drawing.Point(26, 50);
            this.chkWAP.Name = "chkWAP";
            this.chkWAP.Size = new System.Drawing.Size(134, 17);
            this.chkWAP.TabIndex = 7;
            this.chkWAP.Text = "Record WAP Statistics";
            this.chkWAP.UseVisualStyleBackColor = true;
            // 
            // chkFarm
            // 
            this.chkFarm.AutoSize = true;
            this.chkFarm.Checked = true;
            this.chkFarm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkFarm.Location = new System.Drawing.Point(26, 27);
            this.chkFarm.Name = "chkFarm";
            this.chkFarm.Size = new System.Drawing.Size(132, 17);
            this.chkFarm.TabIndex = 6;
            this.chkFarm.Text = "Record Farm Statistics";
            this.chkFarm.UseVisualStyleBackColor = true;
            // 
            // chkWebParts
            // 
            this.chkWebParts.AutoSize = true;
            this.chkWebParts.Checked = true;
            this.chkWebParts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkWebParts.Location = new System.Drawing.Point(74, 289);
            this.chkWebParts.Name = "chkWebParts";
            this.chkWebParts.Size = new System.Drawing.Size(121, 17);
            this.chkWebParts.TabIndex = 6;
            this.chkWebParts.Text = "Discover Web Parts";
            this.chkWebParts.UseVisualStyleBackColor = true;
            // 
            // chkStats
            // 
            this.chkStats.AutoSize = true;
            this.chkStats.Checked = true;
            this.chkStats.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkStats.Location = new System.Drawing.Point(74, 152);
            this.chkStats.Name = "chkStats";
            this.chkStats.Size = new System.Drawing.Size(113, 17);
            this.chkStats.TabIndex = 5;
            this.chkStats.Text = "Discover Statistics";
            this.chkStats.UseVisualStyleBackColor = true;
            this.chkStats.CheckedChanged += new System.EventHandler(this.chkStats_CheckedChanged);
            // 
            // chkStorage
            // 
            this.chkStorage.AutoSize = true;
            this.chkStorage.Checked = true;
            this.chkStorage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkStorage.Location = new System.Drawing.Point(53, 78);
            this.chkStorage.Name = "chkStorage";
            this.chkStorage.Size = new System.Drawing.Size(108, 17);
            this.chkStorage.TabIndex = 4;
            this.chkStorage.Text = "Discover Storage";
            this.chkStorage.UseVisualStyleBackColor = true;
            this.chkStorage.CheckedChanged += new System.EventHandler(this.chkStorage_CheckedChanged);
            // 
            // chkActivity
            // 
            this.chkActivity.AutoSize = true;
            this.chkActivity.Checked = true;
            this.chkActivity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkActivity.Location = new System.Drawing.Point(53, 114);
            this.chkActivity.Name = "chkActivity";
            this.chkActivity.Size = new System.Drawing.Size(105, 17);
            this.chkActivity.TabIndex = 3;
            this.chkActivity.Text = "Discover Activity";
            this.chkActivity.UseVisualStyleBackColor = true;
            this.chkActivity.CheckedChanged += new System.EventHandler(this.chkActivity_CheckedChanged);
            // 
            // tpServiceProps
            // 
            this.tpServiceProps.BackColor = System.Drawing.Color.White;
            this.tpServiceProps.Controls.Add(this.panel6);
            this.tpServiceProps.Controls.Add(this.panel5);
            this.tpServiceProps.Location = new System.Drawing.Point(4, 22);
            this.tpServiceProps.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpServiceProps.Name = "tpServiceProps";
            this.tpServiceProps.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpServiceProps.Size = new System.Drawing.Size(808, 526);
            this.tpServiceProps.TabIndex = 4;
            this.tpServiceProps.Text = "Service";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.chkChange);
            this.panel6.Controls.Add(this.btnApply);
            this.panel6.Controls.Add(this.label12);
            this.panel6.Controls.Add(this.txtConfirmPwd);
            this.panel6.Controls.Add(this.txtPassword);
            this.panel6.Controls.Add(this.label10);
            this.panel6.Controls.Add(this.txtServiceAccount);
            this.panel6.Controls.Add(this.label1);
            this.panel6.Location = new System.Drawing.Point(71, 311);
            this.panel6.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(608, 175);
            this.panel6.TabIndex = 1;
            // 
            // chkChange
            // 
            this.chkChange.AutoSize = true;
            this.chkChange.Location = new System.Drawing.Point(26, 8);
            this.chkChange.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.chkChange.Name = "chkChange";
            this.chkChange.Size = new System.Drawing.Size(145, 17);
            this.chkChange.TabIndex = 7;
            this.chkChange.Text = "Change Service Account";
            this.chkChange.UseVisualStyleBackColor = true;
            this.chkChange.CheckedChanged += new System.EventHandler(this.chkChange_CheckedChanged);
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(515, 138);
            this.btnApply.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(74, 25);
            this.btnApply.TabIndex = 6;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(47, 104);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(91, 13);
            this.label12.TabIndex = 5;
            this.label12.Text = "Confirm Password";
            // 
            // txtConfirmPwd
            // 
            this.txtConfirmPwd.Location = new System.Drawing.Point(170, 104);
            this.txtConfirmPwd.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtConfirmPwd.Name = "txtConfirmPwd";
            this.txtConfirmPwd.PasswordChar = '*';
            this.txtConfirmPwd.Size = new System.Drawing.Size(420, 20);
            this.txtConfirmPwd.TabIndex = 4;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(170, 73);
            this.txtPassword.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(420, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(47, 74);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(53, 13);
            this.label10.TabIndex = 2;
            this.label10.Text = "Password";
            // 
            // txtServiceAccount
            // 
            this.txtServiceAccount.Location = new System.Drawing.Point(170, 41);
            this.txtServiceAccount.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtServiceAccount.Name = "txtServiceAccount";
            this.txtServiceAccount.Size = new System.Drawing.Size(420, 20);
            this.txtServiceAccount.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(48, 44);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Service Account";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.txtPath);
            this.panel5.Controls.Add(this.txtDescription);
            this.panel5.Controls.Add(this.btnResume);
            this.panel5.Controls.Add(this.btnPause);
            this.panel5.Controls.Add(this.btnStop);
            this.panel5.Controls.Add(this.btnStart);
            this.panel5.Controls.Add(this.lblServiceStatus);
            this.panel5.Controls.Add(this.label15);
            this.panel5.Controls.Add(this.label14);
            this.panel5.Controls.Add(this.label13);
            this.panel5.Controls.Add(this.lblServiceDisplayName);
            this.panel5.Controls.Add(this.label11);
            this.panel5.Controls.Add(this.lblServiceName);
            this.panel5.Controls.Add(this.label9);
            this.panel5.Location = new System.Drawing.Point(71, 13);
            this.panel5.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(608, 292);
            this.panel5.TabIndex = 0;
            // 
            // txtPath
            // 
            this.txtPath.BackColor = System.Drawing.Color.White;
            this.txtPath.Enabled = false;
            this.txtPath.Location = new System.Drawing.Point(170, 148);
            this.txtPath.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtPath.Multiline = true;
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(420, 47);
            this.txtPath.TabIndex = 13;
            this.txtPath.TabStop = false;
            // 
            // txtDescription
            // 
            this.txtDescription.BackColor = System.Drawing.Color.White;
            this.txtDescription.Enabled = false;
            this.txtDescription.Location = new System.Drawing.Point(170, 86);
            this.txtDescription.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(420, 47);
            this.txtDescription.TabIndex = 12;
            this.txtDescription.TabStop = false;
            // 
            // btnResume
            // 
            this.btnResume.BackColor = System.Drawing.Color.White;
            this.btnResume.Location = new System.Drawing.Point(382, 248);
            this.btnResume.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnResume.Name = "btnResume";
            this.btnResume.Size = new System.Drawing.Size(74, 23);
            this.btnResume.TabIndex = 11;
            this.btnResume.Text = "Resume";
            this.btnResume.UseVisualStyleBackColor = false;
            this.btnResume.Click += new System.EventHandler(this.btnServiceAction_Click);
            // 
            // btnPause
            // 
            this.btnPause.BackColor = System.Drawing.Color.White;
            this.btnPause.Location = new System.Drawing.Point(271, 248);
            this.btnPause.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(74, 23);
            this.btnPause.TabIndex = 10;
            this.btnPause.Text = "Pause";
            this.btnPause.UseVisualStyleBackColor = false;
            this.btnPause.Click += new System.EventHandler(this.btnServiceAction_Click);
            // 
            // btnStop
            // 
            this.btnStop.BackColor = System.Drawing.Color.White;
            this.btnStop.Location = new System.Drawing.Point(151, 248);
            this.btnStop.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(74, 23);
            this.btnStop.TabIndex = 9;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = false;
            this.btnStop.Click += new System.EventHandler(this.btnServiceAction_Click);
            // 
            // btnStart
            // 
            this.btnStart.BackColor = System.Drawing.Color.White;
            this.btnStart.Location = new System.Drawing.Point(30, 248);
            this.btnStart.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(74, 23);
            this.btnStart.TabIndex = 8;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = false;
            this.btnStart.Click += new System.EventHandler(this.btnServiceAction_Click);
            // 
            // lblServiceStatus
            // 
            this.lblServiceStatus.AutoSize = true;
            this.lblServiceStatus.Location = new System.Drawing.Point(167, 217);
            this.lblServiceStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblServiceStatus.Name = "lblServiceStatus";
            this.lblServiceStatus.Size = new System.Drawing.Size(74, 13);
            this.lblServiceStatus.TabIndex = 7;
            this.lblServiceStatus.Text = "Service Name";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(26, 217);
            this.label15.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(79, 13);
            this.label15.TabIndex = 6;
            this.label15.Text = "Service Status:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(26, 148);
            this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(29, 13);
            this.label14.TabIndex = 5;
            this.label14.Text = "Path";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(26, 86);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(60, 13);
            this.label13.TabIndex = 4;
            this.label13.Text = "Description";
            // 
            // lblServiceDisplayName
            // 
            this.lblServiceDisplayName.AutoSize = true;
            this.lblServiceDisplayName.Location = new System.Drawing.Point(167, 54);
            this.lblServiceDisplayName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblServiceDisplayName.Name = "lblServiceDisplayName";
            this.lblServiceDisplayName.Size = new System.Drawing.Size(74, 13);
            this.lblServiceDisplayName.TabIndex = 3;
            this.lblServiceDisplayName.Text = "Service Name";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(26, 54);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(72, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Display Name";
            // 
            // lblServiceName
            // 
            this.lblServiceName.AutoSize = true;
            this.lblServiceName.Location = new System.Drawing.Point(167, 11);
            this.lblServiceName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblServiceName.Name = "lblServiceName";
            this.lblServiceName.Size = new System.Drawing.Size(74, 13);
            this.lblServiceName.TabIndex = 1;
            this.lblServiceName.Text = "Service Name";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(26, 11);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(74, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Service Name";
            // 
            // tpViewQueue
            // 
            this.tpViewQueue.BackColor = System.Drawing.Color.White;
            this.tpViewQueue.Controls.Add(this.dgvQueue);
            this.tpViewQueue.Controls.Add(this.pnlQueue);
            this.tpViewQueue.Location = new System.Drawing.Point(4, 22);
            this.tpViewQueue.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpViewQueue.Name = "tpViewQueue";
            this.tpViewQueue.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tpViewQueue.Size = new System.Drawing.Size(808, 526);
            this.tpViewQueue.TabIndex = 3;
            this.tpViewQueue.Text = "Queue";
            // 
            // dgvQueue
            // 
            this.dgvQueue.AllowUserToAddRows = false;
            this.dgvQueue.AllowUserToDeleteRows = false;
            this.dgvQueue.AllowUserToResizeRows = false;
            this.dgvQueue.BackgroundColor = System.Drawing.Color.White;
            this.dgvQueue.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvQueue.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            DataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            DataGridViewCellStyle3.BackColor = System.Drawing.Color.CornflowerBlue;
            DataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            DataGridViewCellStyle3.ForeColor = System.Drawing.Color.White;
            DataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            DataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            DataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvQueue.ColumnHeadersDefaultCellStyle = DataGridViewCellStyle3;
            this.dgvQueue.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvQueue.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                        this.QueueID,
                        this.farmguid,
                        this.active,
                        this.ImageStatus,
                        this.QueueDateTime,
                        this.Title,
                        this.Status,
                        this.QueueOrder,
                        this.LastRunStartDate,
                        this.LastRunEndDate,
                        this.QueueMessage});
            this.dgvQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvQueue.EnableHeadersVisualStyles = false;
            this.dgvQueue.Location = new System.Drawing.Point(2, 33);
            this.dgvQueue.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dgvQueue.Name = "dgvQueue";
            this.dgvQueue.ReadOnly = true;
            DataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            DataGridViewCellStyle4.BackColor = System.Drawing.Color.CornflowerBlue;
            DataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            DataGridViewCellStyle4.ForeColor = System.Drawing.Color.White;
            DataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            DataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            DataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvQueue.RowHeadersDefaultCellStyle = DataGridViewCellStyle4;
            this.dgvQueue.RowHeadersVisible = false;
            this.dgvQueue.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvQueue.Size = new System.Drawing.Size(804, 490);
            this.dgvQueue.TabIndex = 2;
            this.dgvQueue.SelectionChanged += new System.EventHandler(this.dgvQueue_SelectionChanged);
            // 
            // QueueID
            // 
            this.QueueID.DataPropertyName = "QueueID";
            this.QueueID.HeaderText = "QueueId";
            this.QueueID.Name = "QueueID";
            this.QueueID.ReadOnly = true;
            this.QueueID.Visible = false;
            this.QueueID.Width = 73;
            // 
            // farmguid
            // 
            this.farmguid.DataPropertyName = "farmguid";
            this.farmguid.HeaderText = "Farm Id";
            this.farmguid.Name = "farmguid";
            this.farmguid.ReadOnly = true;
            this.farmguid.Visible = false;
            this.farmguid.Width = 67;
            // 
            // active
            // 
            this.active.DataPropertyName = "active";
            this.active.HeaderText = "active";
            this.active.Name = "active";
            this.active.ReadOnly = true;
            this.active.Visible = false;
            this.active.Width = 61;
            // 
            // ImageStatus
            // 
            DataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            DataGridViewCellStyle5.NullValue = null;
            DataGridViewCellStyle5.Padding = new System.Windows.Forms.Padding(4, 4, 2, 2);
            this.ImageStatus.DefaultCellStyle = DataGridViewCellStyle5;
            this.ImageStatus.HeaderText = "";
            this.ImageStatus.Name = "ImageStatus";
            this.ImageStatus.ReadOnly = true;
            this.ImageStatus.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ImageStatus.Width = 25;
            // 
            // QueueDateTime
            // 
            this.QueueDateTime.DataPropertyName = "QueueDateTime";
            this.QueueDateTime.HeaderText = "Queue Date";
            this.QueueDateTime.Name = "QueueDateTime";
            this.QueueDateTime.ReadOnly = true;
            this.QueueDateTime.Width = 83;
            // 
            // Title
            // 
            this.Title.DataPropertyName = "Title";
            this.Title.HeaderText = "Task";
            this.Title.Name = "Title";
            this.Title.ReadOnly = true;
            this.Title.Width = 56;
            // 
            // Status
            // 
            this.Status.DataPropertyName = "Status";
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            this.Status.Width = 62;
            // 
            // QueueOrder
            // 
            this.QueueOrder.DataPropertyName = "QueueOrder";
            this.QueueOrder.HeaderText = "Order";
            this.QueueOrder.Name = "QueueOrder";
            this.QueueOrder.ReadOnly = true;
            this.QueueOrder.Width = 58;
            // 
            // LastRunStartDate
            // 
            this.LastRunStartDate.DataPropertyName = "LastRunStartDate";
            this.LastRunStartDate.HeaderText = "Last Start Date";
            this.LastRunStartDate.Name = "LastRunStartDate";
            this.LastRunStartDate.ReadOnly = true;
            this.LastRunStartDate.Width = 95;
            // 
            // LastRunEndDate
            // 
            this.LastRunEndDate.DataPropertyName = "LastRunEndDate";
            this.LastRunEndDate.HeaderText = "Last End Date";
            this.LastRunEndDate.Name = "LastRunEndDate";
            this.LastRunEndDate.ReadOnly = true;
            this.LastRunEndDate.Width = 92;
            // 
            // QueueMessage
            // 
            this.QueueMessage.DataPropertyName = "QueueMessage";
            this.QueueMessage.HeaderText = "Last Message";
            this.QueueMessage.Name = "QueueMessage";
            this.QueueMessage.ReadOnly = true;
            this.QueueMessage.Width = 90;
            // 
            // pnlQueue
            // 
            this.pnlQueue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlQueue.Controls.Add(this.label3);
            this.pnlQueue.Controls.Add(this.cmbRefreshRate);
            this.pnlQueue.Controls.Add(this.chkAutoRefresh);
            this.pnlQueue.Controls.Add(this.lblQueueMessage);
            this.pnlQueue.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlQueue.Location = new System.Drawing.Point(2, 3);
            this.pnlQueue.Name = "pnlQueue";
            this.pnlQueue.Size = new System.Drawing.Size(804, 30);
            this.pnlQueue.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(752, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "seconds";
            // 
            // cmbRefreshRate
            // 
            this.cmbRefreshRate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbRefreshRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRefreshRate.FormattingEnabled = true;
            this.cmbRefreshRate.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5"});
            this.cmbRefreshRate.Location = new System.Drawing.Point(708, 4);
            this.cmbRefreshRate.Name = "cmbRefreshRate";
            this.cmbRefreshRate.Size = new System.Drawing.Size(38, 21);
            this.cmbRefreshRate.TabIndex = 2;
            // 
            // chkAutoRefresh
            // 
            this.chkAutoRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAutoRefresh.AutoSize = true;
            this.chkAutoRefresh.Location = new System.Drawing.Point(546, 7);
            this.chkAutoRefresh.Name = "chkAutoRefresh";
            this.chkAutoRefresh.Size = new System.Drawing.Size(155, 17);
            this.chkAutoRefresh.TabIndex = 1;
            this.chkAutoRefresh.Text = "Auto Refresh Monitor every";
            this.chkAutoRefresh.UseVisualStyleBackColor = true;
            this.chkAutoRefresh.Click += new System.EventHandler(this.chkAutoRefresh_Click);
            // 
            // lblQueueMessage
            // 
            this.lblQueueMessage.AutoSize = true;
            this.lblQueueMessage.Location = new System.Drawing.Point(4, 11);
            this.lblQueueMessage.Name = "lblQueueMessage";
            this.lblQueueMessage.Size = new System.Drawing.Size(35, 13);
            this.lblQueueMessage.TabIndex = 0;
            this.lblQueueMessage.Text = "label3";
            // 
            // tbHost
            // 
            this.tbHost.BackColor = System.Drawing.Color.White;
            this.tbHost.Controls.Add(this.txtTenantUrl);
            this.tbHost.Controls.Add(this.label22);
            this.tbHost.Controls.Add(this.txtSiteUrl);
            this.tbHost.Controls.Add(this.txtTenantPwd);
            this.tbHost.Controls.Add(this.label20);
            this.tbHost.Controls.Add(this.txtTenantAccount);
            this.tbHost.Controls.Add(this.label21);
            this.tbHost.Controls.Add(this.label4);
            this.tbHost.Location = new System.Drawing.Point(4, 22);
            this.tbHost.Name = "tbHost";
            this.tbHost.Padding = new System.Windows.Forms.Padding(3);
            this.tbHost.Size = new System.Drawing.Size(808, 526);
            this.tbHost.TabIndex = 7;
            this.tbHost.Text = "Host Settings";
            // 
            // txtTenantUrl
            // 
            this.txtTenantUrl.Location = new System.Drawing.Point(182, 45);
            this.txtTenantUrl.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtTenantUrl.Name = "txtTenantUrl";
            this.txtTenantUrl.Size = new System.Drawing.Size(582, 20);
            this.txtTenantUrl.TabIndex = 12;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(20, 52);
            this.label22.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(145, 13);
            this.label22.TabIndex = 11;
            this.label22.Text = "SharePoint Online Tenant Url";
            // 
            // txtSiteUrl
            // 
            this.txtSiteUrl.Location = new System.Drawing.Point(184, 88);
            this.txtSiteUrl.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtSiteUrl.Name = "txtSiteUrl";
            this.txtSiteUrl.Size = new System.Drawing.Size(582, 20);
            this.txtSiteUrl.TabIndex = 10;
            // 
            // txtTenantPwd
            // 
            this.txtTenantPwd.Location = new System.Drawing.Point(184, 171);
            this.txtTenantPwd.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtTenantPwd.Name = "txtTenantPwd";
            this.txtTenantPwd.PasswordChar = '*';
            this.txtTenantPwd.Size = new System.Drawing.Size(157, 20);
            this.txtTenantPwd.TabIndex = 8;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(22, 178);
            this.label20.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(53, 13);
            this.label20.TabIndex = 7;
            this.label20.Text = "Password";
            // 
            // txtTenantAccount
            // 
            this.txtTenantAccount.Location = new System.Drawing.Point(184, 136);
            this.txtTenantAccount.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtTenantAccount.Name = "txtTenantAccount";
            this.txtTenantAccount.Size = new System.Drawing.Size(367, 20);
            this.txtTenantAccount.TabIndex = 6;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(20, 143);
            this.label21.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(135, 13);
            this.label21.TabIndex = 5;
            this.label21.Text = "SharePoint Online Account";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 95);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(152, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Primary SPO Site Collection Url";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.CornflowerBlue;
            this.btnOk.ForeColor = System.Drawing.Color.White;
            this.btnOk.Location = new System.Drawing.Point(626, -6);
            this.btnOk.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(74, 25);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.CornflowerBlue;
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(731, -6);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(74, 25);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DiscoverySetupForm1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.ClientSize = new System.Drawing.Size(983, 650);
            this.Controls.Add(this.scNav);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "DiscoverySetupForm1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Discovery Setup";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DiscoverySetup_FormClosing);
            this.Load += new System.EventHandler(this.DiscoverySetup_Load);
            this.scNav.Panel1.ResumeLayout(false);
            this.scNav.Panel1.PerformLayout();
            this.scNav.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scNav)).EndInit();
            this.scNav.ResumeLayout(false);
            this.tsNav.ResumeLayout(false);
            this.tsNav.PerformLayout();
            this.scButton.Panel1.ResumeLayout(false);
            this.scButton.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scButton)).EndInit();
            this.scButton.ResumeLayout(false);
            this.scTab.Panel1.ResumeLayout(false);
            this.scTab.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scTab)).EndInit();
            this.scTab.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tcSettings.ResumeLayout(false);
            this.tpGeneral.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.tcTimes.ResumeLayout(false);
            this.tpHourly.ResumeLayout(false);
            this.tpHourly.PerformLayout();
            this.tpDaily.ResumeLayout(false);
            this.tpDaily.PerformLayout();
            this.tbWeekly.ResumeLayout(false);
            this.tbWeekly.PerformLayout();
            this.tpMonthly.ResumeLayout(false);
            this.tpMonthly.PerformLayout();
            this.pnlByDay.ResumeLayout(false);
            this.pnlByDay.PerformLayout();
            this.pnlByDate.ResumeLayout(false);
            this.pnlByDate.PerformLayout();
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tpTraceSettings.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTraceSettings)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tpPermsSettings.ResumeLayout(false);
            this.tpPermsSettings.PerformLayout();
            this.tpActivity.ResumeLayout(false);
            this.tpActivity.PerformLayout();
            this.gbStatTypes.ResumeLayout(false);
            this.gbStatTypes.PerformLayout();
            this.tpServiceProps.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.tpViewQueue.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvQueue)).EndInit();
            this.pnlQueue.ResumeLayout(false);
            this.pnlQueue.PerformLayout();
            this.tbHost.ResumeLayout(false);
            this.tbHost.PerformLayout();
            this.ResumeLayout(false);

        }
        internal System.Windows.Forms.SplitContainer scNav;
        internal System.Windows.Forms.SplitContainer scButton;
        internal System.Windows.Forms.Button btnOk;
        internal System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.ToolStrip tsNav;
        internal System.Windows.Forms.ToolStripButton tsbGeneral;
        internal System.Windows.Forms.ToolStripButton tsbPermissions;
        internal System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        internal System.Windows.Forms.ToolStripButton tsbQueue;
        internal System.Windows.Forms.SplitContainer scTab;
        private NoTabsTabControl tcSettings;
        private System.Windows.Forms.TabPage tpGeneral;
        internal System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        internal System.Windows.Forms.PictureBox pictureBox1;
        internal System.Windows.Forms.Label lblSectionHeader;
        private System.Windows.Forms.TabPage tpPermsSettings;
        private System.Windows.Forms.TabPage tpViewQueue;
        private System.Windows.Forms.TabPage tpServiceProps;
        internal System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        internal System.Windows.Forms.ToolStripButton tsbService;
        internal System.Windows.Forms.ToolStripButton tsbTrace;
        private System.Windows.Forms.Panel panel6;
        internal System.Windows.Forms.Button btnApply;
        internal System.Windows.Forms.Label label12;
        internal System.Windows.Forms.MaskedTextBox txtConfirmPwd;
        internal System.Windows.Forms.MaskedTextBox txtPassword;
        internal System.Windows.Forms.Label label10;
        internal System.Windows.Forms.TextBox txtServiceAccount;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.Panel panel5;
        internal System.Windows.Forms.TextBox txtPath;
        internal System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Button btnResume;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnStart;
        internal System.Windows.Forms.Label lblServiceStatus;
        internal System.Windows.Forms.Label label15;
        internal System.Windows.Forms.Label label14;
        internal System.Windows.Forms.Label label13;
        internal System.Windows.Forms.Label lblServiceDisplayName;
        internal System.Windows.Forms.Label label11;
        internal System.Windows.Forms.Label lblServiceName;
        internal System.Windows.Forms.Label label9;
        internal System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        internal System.Windows.Forms.ToolStripLabel tslblHeader;
        internal System.Windows.Forms.ToolStripLabel tslblSubHeader;
        private System.Windows.Forms.TabPage tpTraceSettings;
        internal System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        internal System.Windows.Forms.ToolStripButton tsbActivity;
        private System.Windows.Forms.TabPage tpActivity;
        internal System.Windows.Forms.Panel panel8;
        internal System.Windows.Forms.Button btnSetDates;
        internal System.Windows.Forms.CheckedListBox chklstTasks;
        internal System.Windows.Forms.Button btnRunNow;
        internal System.Windows.Forms.Label lblNextDiscoveryRunTime;
        internal System.Windows.Forms.Label label17;
        private NoTabsTabControl tcTimes;
        private System.Windows.Forms.TabPage tpHourly;
        internal System.Windows.Forms.Label label18;
        internal System.Windows.Forms.Label label19;
        private System.Windows.Forms.TabPage tpDaily;
        internal System.Windows.Forms.Label label23;
        private System.Windows.Forms.TabPage tbWeekly;
        internal System.Windows.Forms.ComboBox cbWeeklyStartMin;
        internal System.Windows.Forms.ComboBox cbWeeklyStartHour;
        internal System.Windows.Forms.Label label16;
        internal System.Windows.Forms.ComboBox cbWeeklyStartDay;
        internal System.Windows.Forms.Label label25;
        private System.Windows.Forms.TabPage tpMonthly;
        private System.Windows.Forms.Panel pnlByDay;
        internal System.Windows.Forms.ComboBox cbMonthlyNum;
        internal System.Windows.Forms.ComboBox cbMonthlyMin;
        internal System.Windows.Forms.ComboBox cbMonthlyHour;
        internal System.Windows.Forms.Label label27;
        internal System.Windows.Forms.ComboBox cbMonthlyDay;
        private System.Windows.Forms.RadioButton rbByDay;
        private System.Windows.Forms.Panel pnlByDate;
        internal System.Windows.Forms.ComboBox cbMonthlyStartMin;
        internal System.Windows.Forms.ComboBox cbMonthlyStartHour;
        internal System.Windows.Forms.Label label26;
        internal System.Windows.Forms.ComboBox cbMonthlyStartNum;
        private System.Windows.Forms.RadioButton rbByDate;
        private System.Windows.Forms.RadioButton rbMonthly;
        private System.Windows.Forms.RadioButton rbWeekly;
        private System.Windows.Forms.RadioButton rbDaily;
        private System.Windows.Forms.RadioButton rbHourly;
        internal System.Windows.Forms.Panel panel7;
        internal System.Windows.Forms.Label label5;
        internal System.Windows.Forms.Panel panel4;
        internal System.Windows.Forms.LinkLabel linkLabel1;
        internal System.Windows.Forms.ComboBox cmbRunType;
        internal System.Windows.Forms.Label label8;
        internal System.Windows.Forms.TextBox txtSQLConnection;
        internal System.Windows.Forms.Label label6;
        internal System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.DataGridView dgvTraceSettings;
        internal System.Windows.Forms.Panel panel2;
        internal System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox chkBa;
        private System.Windows.Forms.CheckBox chkPermissions;
        private System.Windows.Forms.CheckBox chkStats;
        private System.Windows.Forms.CheckBox chkStorage;
        private System.Windows.Forms.CheckBox chkActivity;
        private System.Windows.Forms.CheckBox chkChange;
        private System.Windows.Forms.CheckBox chkWebParts;
        private System.Windows.Forms.ComboBox cbHourlyMin;
        internal System.Windows.Forms.ToolStripButton tsbHost;
        private System.Windows.Forms.TabPage tbHost;
        internal System.Windows.Forms.TextBox txtTenantUrl;
        internal System.Windows.Forms.Label label22;
        internal System.Windows.Forms.TextBox txtSiteUrl;
        internal System.Windows.Forms.MaskedTextBox txtTenantPwd;
        internal System.Windows.Forms.Label label20;
        internal System.Windows.Forms.TextBox txtTenantAccount;
        internal System.Windows.Forms.Label label21;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.ComboBox cbDailyStartMin;
        internal System.Windows.Forms.ComboBox cbDailyStartHour;
        private System.Windows.Forms.Panel pnlQueue;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.ComboBox cmbRefreshRate;
        internal System.Windows.Forms.CheckBox chkAutoRefresh;
        private System.Windows.Forms.Label lblQueueMessage;
        internal System.Windows.Forms.DataGridView dgvQueue;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueueID;
        private System.Windows.Forms.DataGridViewTextBoxColumn farmguid;
        private System.Windows.Forms.DataGridViewTextBoxColumn active;
        private System.Windows.Forms.DataGridViewImageColumn ImageStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueueDateTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn Title;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueueOrder;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastRunStartDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastRunEndDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueueMessage;
        private System.Windows.Forms.GroupBox gbStatTypes;
        private System.Windows.Forms.CheckBox chkSiteCollection;
        private System.Windows.Forms.CheckBox chkWAP;
        private System.Windows.Forms.CheckBox chkFarm;
    }
}
