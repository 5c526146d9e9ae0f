namespace CASetup
{
    partial class frmCASetup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCASetup));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.scNav = new System.Windows.Forms.SplitContainer();
            this.tsNav = new System.Windows.Forms.ToolStrip();
            this.tslblHeader = new System.Windows.Forms.ToolStripLabel();
            this.tslblSubHeader = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbGeneral = new System.Windows.Forms.ToolStripButton();
            this.tsbHost = new System.Windows.Forms.ToolStripButton();
            this.tsbTrace = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbUpLoadService = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbResultsService = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbMonitor = new System.Windows.Forms.ToolStripButton();
            this.scButton = new System.Windows.Forms.SplitContainer();
            this.scTab = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblSectionHeader = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tcSettings = new NoTabsTabControl();
            this.tpGeneral = new System.Windows.Forms.TabPage();
            this.panel8 = new System.Windows.Forms.Panel();
            this.txtResultsInterval = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.txtResultsDelay = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.cbResultsThread = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.txtUploadInterval = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.txtUploadDelay = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cbUploadThread = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.tpTraceSettings = new System.Windows.Forms.TabPage();
            this.panel9 = new System.Windows.Forms.Panel();
            this.dgvResultsTraceSettings = new System.Windows.Forms.DataGridView();
            this.panel10 = new System.Windows.Forms.Panel();
            this.label19 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.dgvUploadTraceSettings = new System.Windows.Forms.DataGridView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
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
            this.tpHost = new System.Windows.Forms.TabPage();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.txtSQLConnection = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.txtTenantUrl = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.txtSiteUrl = new System.Windows.Forms.TextBox();
            this.txtTenantPwd = new System.Windows.Forms.MaskedTextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.txtTenantAccount = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tpMonitor = new System.Windows.Forms.TabPage();
            this.lblQueueMessage = new System.Windows.Forms.Label();
            this.cmbRefreshRate = new System.Windows.Forms.ComboBox();
            this.chkAutoRefresh = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblTotalFilesTitle = new System.Windows.Forms.Label();
            this.lblTotalFiles = new System.Windows.Forms.Label();
            this.lblUnsupportedTitle = new System.Windows.Forms.Label();
            this.lblUnsupported = new System.Windows.Forms.Label();
            this.lblInterceptedTitle = new System.Windows.Forms.Label();
            this.lblIntercepted = new System.Windows.Forms.Label();
            this.lblPendingAssign = new System.Windows.Forms.Label();
            this.lblPendingAssignTitle = new System.Windows.Forms.Label();
            this.lblPendingSubmit = new System.Windows.Forms.Label();
            this.lblPendingSubmitTitle = new System.Windows.Forms.Label();
            this.lblWaiting = new System.Windows.Forms.Label();
            this.lblWaitingTitle = new System.Windows.Forms.Label();
            this.lblInQueueTitle = new System.Windows.Forms.Label();
            this.lblInQueue = new System.Windows.Forms.Label();
            this.lblProcessedTitle = new System.Windows.Forms.Label();
            this.lblProcessed = new System.Windows.Forms.Label();
            this.lblRejectedTitle = new System.Windows.Forms.Label();
            this.lblRejected = new System.Windows.Forms.Label();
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
            this.panel7.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tpTraceSettings.SuspendLayout();
            this.panel9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResultsTraceSettings)).BeginInit();
            this.panel10.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUploadTraceSettings)).BeginInit();
            this.panel2.SuspendLayout();
            this.tpServiceProps.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel5.SuspendLayout();
            this.tpHost.SuspendLayout();
            this.tpMonitor.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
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
            this.scNav.Panel1.BackColor = System.Drawing.Color.CornflowerBlue;
            this.scNav.Panel1.Controls.Add(this.tsNav);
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
            this.tsbUpLoadService,
            this.toolStripSeparator1,
            this.tsbResultsService,
            this.toolStripSeparator2,
            this.tsbMonitor});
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
            this.tslblSubHeader.Text = "CA Service Setup";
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
            this.tsbHost.Tag = "5";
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
            // tsbUpLoadService
            // 
            this.tsbUpLoadService.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbUpLoadService.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.tsbUpLoadService.ForeColor = System.Drawing.Color.White;
            this.tsbUpLoadService.Image = ((System.Drawing.Image)(resources.GetObject("tsbUpLoadService.Image")));
            this.tsbUpLoadService.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUpLoadService.Name = "tsbUpLoadService";
            this.tsbUpLoadService.Size = new System.Drawing.Size(164, 20);
            this.tsbUpLoadService.Tag = "2";
            this.tsbUpLoadService.Text = "Upload Service";
            this.tsbUpLoadService.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbUpLoadService.ToolTipText = "Upload Service Properties";
            this.tsbUpLoadService.Click += new System.EventHandler(this.tsb_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(164, 6);
            // 
            // tsbResultsService
            // 
            this.tsbResultsService.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbResultsService.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbResultsService.ForeColor = System.Drawing.Color.White;
            this.tsbResultsService.Image = ((System.Drawing.Image)(resources.GetObject("tsbResultsService.Image")));
            this.tsbResultsService.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbResultsService.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbResultsService.Name = "tsbResultsService";
            this.tsbResultsService.Size = new System.Drawing.Size(164, 20);
            this.tsbResultsService.Tag = "3";
            this.tsbResultsService.Text = "Results Service";
            this.tsbResultsService.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbResultsService.ToolTipText = "Results Service Properties";
            this.tsbResultsService.Click += new System.EventHandler(this.tsb_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(164, 6);
            // 
            // tsbMonitor
            // 
            this.tsbMonitor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbMonitor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsbMonitor.ForeColor = System.Drawing.Color.White;
            this.tsbMonitor.Image = ((System.Drawing.Image)(resources.GetObject("tsbMonitor.Image")));
            this.tsbMonitor.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbMonitor.Margin = new System.Windows.Forms.Padding(0, 10, 0, 2);
            this.tsbMonitor.Name = "tsbMonitor";
            this.tsbMonitor.Size = new System.Drawing.Size(164, 20);
            this.tsbMonitor.Tag = "4";
            this.tsbMonitor.Text = "Monitor ";
            this.tsbMonitor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsbMonitor.Click += new System.EventHandler(this.tsb_Click);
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
            this.scButton.Panel1.AutoScroll = true;
            this.scButton.Panel1.Controls.Add(this.scTab);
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
            this.scTab.Panel1.Controls.Add(this.tableLayoutPanel1);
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
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.CornflowerBlue;
            this.btnOk.ForeColor = System.Drawing.Color.White;
            this.btnOk.Location = new System.Drawing.Point(625, 8);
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
            this.btnCancel.Location = new System.Drawing.Point(731, 8);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(74, 25);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tcSettings
            // 
            this.tcSettings.Controls.Add(this.tpGeneral);
            this.tcSettings.Controls.Add(this.tpTraceSettings);
            this.tcSettings.Controls.Add(this.tpServiceProps);
            this.tcSettings.Controls.Add(this.tpHost);
            this.tcSettings.Controls.Add(this.tpMonitor);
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
            this.panel8.Controls.Add(this.txtResultsInterval);
            this.panel8.Controls.Add(this.label18);
            this.panel8.Controls.Add(this.txtResultsDelay);
            this.panel8.Controls.Add(this.label16);
            this.panel8.Controls.Add(this.cbResultsThread);
            this.panel8.Controls.Add(this.label6);
            this.panel8.Location = new System.Drawing.Point(20, 310);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(716, 210);
            this.panel8.TabIndex = 11;
            // 
            // txtResultsInterval
            // 
            this.txtResultsInterval.Location = new System.Drawing.Point(191, 103);
            this.txtResultsInterval.Name = "txtResultsInterval";
            this.txtResultsInterval.Size = new System.Drawing.Size(46, 20);
            this.txtResultsInterval.TabIndex = 7;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(24, 103);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(79, 13);
            this.label18.TabIndex = 6;
            this.label18.Text = "Thread Interval";
            // 
            // txtResultsDelay
            // 
            this.txtResultsDelay.Location = new System.Drawing.Point(191, 66);
            this.txtResultsDelay.Name = "txtResultsDelay";
            this.txtResultsDelay.Size = new System.Drawing.Size(46, 20);
            this.txtResultsDelay.TabIndex = 5;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(24, 66);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(120, 13);
            this.label16.TabIndex = 4;
            this.label16.Text = "Delay between Threads";
            // 
            // cbResultsThread
            // 
            this.cbResultsThread.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbResultsThread.FormattingEnabled = true;
            this.cbResultsThread.Location = new System.Drawing.Point(191, 23);
            this.cbResultsThread.Name = "cbResultsThread";
            this.cbResultsThread.Size = new System.Drawing.Size(46, 21);
            this.cbResultsThread.TabIndex = 3;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(21, 26);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(163, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Number of Result Threads to use";
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.Color.Gainsboro;
            this.panel7.Controls.Add(this.label5);
            this.panel7.Location = new System.Drawing.Point(9, 273);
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
            this.label5.Size = new System.Drawing.Size(177, 16);
            this.label5.TabIndex = 0;
            this.label5.Text = "Results Service Settings";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.txtUploadInterval);
            this.panel4.Controls.Add(this.label17);
            this.panel4.Controls.Add(this.txtUploadDelay);
            this.panel4.Controls.Add(this.label8);
            this.panel4.Controls.Add(this.cbUploadThread);
            this.panel4.Controls.Add(this.label3);
            this.panel4.Location = new System.Drawing.Point(20, 52);
            this.panel4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(716, 203);
            this.panel4.TabIndex = 9;
            // 
            // txtUploadInterval
            // 
            this.txtUploadInterval.Location = new System.Drawing.Point(191, 94);
            this.txtUploadInterval.Name = "txtUploadInterval";
            this.txtUploadInterval.Size = new System.Drawing.Size(46, 20);
            this.txtUploadInterval.TabIndex = 5;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(24, 94);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(79, 13);
            this.label17.TabIndex = 4;
            this.label17.Text = "Thread Interval";
            // 
            // txtUploadDelay
            // 
            this.txtUploadDelay.Location = new System.Drawing.Point(191, 53);
            this.txtUploadDelay.Name = "txtUploadDelay";
            this.txtUploadDelay.Size = new System.Drawing.Size(46, 20);
            this.txtUploadDelay.TabIndex = 3;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(24, 53);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(120, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "Delay between Threads";
            // 
            // cbUploadThread
            // 
            this.cbUploadThread.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUploadThread.FormattingEnabled = true;
            this.cbUploadThread.Location = new System.Drawing.Point(191, 16);
            this.cbUploadThread.Name = "cbUploadThread";
            this.cbUploadThread.Size = new System.Drawing.Size(46, 21);
            this.cbUploadThread.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 19);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(167, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Number of Upload Threads to use";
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
            this.label2.Size = new System.Drawing.Size(176, 16);
            this.label2.TabIndex = 0;
            this.label2.Text = "Upload Service Settings";
            // 
            // tpTraceSettings
            // 
            this.tpTraceSettings.BackColor = System.Drawing.Color.White;
            this.tpTraceSettings.Controls.Add(this.panel9);
            this.tpTraceSettings.Controls.Add(this.panel10);
            this.tpTraceSettings.Controls.Add(this.panel3);
            this.tpTraceSettings.Controls.Add(this.panel2);
            this.tpTraceSettings.Location = new System.Drawing.Point(4, 22);
            this.tpTraceSettings.Name = "tpTraceSettings";
            this.tpTraceSettings.Size = new System.Drawing.Size(808, 526);
            this.tpTraceSettings.TabIndex = 5;
            this.tpTraceSettings.Text = "Trace";
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.dgvResultsTraceSettings);
            this.panel9.Location = new System.Drawing.Point(25, 304);
            this.panel9.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(667, 202);
            this.panel9.TabIndex = 10;
            // 
            // dgvResultsTraceSettings
            // 
            this.dgvResultsTraceSettings.AllowUserToAddRows = false;
            this.dgvResultsTraceSettings.AllowUserToDeleteRows = false;
            this.dgvResultsTraceSettings.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.CornflowerBlue;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvResultsTraceSettings.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvResultsTraceSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResultsTraceSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvResultsTraceSettings.Location = new System.Drawing.Point(0, 0);
            this.dgvResultsTraceSettings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dgvResultsTraceSettings.Name = "dgvResultsTraceSettings";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.CornflowerBlue;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvResultsTraceSettings.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvResultsTraceSettings.Size = new System.Drawing.Size(667, 202);
            this.dgvResultsTraceSettings.TabIndex = 1;
            this.dgvResultsTraceSettings.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvTraceSettings_EditingControlShowing);
            this.dgvResultsTraceSettings.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgvTraceSettings_CellFormatting);
            // 
            // panel10
            // 
            this.panel10.BackColor = System.Drawing.Color.Gainsboro;
            this.panel10.Controls.Add(this.label19);
            this.panel10.Location = new System.Drawing.Point(13, 270);
            this.panel10.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(742, 28);
            this.panel10.TabIndex = 9;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(2, 6);
            this.label19.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(222, 16);
            this.label19.TabIndex = 0;
            this.label19.Text = "Results Service Trace Settings";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.dgvUploadTraceSettings);
            this.panel3.Location = new System.Drawing.Point(25, 51);
            this.panel3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(667, 202);
            this.panel3.TabIndex = 8;
            // 
            // dgvUploadTraceSettings
            // 
            this.dgvUploadTraceSettings.AllowUserToAddRows = false;
            this.dgvUploadTraceSettings.AllowUserToDeleteRows = false;
            this.dgvUploadTraceSettings.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.CornflowerBlue;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvUploadTraceSettings.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvUploadTraceSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvUploadTraceSettings.Location = new System.Drawing.Point(0, 0);
            this.dgvUploadTraceSettings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dgvUploadTraceSettings.Name = "dgvUploadTraceSettings";
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.CornflowerBlue;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvUploadTraceSettings.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dgvUploadTraceSettings.Size = new System.Drawing.Size(667, 198);
            this.dgvUploadTraceSettings.TabIndex = 1;
            this.dgvUploadTraceSettings.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTraceSettings_CellEnter);
            this.dgvUploadTraceSettings.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvTraceSettings_EditingControlShowing);
            this.dgvUploadTraceSettings.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgvTraceSettings_CellFormatting);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Controls.Add(this.label7);
            this.panel2.Location = new System.Drawing.Point(13, 17);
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
            this.label7.Size = new System.Drawing.Size(221, 16);
            this.label7.TabIndex = 0;
            this.label7.Text = "Upload Service Trace Settings";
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
            // tpHost
            // 
            this.tpHost.BackColor = System.Drawing.Color.White;
            this.tpHost.Controls.Add(this.linkLabel1);
            this.tpHost.Controls.Add(this.txtSQLConnection);
            this.tpHost.Controls.Add(this.label23);
            this.tpHost.Controls.Add(this.txtTenantUrl);
            this.tpHost.Controls.Add(this.label22);
            this.tpHost.Controls.Add(this.txtSiteUrl);
            this.tpHost.Controls.Add(this.txtTenantPwd);
            this.tpHost.Controls.Add(this.label20);
            this.tpHost.Controls.Add(this.txtTenantAccount);
            this.tpHost.Controls.Add(this.label21);
            this.tpHost.Controls.Add(this.label4);
            this.tpHost.Location = new System.Drawing.Point(4, 22);
            this.tpHost.Name = "tpHost";
            this.tpHost.Padding = new System.Windows.Forms.Padding(3);
            this.tpHost.Size = new System.Drawing.Size(808, 526);
            this.tpHost.TabIndex = 7;
            this.tpHost.Text = "Host Settings";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(22, 389);
            this.linkLabel1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(85, 13);
            this.linkLabel1.TabIndex = 15;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Test Connection";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // txtSQLConnection
            // 
            this.txtSQLConnection.Location = new System.Drawing.Point(25, 287);
            this.txtSQLConnection.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.txtSQLConnection.Multiline = true;
            this.txtSQLConnection.Name = "txtSQLConnection";
            this.txtSQLConnection.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSQLConnection.Size = new System.Drawing.Size(715, 83);
            this.txtSQLConnection.TabIndex = 14;
            this.txtSQLConnection.Tag = "";
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(20, 256);
            this.label23.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(259, 13);
            this.label23.TabIndex = 13;
            this.label23.Text = "SQL Server Connection String for xcAdmin Database ";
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
            // tpMonitor
            // 
            this.tpMonitor.BackColor = System.Drawing.Color.White;
            this.tpMonitor.Controls.Add(this.lblQueueMessage);
            this.tpMonitor.Controls.Add(this.cmbRefreshRate);
            this.tpMonitor.Controls.Add(this.chkAutoRefresh);
            this.tpMonitor.Controls.Add(this.groupBox1);
            this.tpMonitor.Location = new System.Drawing.Point(4, 22);
            this.tpMonitor.Name = "tpMonitor";
            this.tpMonitor.Size = new System.Drawing.Size(808, 526);
            this.tpMonitor.TabIndex = 8;
            this.tpMonitor.Text = "Monitor";
            // 
            // lblQueueMessage
            // 
            this.lblQueueMessage.AutoSize = true;
            this.lblQueueMessage.Location = new System.Drawing.Point(20, 31);
            this.lblQueueMessage.Name = "lblQueueMessage";
            this.lblQueueMessage.Size = new System.Drawing.Size(41, 13);
            this.lblQueueMessage.TabIndex = 4;
            this.lblQueueMessage.Text = "label24";
            // 
            // cmbRefreshRate
            // 
            this.cmbRefreshRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRefreshRate.FormattingEnabled = true;
            this.cmbRefreshRate.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5"});
            this.cmbRefreshRate.Location = new System.Drawing.Point(716, 32);
            this.cmbRefreshRate.Name = "cmbRefreshRate";
            this.cmbRefreshRate.Size = new System.Drawing.Size(68, 21);
            this.cmbRefreshRate.TabIndex = 3;
            // 
            // chkAutoRefresh
            // 
            this.chkAutoRefresh.AutoSize = true;
            this.chkAutoRefresh.Location = new System.Drawing.Point(576, 33);
            this.chkAutoRefresh.Name = "chkAutoRefresh";
            this.chkAutoRefresh.Size = new System.Drawing.Size(123, 17);
            this.chkAutoRefresh.TabIndex = 2;
            this.chkAutoRefresh.Text = "Auto Refesh Results";
            this.chkAutoRefresh.UseVisualStyleBackColor = true;
            this.chkAutoRefresh.Click += new System.EventHandler(this.chkAutoRefresh_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel2);
            this.groupBox1.Location = new System.Drawing.Point(20, 59);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(764, 424);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Files statictics";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 78.19026F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 21.80974F));
            this.tableLayoutPanel2.Controls.Add(this.lblTotalFilesTitle, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblTotalFiles, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblUnsupportedTitle, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lblUnsupported, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.lblInterceptedTitle, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.lblIntercepted, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.lblPendingAssign, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.lblPendingAssignTitle, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.lblPendingSubmit, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.lblPendingSubmitTitle, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.lblWaiting, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.lblWaitingTitle, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.lblInQueueTitle, 0, 6);
            this.tableLayoutPanel2.Controls.Add(this.lblInQueue, 1, 6);
            this.tableLayoutPanel2.Controls.Add(this.lblProcessedTitle, 0, 7);
            this.tableLayoutPanel2.Controls.Add(this.lblProcessed, 1, 7);
            this.tableLayoutPanel2.Controls.Add(this.lblRejectedTitle, 0, 8);
            this.tableLayoutPanel2.Controls.Add(this.lblRejected, 1, 8);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(21, 29);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 8;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.0779F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.0779F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10.43215F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.0779F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.0779F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.0779F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.0779F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.01954F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.08091F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(551, 351);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // lblTotalFilesTitle
            // 
            this.lblTotalFilesTitle.AutoSize = true;
            this.lblTotalFilesTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTotalFilesTitle.Location = new System.Drawing.Point(3, 0);
            this.lblTotalFilesTitle.Name = "lblTotalFilesTitle";
            this.lblTotalFilesTitle.Size = new System.Drawing.Size(424, 38);
            this.lblTotalFilesTitle.TabIndex = 1;
            this.lblTotalFilesTitle.Text = "Files Identified by ControlPoint for CA";
            this.lblTotalFilesTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblTotalFiles
            // 
            this.lblTotalFiles.AutoSize = true;
            this.lblTotalFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTotalFiles.Location = new System.Drawing.Point(433, 0);
            this.lblTotalFiles.Name = "lblTotalFiles";
            this.lblTotalFiles.Size = new System.Drawing.Size(115, 38);
            this.lblTotalFiles.TabIndex = 2;
            this.lblTotalFiles.Text = "0";
            this.lblTotalFiles.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblUnsupportedTitle
            // 
            this.lblUnsupportedTitle.AutoSize = true;
            this.lblUnsupportedTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUnsupportedTitle.Location = new System.Drawing.Point(3, 38);
            this.lblUnsupportedTitle.Name = "lblUnsupportedTitle";
            this.lblUnsupportedTitle.Size = new System.Drawing.Size(424, 38);
            this.lblUnsupportedTitle.TabIndex = 1;
            this.lblUnsupportedTitle.Text = "File Indentified by ControlPoint with unsupported file types for CA";
            this.lblUnsupportedTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblUnsupported
            // 
            this.lblUnsupported.AutoSize = true;
            this.lblUnsupported.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUnsupported.Location = new System.Drawing.Point(433, 38);
            this.lblUnsupported.Name = "lblUnsupported";
            this.lblUnsupported.Size = new System.Drawing.Size(115, 38);
            this.lblUnsupported.TabIndex = 2;
            this.lblUnsupported.Text = "1";
            this.lblUnsupported.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInterceptedTitle
            // 
            this.lblInterceptedTitle.AutoSize = true;
            this.lblInterceptedTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInterceptedTitle.Location = new System.Drawing.Point(3, 76);
            this.lblInterceptedTitle.Name = "lblInterceptedTitle";
            this.lblInterceptedTitle.Size = new System.Drawing.Size(424, 36);
            this.lblInterceptedTitle.TabIndex = 1;
            this.lblInterceptedTitle.Text = "Files Identified by ControlPoint with no changes since last CA";
            this.lblInterceptedTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblIntercepted
            // 
            this.lblIntercepted.AutoSize = true;
            this.lblIntercepted.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIntercepted.Location = new System.Drawing.Point(433, 76);
            this.lblIntercepted.Name = "lblIntercepted";
            this.lblIntercepted.Size = new System.Drawing.Size(115, 36);
            this.lblIntercepted.TabIndex = 2;
            this.lblIntercepted.Text = "2";
            this.lblIntercepted.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPendingAssign
            // 
            this.lblPendingAssign.AutoSize = true;
            this.lblPendingAssign.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPendingAssign.Location = new System.Drawing.Point(433, 112);
            this.lblPendingAssign.Name = "lblPendingAssign";
            this.lblPendingAssign.Size = new System.Drawing.Size(115, 38);
            this.lblPendingAssign.TabIndex = 1;
            this.lblPendingAssign.Text = "3";
            this.lblPendingAssign.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPendingAssignTitle
            // 
            this.lblPendingAssignTitle.AutoSize = true;
            this.lblPendingAssignTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPendingAssignTitle.Location = new System.Drawing.Point(3, 112);
            this.lblPendingAssignTitle.Name = "lblPendingAssignTitle";
            this.lblPendingAssignTitle.Size = new System.Drawing.Size(424, 38);
            this.lblPendingAssignTitle.TabIndex = 0;
            this.lblPendingAssignTitle.Text = "Files Pending Submission to CA (Not Assigned to Worker)";
            this.lblPendingAssignTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPendingSubmit
            // 
            this.lblPendingSubmit.AutoSize = true;
            this.lblPendingSubmit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPendingSubmit.Location = new System.Drawing.Point(433, 150);
            this.lblPendingSubmit.Name = "lblPendingSubmit";
            this.lblPendingSubmit.Size = new System.Drawing.Size(115, 38);
            this.lblPendingSubmit.TabIndex = 2;
            this.lblPendingSubmit.Text = "4";
            this.lblPendingSubmit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPendingSubmitTitle
            // 
            this.lblPendingSubmitTitle.AutoSize = true;
            this.lblPendingSubmitTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPendingSubmitTitle.Location = new System.Drawing.Point(3, 150);
            this.lblPendingSubmitTitle.Name = "lblPendingSubmitTitle";
            this.lblPendingSubmitTitle.Size = new System.Drawing.Size(424, 38);
            this.lblPendingSubmitTitle.TabIndex = 1;
            this.lblPendingSubmitTitle.Text = "Files Pending Submission to CA (Assigned to Worker)";
            this.lblPendingSubmitTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblWaiting
            // 
            this.lblWaiting.AutoSize = true;
            this.lblWaiting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblWaiting.Location = new System.Drawing.Point(433, 188);
            this.lblWaiting.Name = "lblWaiting";
            this.lblWaiting.Size = new System.Drawing.Size(115, 38);
            this.lblWaiting.TabIndex = 3;
            this.lblWaiting.Text = "5";
            this.lblWaiting.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblWaitingTitle
            // 
            this.lblWaitingTitle.AutoSize = true;
            this.lblWaitingTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblWaitingTitle.Location = new System.Drawing.Point(3, 188);
            this.lblWaitingTitle.Name = "lblWaitingTitle";
            this.lblWaitingTitle.Size = new System.Drawing.Size(424, 38);
            this.lblWaitingTitle.TabIndex = 2;
            this.lblWaitingTitle.Text = "Files Submmitted to CA (Waiting on Results)";
            this.lblWaitingTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInQueueTitle
            // 
            this.lblInQueueTitle.AutoSize = true;
            this.lblInQueueTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInQueueTitle.Location = new System.Drawing.Point(3, 226);
            this.lblInQueueTitle.Name = "lblInQueueTitle";
            this.lblInQueueTitle.Size = new System.Drawing.Size(424, 38);
            this.lblInQueueTitle.TabIndex = 4;
            this.lblInQueueTitle.Text = "Files Submmitted to CA (Waiting in Queue)";
            this.lblInQueueTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInQueue
            // 
            this.lblInQueue.AutoSize = true;
            this.lblInQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInQueue.Location = new System.Drawing.Point(433, 226);
            this.lblInQueue.Name = "lblInQueue";
            this.lblInQueue.Size = new System.Drawing.Size(115, 38);
            this.lblInQueue.TabIndex = 5;
            this.lblInQueue.Text = "6";
            this.lblInQueue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblProcessedTitle
            // 
            this.lblProcessedTitle.AutoSize = true;
            this.lblProcessedTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblProcessedTitle.Location = new System.Drawing.Point(3, 264);
            this.lblProcessedTitle.Name = "lblProcessedTitle";
            this.lblProcessedTitle.Size = new System.Drawing.Size(424, 42);
            this.lblProcessedTitle.TabIndex = 6;
            this.lblProcessedTitle.Text = "Files Results Received from CA (Not Rejected)";
            this.lblProcessedTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblProcessed
            // 
            this.lblProcessed.AutoSize = true;
            this.lblProcessed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblProcessed.Location = new System.Drawing.Point(433, 264);
            this.lblProcessed.Name = "lblProcessed";
            this.lblProcessed.Size = new System.Drawing.Size(115, 42);
            this.lblProcessed.TabIndex = 7;
            this.lblProcessed.Text = "7";
            this.lblProcessed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRejectedTitle
            // 
            this.lblRejectedTitle.AutoSize = true;
            this.lblRejectedTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblRejectedTitle.Location = new System.Drawing.Point(3, 306);
            this.lblRejectedTitle.Name = "lblRejectedTitle";
            this.lblRejectedTitle.Size = new System.Drawing.Size(424, 45);
            this.lblRejectedTitle.TabIndex = 11;
            this.lblRejectedTitle.Text = "Files Results Received from CA (Rejected)";
            this.lblRejectedTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRejected
            // 
            this.lblRejected.AutoSize = true;
            this.lblRejected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblRejected.Location = new System.Drawing.Point(433, 306);
            this.lblRejected.Name = "lblRejected";
            this.lblRejected.Size = new System.Drawing.Size(115, 45);
            this.lblRejected.TabIndex = 10;
            this.lblRejected.Text = "8";
            this.lblRejected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frmCASetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.ClientSize = new System.Drawing.Size(983, 650);
            this.Controls.Add(this.scNav);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "frmCASetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ControlPoint CA Services Setup";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CASetup_FormClosing);
            this.Load += new System.EventHandler(this.CASetup_Load);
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
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tpTraceSettings.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResultsTraceSettings)).EndInit();
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvUploadTraceSettings)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tpServiceProps.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.tpHost.ResumeLayout(false);
            this.tpHost.PerformLayout();
            this.tpMonitor.ResumeLayout(false);
            this.tpMonitor.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer scNav;
        private System.Windows.Forms.SplitContainer scButton;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolStrip tsNav;
        private System.Windows.Forms.ToolStripButton tsbGeneral;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.SplitContainer scTab;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblSectionHeader;
        private System.Windows.Forms.ToolStripButton tsbResultsService;
        private System.Windows.Forms.ToolStripButton tsbTrace;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel tslblHeader;
        private System.Windows.Forms.ToolStripLabel tslblSubHeader;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private NoTabsTabControl tcSettings;
        private System.Windows.Forms.TabPage tpGeneral;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TabPage tpTraceSettings;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.DataGridView dgvUploadTraceSettings;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TabPage tpServiceProps;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.CheckBox chkChange;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.MaskedTextBox txtConfirmPwd;
        private System.Windows.Forms.MaskedTextBox txtPassword;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtServiceAccount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Button btnResume;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Label lblServiceStatus;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lblServiceDisplayName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lblServiceName;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ToolStripButton tsbHost;
        private System.Windows.Forms.TabPage tpHost;
        private System.Windows.Forms.TextBox txtTenantUrl;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox txtSiteUrl;
        private System.Windows.Forms.MaskedTextBox txtTenantPwd;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.TextBox txtTenantAccount;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripButton tsbUpLoadService;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbResultsThread;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cbUploadThread;
        private System.Windows.Forms.TextBox txtResultsInterval;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtResultsDelay;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox txtUploadInterval;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox txtUploadDelay;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.DataGridView dgvResultsTraceSettings;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbMonitor;
        private System.Windows.Forms.TabPage tpMonitor;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label lblProcessedTitle;
        private System.Windows.Forms.Label lblInQueue;
        private System.Windows.Forms.Label lblInQueueTitle;
        private System.Windows.Forms.Label lblWaiting;
        private System.Windows.Forms.Label lblWaitingTitle;
        private System.Windows.Forms.Label lblPendingAssign;
        private System.Windows.Forms.Label lblPendingAssignTitle;
        private System.Windows.Forms.ComboBox cmbRefreshRate;
        private System.Windows.Forms.CheckBox chkAutoRefresh;
        private System.Windows.Forms.Label lblQueueMessage;
        private System.Windows.Forms.Label lblRejectedTitle;
        private System.Windows.Forms.Label lblRejected;
        private System.Windows.Forms.Label lblProcessed;
        private System.Windows.Forms.Label lblTotalFiles;
        private System.Windows.Forms.Label lblTotalFilesTitle;
        private System.Windows.Forms.Label lblUnsupported;
        private System.Windows.Forms.Label lblUnsupportedTitle;
        private System.Windows.Forms.Label lblIntercepted;
        private System.Windows.Forms.Label lblInterceptedTitle;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.TextBox txtSQLConnection;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label lblPendingSubmit;
        private System.Windows.Forms.Label lblPendingSubmitTitle;
    }
}
