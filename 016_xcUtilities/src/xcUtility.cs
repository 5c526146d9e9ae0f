/*
 * Windows Forms tool that starts and monitors server jobs through the xcActionSvc service proxy,
 * and also runs SharePoint maintenance and diagnostic actions. Command-line switches read in the
 * constructor call the same button handlers without user input. The CommandLine flag then sends
 * their messages to the trace log or the console instead of dialogs, and some handlers go on to
 * Application.Exit. Long jobs share one proxy in srvc, created on first use, and one task ID in
 * TaskId: discovery and audit-log archiving start a task under that ID, timer1 polls its status,
 * and the cancel buttons cancel it. Other handlers work directly on the SharePoint server object
 * model (settings-list column conversion, farm-wide removal of policy event receivers, principal
 * and group lookups) or on SharePoint Online through the client object model (making a user site
 * admin on OneDrive sites).
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using System.Configuration;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic.Operations;
using System.Text;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Lib;
using Microsoft.SharePoint.Utilities;

namespace xcUtilities
{
    using xcUtilities.ActionSvc;
    using galsaRio.Logic;
    using Microsoft.Online.SharePoint.TenantAdministration;
    using System.Net;
    using System.Security;
    using Microsoft.SharePoint.Client.UserProfiles;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The form is both the interactive window and the command-line runner, so the mode flags and
    /// shared fields below decide how each handler reports its result and whether the process ends
    /// afterwards.
    /// </summary>
    public class xcUtility : System.Windows.Forms.Form
    {
        #region Private Variables
        
        /// <summary>
        /// ID of the task most recently started by discovery or by an archive run. timer1_Tick
        /// polls it, both cancel buttons pass it to CancelTask, and the command-line error path
        /// passes it to SetErrorTaskForAuditTransfer, so starting one job replaces the ID of the
        /// other.
        /// </summary>
        private string TaskId;
        /// <summary>
        /// Created by whichever handler needs it first, through InitializeAdminService, and reused
        /// after that, so the SOAP header and credentials set there apply to every later call from
        /// this form.
        /// </summary>
        private xcActionSvc srvc;
        /// <summary>
        /// Read from the "User" and "Pwd" app settings in the constructor. Only the hosted-mode
        /// branches send these values, and only after CheckLoginPwd has rejected empty ones.
        /// </summary>
        private string UserId;
        private string Pwd;
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// Drives status polling. Discovery enables it with a 60 ms interval and the GUI archive
        /// path with a 1000 ms interval; each tick runs timer1_Tick against the current TaskId.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtADUser;
        private System.Windows.Forms.Button btnFindUser;
        private System.Windows.Forms.Button btnIdentity;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnGetActDirGroups;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.TextBox txtSiteGUID;
        private System.Windows.Forms.TextBox txtGroupName;
        private System.Windows.Forms.Button btnTestEncryption;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnTestSPUtility;
        private System.Windows.Forms.Button btnScalability;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnResolvePrinicipal;
        private System.Windows.Forms.TextBox txtWAPGuid;
        private System.Windows.Forms.TextBox txtPrincipalLoginName;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnRunDiscovery;
        private System.Windows.Forms.Button btnCancelDiscovery;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnRunScheduler;
        /// <summary>
        /// Trace switch for scheduler, discovery-status and policy-removal messages written from
        /// this form.
        /// </summary>
        private System.Diagnostics.TraceSwitch SchedulingSwitch =
            new System.Diagnostics.TraceSwitch("Scheduling", "Scheduling switch");

        /// <summary>
        /// Created on the first scalability run and then kept, so each later run appends another
        /// 100 rows to the same table instead of starting a new one.
        /// </summary>
        private System.Data.DataTable dtScale;

        /// <summary>
        /// Built from the working directory at the time the form is constructed; the constructor
        /// checks this file before it creates any controls.
        /// </summary>
        private string pathLog = Environment.CurrentDirectory + "\\xcUtilities.log";

        private System.Windows.Forms.TextBox txtDaysOfAuditLogToRetain;
        private System.Windows.Forms.Label lblNumberDaysToRetain;
        private System.Windows.Forms.Button btnCancelArchive;
        private System.Windows.Forms.Button btnArchiveAuditLog;
        /// <summary>
        /// Set by the cancel-archive button and cleared before each new archive. The completion
        /// handler reads it to choose between the "cancellation completed" text and the "completed"
        /// text.
        /// </summary>
        private bool _cancelled = false;
        /// <summary>
        /// Filled only from the /processinterval command-line value. While it is null,
        /// ArchiveAuditLog uses the interval from the service's audit-log settings.
        /// </summary>
        private System.Nullable<int> _processIntervalOverride = null;
        private System.Windows.Forms.Button btnConfigSettingType;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button btnPolicyRun;
        private System.Windows.Forms.Button btnPolicyCancel;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportImportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem siteProvisioningToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox OneDriveCB;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox UserToAddTB;
        private System.Windows.Forms.Button UpdateLibraryListButton;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Button btnRunAnomalousActivity;

        /// <summary>
        /// Gives the process a console window, so the Console.WriteLine and ReadLine calls in the
        /// command-line archive path have a console to write to and read from.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();


        #endregion
        #region Constants
        /// <summary>
        /// Used as the caption of archive dialogs and as the display name of the TraceSwitch
        /// created for each archive error log entry.
        /// </summary>
        private const string AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME = "Archive Audit Log";
        private const string AUDIT_LOG_TRACE_SWITCH_DESCRIPTION = "Exception in the audit log transfer process";
        #endregion
        #region Constant Policies

        /// <summary>
        /// Names used by the settings-list conversion. The site is found by its root web title, the
        /// list by its title, and the value and description columns by display name. The view field
        /// name is how the default view refers to the value column.
        /// </summary>
        private const string CP_CONFIG_SITE_NAME = "ControlPoint Configuration Site";
        private const string CP_CONFIG_SETTINGS_LIST_NAME = "ControlPoint Settings";
        private const string CP_CONFIG_SETTINGS_LIST_KEY_FIELD_NAME = "Parameter Name";
        private const string CP_CONFIG_SETTINGS_LIST_VALUE_FIELD_NAME = "Parameter Value";
        private const string CP_CONFIG_SETTINGS_LIST_VIEW_FIELD_NAME = "Parameter_x0020_Value";
        private const string CP_CONFIG_SETTINGS_LIST_RENAMED_VALUE_FIELD_NAME = "Old_Parameter_Value";
        private const string CP_CONFIG_SETTINGS_LIST_DESCRIPTION_FIELD_NAME = "Description";
        private const string CP_CONFIG_SETTINGS_LIST_RENAMED_DESCRIPTION_FIELD_NAME = "Old_Description";
        private const string CP_CONFIG_SETTINGS_LIST_NOTES_FIELD_NAME = "Notes";

        /// <summary>
        /// Receiver class names that UnregisterEvents deletes. Matching is exact, case-sensitive
        /// string equality against each receiver's Class property.
        /// </summary>
        private const string CLASS_NAME_WEB_RECEIVER = "xcCPPolicy.ControlPointPolicyEventReceiver";
        private const string CLASS_NAME_LIST_RECEIVER = "xcCPPolicy.ControlPointPolicyListEventReceiver";
        private const string CLASS_NAME_ITEM_RECEIVER = "xcCPPolicy.ControlPointPolicyItemEventReceiver";
        private const string CLASS_NAME_LIST_RECEIVER_ITEM_DELETION = "xcCPPolicy.ControlPointPolicyListEventReceiverItemDeletion";
        private const string CLASS_NAME_LIST_RECEIVER_CONTENT_INSERTION = "xcCPPolicy.ControlPointPolicyListEventReceiverContentInsertion";
        public const string CLASS_NAME_LIST_RECEIVER_LIST_CREATION = "xcCPPolicy.ControlPointPolicyListCreationEventReceiver";
        public const string CLASS_NAME_LIST_RECEIVER_LIST_DELETION = "xcCPPolicy.ControlPointPolicyListDeletionEventReceiver";
        public const string CLASS_NAME_LIST_RECEIVER_LIST_ADDED = "xcCPPolicy.ControlPointPolicyListAddedEventReceiver";
        public const string CLASS_NAME_ITEM_RECEIVER_UPLOAD_LIMIT = "xcCPPolicy.ControlPointPolicyListItemSizeLimit";
        public const string CLASS_NAME_ITEM_RECEIVER_EXTENSION_LIMIT = "xcCPPolicy.ControlPointPolicyListItemExtensionLimit";

        /// <summary>
        /// The OLD_ names are matched as well, so receivers registered under the
        /// Belvovan.evdeRel class names are removed too.
        /// </summary>
        private const string OLD_CLASS_NAME_WEB_RECEIVER = "Belvovan.evdeRel.ControlPointPolicyEventReceiver";
        private const string OLD_CLASS_NAME_LIST_RECEIVER = "Belvovan.evdeRel.ControlPointPolicyListEventReceiver";
        private const string OLD_CLASS_NAME_ITEM_RECEIVER = "Belvovan.evdeRel.ControlPointPolicyItemEventReceiver";
        private const string OLD_CLASS_NAME_LIST_RECEIVER_ITEM_DELETION = "Belvovan.evdeRel.ControlPointPolicyListEventReceiverItemDeletion";
        private const string OLD_CLASS_NAME_LIST_RECEIVER_CONTENT_INSERTION = "Belvovan.evdeRel.ControlPointPolicyListEventReceiverContentInsertion";
        /// <summary>
        /// Designer container that owns timer1, so Dispose releases the timer together with the
        /// form.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion
        #region CommandLine Utilities

        /// <summary>
        /// Becomes true when any argument follows the executable path. From then on setStatus also
        /// writes to the console, errors go to the trace log instead of dialogs, and Form1_Load
        /// closes the form.
        /// </summary>
        private bool CommandLine = false;
        /// <summary>
        /// Set only for /discovery, so that Form1_Load waits 60 seconds before closing the form.
        /// </summary>
        private bool IsDiscovery;
        #endregion

        /// <summary>
        /// Builds the controls, fits the layout to hosted or on-premises mode, and then dispatches
        /// any command-line switch straight into the matching handler. Command-line work therefore
        /// runs inside the constructor, before the form is ever shown.
        /// </summary>
        public xcUtility()
        {
            if (System.IO.File.Exists(pathLog) && IsFileLocked(pathLog))
            {
                ForceUnlockLog(pathLog);
            }

            // Must run before the layout lines below, which set sizes and positions on controls
            // that InitializeComponent creates.
            InitializeComponent();

            // Hosted mode (a non-empty AUTHHOSTED app setting) makes the form taller to show the
            // OneDrive user group and switches SPAccessC to the client object model. Otherwise
            // that group stays hidden and the form is shortened.
            if (IsHosted())
            {
                Height = 620;
                tabControl1.Height = 525;
                lblStatus.Location = new System.Drawing.Point(lblStatus.Location.X, 570);
                SPAccessC.isClientOM = true;
                groupBox6.Visible = true;
            }
            else
            {
                Height = 450;
                tabControl1.Height = 350;
                lblStatus.Location = new System.Drawing.Point(lblStatus.Location.X, 400);
                groupBox6.Visible = false;
            }

            var versionNumber = VersionCompatible.VersionNumber;
            btnRunAnomalousActivity.Visible = true;

            var siteprov = ConfigurationManager.AppSettings["SiteProv"];

            // The first element is the executable path, so a count above 1 means at least one
            // switch was passed.
            List<string> arguments = System.Environment.GetCommandLineArgs().ToList<string>();

            // Credentials are loaded before dispatch, because the hosted branches of the
            // discovery, scheduler and anomalous-activity handlers read them during the dispatch
            // below.
            UserId = galsaRio.Logic.CoreCommon.getAppSettings("User");
            Pwd = galsaRio.Logic.CoreCommon.getAppSettings("Pwd");
            try
            {

                if (arguments.Count > 1)
                {
                    // Lowercasing makes the switches case-insensitive: "/Discovery" matches
                    // "/discovery". Contains finds a switch at any position, and when several
                    // switches are given, the first matching branch in this chain wins.
                    arguments = arguments.ConvertAll(low => { return low.ToLowerInvariant(); });
                    // Only the first argument is logged, even when more follow.
                    LoggingUtil.WriteTrace(TraceLevel.Info, "xcUtilities was run with the agrument: " + arguments[1], Traverse.TraverseTimingSwitch);
                    CommandLine = true;
                    if (arguments.Contains("/discovery"))
                    {
                        IsDiscovery = true;
                        // Handlers are called directly with a new EventArgs, so a command-line run
                        // takes the same path as a button click. CommandLine is already true at
                        // this point, which sends the handlers' messages to the log.
                        btnRunDiscovery_Click(btnRunDiscovery, new EventArgs());
                    }
                    else if (arguments.Contains("/scheduler"))
                    {
                        btnRunScheduler_Click(btnRunScheduler, new EventArgs());
                    }
                    else if (arguments.Contains("/anomalousactivity"))
                    {
                        btnRunAnomalousActivity_Click(btnRunAnomalousActivity, new EventArgs());
                    }
                    else if (arguments.Contains("/scale"))
                    {
                        // btnRunScheduler is passed as the sender; btnScalability_Click does not
                        // read its sender.
                        btnScalability_Click(btnRunScheduler, new EventArgs());
                    }
                    else if (arguments.Contains("/archiveauditlogs"))
                    {
                        // The archive switches carry values, so the whole lowered list is handed
                        // on for parsing.
                        ProcessArchiveAuditLogArguments(arguments);
                    }
                    else if (arguments.Contains("/policy"))
                    {
                        btnPolicyRun_Click(btnPolicyRun, new EventArgs() );
                    }
                    else
                    {
                        // Any other switch only requests exit; no job is started.
                        System.Windows.Forms.Application.Exit();
                    }
                }
                else
                {
                    CommandLine = false;
                }

                
            }
            catch (Exception exce)
            {
                // On failure, the arguments and message are gathered into text, and the error goes
                // to LogExceptionAndDisplayMessage. In command-line mode that call also sends
                // TaskId to SetErrorTaskForAuditTransfer and then waits for a line of console
                // input.
                StringBuilder commandLineOutput = new StringBuilder();
                commandLineOutput.Append(String.Format("xcUtilties failed to run successfully through the command line at ", DateTime.Now.ToString()));
                commandLineOutput.Append("\r\n These were the input arguments:");
                foreach (var item in arguments)
                {
                    commandLineOutput.Append(String.Format("\r\n   --> {0}", item));
                }
                commandLineOutput.Append(String.Format("\r\n EXCEPTION MESSAGE: {0}", exce.Message));

                LogExceptionAndDisplayMessage(exce.Message, exce);
            }
        }

        /// <summary>
        /// Opens the log with FileMode.Open and calls FileStream.Unlock on the range from the
        /// stream's start position to its last byte. An IOException from the unlock is reported
        /// through ProcessingException, and the stream is closed in either case.
        /// </summary>
        private void ForceUnlockLog(string pathLog)
        {
            var strm = new System.IO.FileStream(pathLog, System.IO.FileMode.Open);

            try
            {
                strm.Unlock(strm.Position, strm.Length - 1);
                strm.Flush();
            }
            catch (System.IO.IOException err)
            {
                string title = "ControlPoint Utility: Error not unlocked log by the current process.";
                ProcessingException(title, err.ToString());
            }

            strm.Close();
        }

        /// <summary>
        /// Probes the file by opening it with File.Open, which requests exclusive access by
        /// default, and closes it at once. An IOException from the open, for example when another
        /// process holds the file, is reported through ProcessingException.
        /// </summary>
        public bool IsFileLocked(string filePath)
        {
            try
            {
                using (System.IO.File.Open(filePath, System.IO.FileMode.Open))
                {
                   
                } 
            }
            catch (System.IO.IOException err)
            {
                string title = "ControlPoint Utility: Error file not locked.";
                ProcessingException(title, err.ToString());
            }

            return false;
        }

        /// <summary>
        /// Parses "/daystoretain N" and an optional "/processinterval M" from the lowered argument
        /// list. N goes into the days box that ArchiveAuditLog reads, and the archive runs only
        /// when both values pass ValidateInput. For example, "/archiveauditlogs /daystoretain 30
        /// /processinterval 5" sets the box to "30" and _processIntervalOverride to 5.
        /// </summary>
        private void ProcessArchiveAuditLogArguments(List<string> argList)
        {
            var hasGoodArgs = true;
            var hasGoodProcessInterval = true;
            // Opened first so that both the progress line and the usage text below are visible.
            AllocConsole();

            if (argList.Contains("/daystoretain") == true)
            {
                // IndexOf returns the first occurrence, so a repeated switch uses its first value.
                // The value must be the very next argument.
                var daysToRetainIndex = argList.IndexOf("/daystoretain");

                if (argList.Count > (daysToRetainIndex + 1))
                {
                    // ValidateInput returns -1 for text such as "abc" or "-3", which leads to the
                    // usage message. "0" passes, and in command-line mode ArchiveAuditLog does not
                    // ask the zero-days confirmation that the GUI shows.
                    if (ValidateInput(argList[daysToRetainIndex + 1]) > -1)
                    {
                        txtDaysOfAuditLogToRetain.Text = argList[daysToRetainIndex + 1];
                        System.Console.WriteLine("Processing the archive audit log function...");

                        if (argList.Contains("/processinterval"))
                        {
                            var processIntervalIndex = argList.IndexOf("/processinterval");

                            // When /processinterval is the last argument there is no value to
                            // read, so the override stays null and the service's setting is used.
                            if (argList.Count > (processIntervalIndex + 1))
                            {
                                _processIntervalOverride = ValidateInput(argList[processIntervalIndex + 1]);

                                // A non-digit value gives -1 and stops the run after the message.
                                // An interval of 0 is accepted.
                                if (_processIntervalOverride < 0)
                                {
                                    System.Console.WriteLine("The process interval must be a positive integer");
                                    // ReadLine keeps the console open until a line is entered.
                                    System.Console.ReadLine();
                                    hasGoodProcessInterval = false;
                                }
                            }
                        }

                        if (hasGoodProcessInterval)
                        {
                            ArchiveAuditLog();
                        }
                    }
                    else
                    {
                        hasGoodArgs = false;
                    }
                }
                else
                {
                    hasGoodArgs = false;
                }
            }
            else
            {
                hasGoodArgs = false;
            }

            // The usage text covers a missing switch, a missing value, and an invalid days value.
            if (hasGoodArgs == false)
            {
                System.Console.WriteLine("You must enter the number of days to retain in the following format:");
                System.Console.WriteLine("/daystoretain 'integer'");
                System.Console.ReadLine();
            }
        }

        /// <summary>
        /// The label text carries a timestamp prefix, while the console line in command-line mode
        /// gets only the bare status text. The label is updated in both modes.
        /// </summary>
        private void setStatus(string status)
        {
            lblStatus.Text = DateTime.Now.ToString() + ": " + status;
            lblStatus.Show();
            if (CommandLine == true)
            {
                System.Console.WriteLine(status);
            }
        }

        /// <summary>
        /// Builds a proxy that carries the xcSoapHeader and the process's Windows credentials.
        /// Every caller in this file passes an empty URL and a timeout of 72000000.
        /// </summary>
        public static xcActionSvc InitializeAdminService(string strRequestURL, int timeout)
        {
            xcSoapHeader hdr = new xcSoapHeader();
            // The header key comes from xcStandardLib.xcActionStd.rAction() and is set once per
            // proxy, so it goes with every call made through the returned instance.
            hdr.xcHdrKy = xcStandardLib.xcActionStd.rAction();

            var srvc = new xcActionSvc();

            srvc.xcSoapHeaderValue = hdr;

            // Calls authenticate as the Windows identity running this tool.
            srvc.Credentials = System.Net.CredentialCache.DefaultCredentials;

            // A timeout of zero or less leaves the proxy's own default timeout in place.
            if (timeout > 0)
            {
                srvc.Timeout = timeout;
            }

            return srvc;
        }

        /// <summary>
        /// Starts a full discovery under TaskId, using the forms variant with stored credentials in
        /// hosted mode. In GUI mode it then begins polling through timer1.
        /// </summary>
        private void btnRunDiscovery_Click(object sender, System.EventArgs e)
        {
            string title = String.Empty, msg = String.Empty;
            if (srvc == null)
            {
                srvc = InitializeAdminService("", 72000000);
            }

            if (srvc != null)
            {
                try
                {
                    // A fresh GUID is used unless DiscoveryOperation reports an existing discovery
                    // task ID. In that case the existing ID is used, so polling and cancel target
                    // that task.
                    TaskId = Guid.NewGuid().ToString();

                    var discTaskId = DiscoveryOperation.GetDiscoveryTaskID();

                    if (!string.IsNullOrEmpty(discTaskId))
                    {
                        TaskId = discTaskId;
                    }

                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Generated Task Id: " + TaskId, Traverse.TraverseTimingSwitch);

                    if (IsHosted())
                    {
                        // In hosted mode the handler stops here once CheckLoginPwd has reported
                        // missing credentials.
                        if (!CheckLoginPwd(UserId, Pwd))
									return;

                        // Both start calls are asynchronous. Progress and completion are seen only
                        // through GetTaskStatus polling in timer1_Tick.
                        srvc.FullDiscoveryFormsAsync(TaskId, UserId, Pwd);
                    }
                    else
                    {
                        srvc.FullDiscoveryAsync(TaskId);
                    }

                    msg = "Discovery Started...";

                    // GUI mode starts polling. Command-line mode only logs, and Form1_Load later
                    // waits 60 seconds and closes the form.
                    if (!CommandLine)
                    {
                        setStatus(msg);
                        timer1.Enabled = true;
                        timer1.Interval = 60;
                    }
                    else
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, msg, Traverse.TraverseTimingSwitch);
                    }
                }
                catch (Exception exc)
                {
                    title = "ControlPoint Utility: Error";
                    ProcessingException(title, exc.ToString());
                }
            }
            else
            {
                msg = "Cannot instantiate the service ";
                title = "ControlPoint Utility: Error";
                ProcessingException(title, msg);
            }
        }

        /// <summary>
        /// True when the AUTHHOSTED app setting holds any text. ToUpper does not change whether the
        /// string is empty, so only an empty value means on-premises.
        /// </summary>
        private static bool IsHosted()
        {
            return galsaRio.Logic.CoreCommon.getAppSettings("AUTHHOSTED").ToUpper() != "";
        }

        /// <summary>
        /// Only empty strings are rejected, with an untitled error through ProcessingException.
        /// </summary>
        private bool CheckLoginPwd(string UserId, string Pwd)
        {
            if (UserId == "" || Pwd == "")
            {
                ProcessingException("", "User ID or Password are not supplied");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polls the service for TaskId on each tick, shows any status text, and stops the timer
        /// once the service reports the task as done. Command-line runs exit at that point.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            bool boolJobDone = false;

            // With no task ID there is nothing to poll, so the timer stops, and a command-line run
            // exits.
            if (string.IsNullOrEmpty(TaskId))
            {
                timer1.Enabled = false;

                if (CommandLine == true)
                {
                    System.Windows.Forms.Application.Exit();
                }
                
                return;
            }

            if (srvc == null)
            {
                srvc = InitializeAdminService(string.Empty, 72000000);
            }

            if (srvc != null)
            {
                string status = "";

                try
                {
                    // GetTaskStatus returns whether the task is finished and fills status through
                    // the ref argument.
                    boolJobDone = srvc.GetTaskStatus(TaskId, ref status);
                }
                catch (Exception exc)
                {
                    // A failed poll is logged with event id 1190 and the timer keeps running, so
                    // the next tick tries again.
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error getting status:" + exc.ToString(), SchedulingSwitch, 1190);
                    status = "";
                }

                // An empty status leaves the previous label text in place.
                if (status != "")
                {
                    setStatus(status);
                }

                if (boolJobDone)
                {
                    timer1.Enabled = false;
                    if (CommandLine == true)
                    {
                        System.Windows.Forms.Application.Exit();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Cancels whichever task TaskId holds at the moment. After an archive run, that is the
        /// archive task, not a discovery task.
        /// </summary>
        private void btnCancelDiscovery_Click(object sender, System.EventArgs e)
        {
            if (srvc == null)
            {
                srvc = InitializeAdminService(string.Empty, 72000000);
            }

            if (srvc != null)
            {
                srvc.CancelTask(TaskId);
            }
        }

        /// <summary>
        /// An empty box does nothing. Errors from the directory search go to a dialog, even in
        /// command-line mode.
        /// </summary>
        private void btnFindUser_Click(object sender, System.EventArgs e)
        {
            if (txtADUser.Text != "")
            {
                try
                {
                    setStatus(GetUserProperty(txtADUser.Text, "DisplayName"));
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString(), "ControlPoint Utility: Error");
                }
            }
        }

        /// <summary>
        /// Finds the account by sAMAccountName under the domain's default naming context, using
        /// secure bind. The result is only the text "User found" or "Unknown User".
        /// </summary>
        public string GetUserProperty(string accountName, string propertyName)
        {
            DirectoryEntry entry = new DirectoryEntry();
            String defaultNamingContext = "";

            // First, to find the default naming context
            DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE");
            using (rootDSE)
            {
                // RootDSE supplies the naming context, a value of the form "DC=example,DC=com",
                // which becomes the search root below. Reading element [0] throws if the attribute
                // is missing, and the button handler catches that.
                defaultNamingContext = rootDSE.Properties["defaultNamingContext"][0].ToString();
            }

            // Second, to prepare the LDAP query string
            entry.Path = "LDAP://" + defaultNamingContext;

            // Third, to set the authentication type
            entry.AuthenticationType = AuthenticationTypes.Secure;

            DirectorySearcher searcher = new DirectorySearcher(entry);
            // Escaping keeps characters in the typed name from changing the structure of the
            // filter.
            searcher.Filter = "(SAMAccountName=" + EscapeLdapFilterValue(accountName) + ")";
            // The requested property is loaded, but only the match count decides the result: any
            // hit gives "User found" and none gives "Unknown User". The property's value is not
            // returned.
            searcher.PropertiesToLoad.Add(propertyName);

            SearchResultCollection searchResults = searcher.FindAll();

            if (searchResults != null && searchResults.Count > 0)
            {
                return "User found";
            }

            return "Unknown User";

        }

        /// <summary>
        /// Replaces each of the five characters that are special in LDAP filter values with a
        /// backslash and two hex digits. For example, "a*b(c)" becomes "a\2ab\28c\29". A null input
        /// gives an empty string, which makes the filter "(SAMAccountName=)".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// A non-null identity from getWindowsIdentity counts as found; no details of the identity
        /// are shown.
        /// </summary>
        private void btnIdentity_Click(object sender, System.EventArgs e)
        {
            if (galsaRio.Logic.CoreCommon.getWindowsIdentity(txtADUser.Text) != null)
            {
                setStatus("Identity found");
            }
            else
            {
                setStatus("Unknown Identity");
            }
        }

        /// <summary>
        /// Looks up the name from txtGroupName among the site users of the site whose GUID is in
        /// txtSiteGUID, then shows that entry's Active Directory group data in the grid. new Guid
        /// throws FormatException on text such as the default "Site GUID", and nothing here catches
        /// it.
        /// </summary>
        private void btnGetActDirGroups_Click(object sender, System.EventArgs e)
        {
            ActDirGroupUser adb = new ActDirGroupUser();
            string strGuid = null, strGroupName = null;
            Microsoft.SharePoint.SPUser user = null;
            System.Data.DataView dv = null;
            string strMsg = string.Empty;
            strGuid = txtSiteGUID.Text;
            strGroupName = txtGroupName.Text;

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "\r\n\r\n*** New Group Test ***", ActDirGroupUser.SPActDirGroupUserSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Site Guid: " + strGuid, ActDirGroupUser.SPActDirGroupUserSwitch);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Group Name: " + strGroupName, ActDirGroupUser.SPActDirGroupUserSwitch);

            using (Microsoft.SharePoint.SPSite site = new Microsoft.SharePoint.SPSite(new Guid(strGuid)))
            {
                try
                {
                    // Lookup failures are rethrown as a new exception that carries only the
                    // original message.
                    user = site.RootWeb.SiteUsers[strGroupName];
                }
                catch (Exception exc)
                {
                    throw new Exception("*** Problem encountered: " + exc.Message);
                }
                finally
                {
                    // RootWeb is disposed in finally, whether or not the lookup succeeded.
                    site.RootWeb.Dispose();
                }

                if (user != null)
                {
                    try
                    {
                        // GetGroupData receives the login name. strMsg carries any explanation
                        // back for the dialog shown when no rows come back.
                        dv = ActDirGroupUser.GetGroupData(user.LoginName, ref strMsg);
                    }
                    catch (Exception exc)
                    {
                        throw new Exception("Problem in ActDirGroupUser.GetGroupData: \r\n" + exc.Message);
                    }

                    if (dv == null || dv.Table.Rows.Count == 0)
                    {
                        MessageBox.Show("Could not get Group Data. \r\n" + strMsg);
                        return;
                    }

                    dataGridView1.DataSource = dv;
                    dataGridView1.Refresh();
                }
            }
        }

        private void btnTestEncryption_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Lists up to 100 principals of the named group in the web whose GUID is typed into
        /// textBox1 (the box whose default text is "Domain"), then shows them in the grid sorted by
        /// name.
        /// </summary>
        private void btnTestSPUtility_Click(object sender, System.EventArgs e)
        {
            Microsoft.SharePoint.SPWeb web = null;
            string groupname = txtGroupName.Text.Trim();
            string siteguid = txtSiteGUID.Text.Trim();
            string webguid = textBox1.Text.Trim();
            int maxResults = 100;
            bool hasException = false;
            System.Data.DataView dv = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("DomainName");
            dt.Columns.Add("MemberOf");
            dt.Columns.Add("EmailAddr");
            System.Data.DataRow dr = null;
            SPPrincipalInfo[] pInfo;
           
            using (Microsoft.SharePoint.SPSite site = new Microsoft.SharePoint.SPSite(new Guid(siteguid)))
            {

                // An empty web GUID skips the lookup, which leaves an empty, sorted grid.
                if (site != null && webguid != null && webguid != "")
                {
                    using (web = site.OpenWeb(new Guid(webguid)))
                    {

                        if (web != null)
                        {
                            // maxResults caps the principals returned at 100.
                            pInfo = Microsoft.SharePoint.Utilities.SPUtility.GetPrincipalsInGroup(web, groupname, maxResults, out hasException);

                            foreach (SPPrincipalInfo principal in pInfo)
                            {

                                dr = dt.NewRow();

                                dr["Name"] = principal.DisplayName;
                                dr["DomainName"] = principal.LoginName;
                                // The MemberOf column is filled from the principal's Department.
                                dr["MemberOf"] = principal.Department;
                                dr["EmailAddr"] = principal.Email;

                                dt.Rows.Add(dr);

                            }

                        }

                    }

                }

            }

            // Sorting the DefaultView orders the grid's rows without reordering the table.
            dv = dt.DefaultView;
            dv.Sort = "Name ASC";

            if (dv != null)
            {
                dataGridView1.DataSource = dv;
                dataGridView1.Refresh();
            }

        }
        /// <summary>
        /// Starts anomalous activity detection, using the forms variant with stored credentials in
        /// hosted mode. The returned flag picks the started or failed text, and ShowStatusOrLog
        /// ends a command-line run.
        /// </summary>
        private void btnRunAnomalousActivity_Click(object sender, System.EventArgs e)
        {
            string title = String.Empty, msg = String.Empty;

            if (srvc == null)
            {
                srvc = InitializeAdminService(string.Empty, 72000000);
            }

            if (srvc != null)
            {
                try
                {
                    bool retVal = false;

                    if (IsHosted())
                    {
                        if (!CheckLoginPwd(UserId, Pwd))
										return;

                        retVal = srvc.AnomalousActivityDetectionJobForms(UserId, Pwd);
                    }
                    else
                    {
                        retVal = srvc.AnomalousActivityDetectionJob();
                    }

                    // Only the returned boolean is reported; exceptions from the call go to
                    // ProcessingException instead.
                    msg = retVal ? "Anomalous Activity Detection started." : "Anomalous Activity Detection failed.";

                    ShowStatusOrLog(msg);
                }
                catch (Exception exc)
                {
                    title = "ControlPoint Utility: Error";
                    ProcessingException(title, exc.ToString());
                }
            }
            else
            {
                msg = "Cannot instantiate the service ";
                title = "ControlPoint Utility: Error";
                ProcessingException(title, msg);
            }
        }

        /// <summary>
        /// Starts the job scheduler the same way: the forms variant with credentials in hosted
        /// mode, the plain call otherwise. The result flag becomes the message that ShowStatusOrLog
        /// shows or logs.
        /// </summary>
        private void btnRunScheduler_Click(object sender, System.EventArgs e)
        {
            string title = String.Empty, msg = String.Empty;
            if (srvc == null)
            {
                srvc = InitializeAdminService(string.Empty, 72000000);
            }

            if (srvc != null)
            {
                try
                {
                    bool retVal = false;

                    if (IsHosted())
                    {
                        if (!CheckLoginPwd(UserId, Pwd))
										return;

                        retVal = srvc.JobSchedulerForms(UserId, Pwd);
                    }
                    else
                    {
                        retVal = srvc.JobScheduler();
                    }

                    msg = retVal ? "Scheduler started." : "Scheduler failed.";

                    ShowStatusOrLog(msg);
                }
                catch (Exception exc)
                {
                    title = "ControlPoint Utility: Error";
                    ProcessingException(title, exc.ToString());
                }
            }
            else
            {
                msg = "Cannot instantiate the service ";
                title = "ControlPoint Utility: Error";
                ProcessingException(title, msg);
            }
        }

        /// <summary>
        /// GUI runs get a dialog. Command-line runs write an error trace with event id 1191, so
        /// nothing waits for a user.
        /// </summary>
        private void ProcessingException(string title, string msg)
        {
            if (!CommandLine)
            {
                MessageBox.Show(msg, title);
            }
            else
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, title + " " + msg, SchedulingSwitch, 1191);
            }
        }

        /// <summary>
        /// In command-line mode the run ends here: after logging, the method waits 5 seconds and
        /// calls Application.Exit.
        /// </summary>
        private void ShowStatusOrLog(string msg)
        {
            if (!CommandLine)
            {
                setStatus(msg);
            }
            else
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, msg, SchedulingSwitch);
                System.Threading.Thread.Sleep(5000);
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// In command-line mode the form closes as soon as it loads. A discovery run first sleeps
        /// 60 seconds on the UI thread.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            if (CommandLine == true)
            {
                if (IsDiscovery)
                {
                    System.Threading.Thread.Sleep(60000);
                }

                Close();
            } 

            // The days box is reloaded from saved settings; InitializeComponent also binds it to
            // the same setting.
            txtDaysOfAuditLogToRetain.Text = Properties.Settings.Default.DaysToRetain;
        }

        /// <summary>
        /// Activated fires each time the form gains focus, so a command-line run hides the window
        /// again whenever it would appear.
        /// </summary>
        private void Form1_Activated(object sender, System.EventArgs e)
        {
            if (CommandLine == true)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Runs 100 rounds. Each round calls ProduceLotsaRecords, stores the time and the returned
        /// long, shows the table, and sleeps 60 seconds on the UI thread, so a run takes at least
        /// 100 minutes.
        /// </summary>
        private void btnScalability_Click(object sender, System.EventArgs e)
        {
            if (srvc == null)
            {
                srvc = InitializeAdminService(string.Empty, 72000000);
            }

            string title = "Large Data Generated";
            if (srvc != null)
            {
                try
                {
                    if (dtScale == null)
                    {
                        dtScale = new System.Data.DataTable();
                        // Typed columns keep the values as dates and 64-bit numbers, so the grid
                        // sorts them as such.
                        dtScale.Columns.Add("Time", System.Type.GetType("System.DateTime"));
                        dtScale.Columns.Add("Memory", System.Type.GetType("System.Int64"));
                    }

                    for (int n = 0; n < 100; n++)
                    {
                        long bytes = srvc.ProduceLotsaRecords();
                        System.Data.DataRow dr = dtScale.NewRow();
                        dr["Time"] = DateTime.Now;
                        dr["Memory"] = bytes;
                        dtScale.Rows.Add(dr);
                        // Binding and refreshing inside the loop shows each new row before the
                        // next pause.
                        dataGridView1.DataSource = dtScale;
                        dataGridView1.Refresh();

                        System.Threading.Thread.Sleep(60000);
                    }

                    // In command-line mode this call also ends the process.
                    ShowStatusOrLog(title);

                }
                catch (Exception exc)
                {
                    title = "ControlPoint Utility: Error";
                    ProcessingException(title, exc.ToString());
                }
            }
            else
            {
                string msg = "Cannot instantiate the service ";
                title = "ControlPoint Utility: Error";
                ProcessingException(title, msg);
            }

        }

        /// <summary>
        /// Refuses to start when the service reports an archive already running, resets the cancel
        /// flag, and archives. Any exception stops polling and is logged and shown through
        /// LogExceptionAndDisplayMessage.
        /// </summary>
        private void btnArchiveAuditLog_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (srvc == null)
                {
                    srvc = InitializeAdminService(string.Empty, 72000000);
                }

                if (srvc.IsAuditLogArchiveRunning() == true)
                {
                    lblStatus.Text = "Another archive process is runnig. Only one process can be running at a time.";
                    return;
                }

                _cancelled = false;
                ArchiveAuditLog();
            }
            catch (Exception ex)
            {
                timer1.Enabled = false;
                LogExceptionAndDisplayMessage("An exception occurred in the Archive Audit Log function. Please see xcUtilities.log for more details.", ex);
            }

        }

        /// <summary>
        /// Handles the end of an asynchronous transfer: it stops polling and reports completion or
        /// cancellation. A service error is turned into one of three messages.
        /// </summary>
        private void srvc_TransferAuditLogsCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    timer1.Enabled = false;
                    if (_cancelled == true)
                    {
                        lblStatus.Text = String.Format("Archiving cancellation completed at {0}", DateTime.Now.ToString());
                    }
                    else
                    {
                        lblStatus.Text = String.Format("Archiving completed at {0}", DateTime.Now.ToString());
                    }
                }
                else
                {
                    // Rethrowing into the local catch lets a single place choose the message by
                    // the error's text.
                    throw e.Error;
                }
            }
            catch (Exception ex)
            {
                timer1.Enabled = false;
                // Two known service error texts are matched by case-sensitive substring and mapped
                // to specific messages; any other error gets the general text.
                if (ex.Message.Contains("archive table does not exist"))
                {
                    LogExceptionAndDisplayMessage("The Archive table does not exist in your external database.  Please create this table and try again.", ex);
                }
                else if (ex.Message.Contains("Only one process can be running at a time"))
                {
                    LogExceptionAndDisplayMessage("Another archive process is runnig. Only one process can be running at a time.", ex);
                }
                else
                {
                    LogExceptionAndDisplayMessage("An exception occurred in the Archive Audit Log function. Please see xcUtilities.log for more details.", ex);
                }
            }
        }

        /// <summary>
        /// Cancels the task in TaskId and stops polling. If no proxy exists yet, the call throws,
        /// and the catch logs the failure.
        /// </summary>
        private void btnCancelArchive_Click(object sender, System.EventArgs e)
        {
            try
            {
                srvc.CancelTask(TaskId);
                lblStatus.Text = "Cancelling Archive Audit Logs...";
                // _cancelled makes the completion handler report cancellation instead of
                // completion.
                _cancelled = true;
                timer1.Enabled = false;
            }
            catch (Exception ex)
            {
                timer1.Enabled = false;
                LogExceptionAndDisplayMessage("xcUtilities failed to cancel archive audit log operation", ex);
            }
        }

        /// <summary>
        /// Saves the days box into user settings when the form closes, so the next start shows the
        /// same value.
        /// </summary>
        private void Form1_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.DaysToRetain = txtDaysOfAuditLogToRetain.Text;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                timer1.Enabled = false;
                LogExceptionAndDisplayMessage("Saving the days to retain failed", ex);
            }
        }
        /// <summary>
        /// Reads the audit-log settings from the service, works out the interval and the days to
        /// retain, and starts the transfer. A GUI run asks for confirmation first when the days
        /// value is 0.
        /// </summary>
        private void ArchiveAuditLog()
        {
            if (string.IsNullOrEmpty(txtDaysOfAuditLogToRetain.Text) == false)
            {
                if (srvc == null)
                {
                    srvc = InitializeAdminService(string.Empty, 72000000);
                }
                // The service settings supply the connection string, the included web
                // applications, and the default process interval.
                AuditLogAppSettings logSettings = srvc.GetAuditLogSettings();
                var lstWebApps = new List<string>();
                lstWebApps.AddRange(logSettings.IncludedWebApplications);
                // A command-line override wins. For example, "/processinterval 5" gives 5 whatever
                // the service setting holds.
                var processInterval = _processIntervalOverride ?? logSettings.ProcessInterval;
                // Text that is not a number gives -1 here, and that value is rejected below.
                int daysToRetainInAuditLog = ValidateInput(txtDaysOfAuditLogToRetain.Text);
                // The current user's name goes to the service with the transfer request.
                var currentUser = SPAccessC.GetUserName();

                if (daysToRetainInAuditLog > -1)
                {
                    // Command-line runs start at once, including for 0. The GUI asks Yes/No for 0
                    // because that value moves all audit log data out of SharePoint.
                    if (CommandLine == true)
                    {
                        InitiateArchiveProcess(logSettings.ConnectionString, processInterval, daysToRetainInAuditLog, lstWebApps, currentUser);
                    }
                    else
                    {
                        if (daysToRetainInAuditLog == 0)
                        {
                            if (MessageBox.Show(string.Format("You entered 0 as the number of days to retain. {0}\r\nThis is an irreversible process that will move all of your audit log data out of SharePoint.  Do you want to continue?", Environment.NewLine), AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                InitiateArchiveProcess(logSettings.ConnectionString, processInterval, daysToRetainInAuditLog, lstWebApps, currentUser);
                            }
                        }
                        else
                        {
                            InitiateArchiveProcess(logSettings.ConnectionString, processInterval, daysToRetainInAuditLog, lstWebApps, currentUser);
                        }
                    }
                }
                else
                {
                    // Reached for -1, that is, text with a non-digit character such as "7d".
                    DisplayMessage("The number of days to retain in the audit log must be a positive integer.");
                }
            }
            else
            {
                MessageBox.Show("You must enter the number of days to leave in the SharePoint content database", AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// In command-line mode the message waits for a line of console input, so the console stays
        /// readable before the process goes on.
        /// </summary>
        private void DisplayMessage(string message)
        {
            if (CommandLine == true)
            {
                System.Console.WriteLine(message);
                System.Console.ReadLine();
            }
            else
            {
                MessageBox.Show(message, AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes an error trace with event id 1192 under a TraceSwitch built fresh from the
        /// archive constants, then shows the message on the console or in a dialog.
        /// </summary>
        private void LogExceptionAndDisplayMessage(string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Error, message, new TraceSwitch(AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, AUDIT_LOG_TRACE_SWITCH_DESCRIPTION), 1192);
            if (CommandLine == true)
            {
                System.Console.WriteLine(message);
                System.Console.ReadLine();
            }
            else
            {
                MessageBox.Show(message, AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Logs the message and the exception's message as two traces (event ids 1193 and 1194). In
        /// command-line mode it also calls SetErrorTaskForAuditTransfer for TaskId and waits for
        /// input. In GUI mode it shows the text only in the status label, with no dialog.
        /// </summary>
        private void LogExceptionAndDisplayMessage(string message, Exception exeptionToProcess)
        {
            LoggingUtil.WriteTrace(TraceLevel.Error, message, new TraceSwitch(AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, AUDIT_LOG_TRACE_SWITCH_DESCRIPTION), 1193);
            LoggingUtil.WriteTrace(TraceLevel.Error, exeptionToProcess.Message, new TraceSwitch(AUDIT_LOG_TRACE_SWITCH_DISPLAY_NAME, AUDIT_LOG_TRACE_SWITCH_DESCRIPTION), 1194);
            if (CommandLine == true)
            {
                if (srvc == null)
                {
                    srvc = InitializeAdminService(string.Empty, 72000000);
                }
                srvc.SetErrorTaskForAuditTransfer(TaskId, "There was an error archiving the audit log information");
                System.Console.WriteLine(message);
                System.Console.ReadLine();
            }
            else
            {
                lblStatus.Text = message;
            }

        }
        /// <summary>
        /// Returns the number for all-digit text, 0 for null or empty text, and -1 otherwise. For
        /// example, "30" gives 30, "" gives 0, and "-5" or "3.5" give -1. Digit strings above 32767
        /// make Convert.ToInt16 throw an OverflowException.
        /// </summary>
        private int ValidateInput(string stringToValidate)
        {
            Regex regVal = new Regex("^\\d+$");
            if (string.IsNullOrEmpty(stringToValidate))
            {
                return 0;
            }

            if (regVal.IsMatch(stringToValidate))
            {
                return Convert.ToInt16(stringToValidate);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Gives the transfer a new TaskId. The command line runs it synchronously; the GUI runs it
        /// asynchronously with a completion handler and timer polling.
        /// </summary>
        private void InitiateArchiveProcess(string connectionString, int processInterval, int daysToRetainInAuditLog, List<string> includedWebApplications, string currentUser)
        {
            lblStatus.Text = "ControlPoint is initiating the 'Archive Audit Log' function...";
            lblStatus.Refresh();

            if (srvc == null)
            {
                srvc = InitializeAdminService(string.Empty, 72000000);
            }
            // The new ID is what timer1_Tick polls and what btnCancelArchive cancels.
            TaskId=Guid.NewGuid().ToString();
            if (CommandLine == true)
            {
                try
                {
                    // Exceptions from the synchronous transfer are logged and mark the task as
                    // failed.
                    srvc.TransferAuditLogs(includedWebApplications.ToArray(), connectionString, TaskId, processInterval, daysToRetainInAuditLog, currentUser);
                }
                catch (Exception ex)
                {
                    LogExceptionAndDisplayMessage("An exception occurred in the Archive Audit Log function. Please see xcUtilities.log for more details.", ex);
                }
            }
            else
            {
                // The GUI path subscribes the completion handler, starts the asynchronous
                // transfer, and polls progress every 1000 ms under the same TaskId.
                srvc.TransferAuditLogsCompleted += new TransferAuditLogsCompletedEventHandler(srvc_TransferAuditLogsCompleted);
                srvc.TransferAuditLogsAsync(includedWebApplications.ToArray(), connectionString, TaskId, processInterval, daysToRetainInAuditLog, currentUser);
                timer1.Enabled = true;
                timer1.Interval = 1000;
            }
        }

        /// <summary>
        /// Resolves a login name, display name or email address against the web application whose
        /// GUID is typed in, and reports the outcome in one dialog.
        /// </summary>
        private void btnResolvePrinicipal_Click(object sender, EventArgs e)
        {
            string Guid = txtWAPGuid.Text.Trim();
            string principalLoginName = txtPrincipalLoginName.Text.Trim();
            SPWebApplication webApp = null;
            SPPrincipalInfo principal = null;
            string wapErrorMessage = null;
            string principalErrorMessage = null;
            string message = "The specified Principal has been resolved.";
            string exceptionMessage = string.Empty;

            try
            {
                // A malformed GUID, or an object that is not a web application, throws here, and
                // its message is kept. A lookup that returns null leaves webApp null with no
                // message.
                webApp = (SPWebApplication)Belvovan.SPAccessCore.SPAccessC.GetFarm().GetObject(new Guid(Guid));
            }
            catch(Exception ex)
            {
                wapErrorMessage = ex.Message;
            }

            if (webApp != null)
            {
                try
                {
                    // Resolves in the Default zone across all principal types and sources; the
                    // input is lowercased first.
                    principal = SPUtility.ResolvePrincipal(webApp, SPUrlZone.Default, principalLoginName.ToLower(), SPPrincipalType.All, SPPrincipalSource.All, false);
                }
                catch (Exception ex)
                {
                    principalErrorMessage = ex.Message;
                }

                if (principal == null)
                {
                    message = "The specified Principal has not been resolved.";
                    exceptionMessage = string.IsNullOrEmpty(principalErrorMessage) ? string.Empty : "Exception message:\r\n" + principalErrorMessage;
                }
            }
            else
            {
                message = "The specified Principal has not been resolved.";
                exceptionMessage = string.IsNullOrEmpty(wapErrorMessage) ? string.Empty : "Exception message:\r\n" + wapErrorMessage;
            }

            // Exception text is appended only when a step failed with an exception.
            MessageBox.Show(message + "\r\n" + exceptionMessage, "Resolve SP Principal");
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, and with it timer1, before the base form releases
            // its own resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblStatus = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.txtADUser = new System.Windows.Forms.TextBox();
            this.btnFindUser = new System.Windows.Forms.Button();
            this.btnIdentity = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.btnGetActDirGroups = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.txtSiteGUID = new System.Windows.Forms.TextBox();
            this.txtGroupName = new System.Windows.Forms.TextBox();
            this.btnTestEncryption = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnTestSPUtility = new System.Windows.Forms.Button();
            this.btnScalability = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.UpdateLibraryListButton = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.OneDriveCB = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.UserToAddTB = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.btnPolicyCancel = new System.Windows.Forms.Button();
            this.btnPolicyRun = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnConfigSettingType = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.txtDaysOfAuditLogToRetain = new System.Windows.Forms.TextBox();
            this.lblNumberDaysToRetain = new System.Windows.Forms.Label();
            this.btnCancelArchive = new System.Windows.Forms.Button();
            this.btnArchiveAuditLog = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnRunScheduler = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnRunDiscovery = new System.Windows.Forms.Button();
            this.btnCancelDiscovery = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.btnResolvePrinicipal = new System.Windows.Forms.Button();
            this.txtWAPGuid = new System.Windows.Forms.TextBox();
            this.txtPrincipalLoginName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportImportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.siteProvisioningToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnRunAnomalousActivity = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(9, 550);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(37, 13);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Text = "Status";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 105);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Find user in AD:";
            // 
            // txtADUser
            // 
            this.txtADUser.Location = new System.Drawing.Point(6, 123);
            this.txtADUser.Name = "txtADUser";
            this.txtADUser.Size = new System.Drawing.Size(246, 20);
            this.txtADUser.TabIndex = 4;
            this.txtADUser.Text = "Username";
            // 
            // btnFindUser
            // 
            this.btnFindUser.Location = new System.Drawing.Point(6, 174);
            this.btnFindUser.Name = "btnFindUser";
            this.btnFindUser.Size = new System.Drawing.Size(117, 23);
            this.btnFindUser.TabIndex = 6;
            this.btnFindUser.Text = "Find User";
            this.btnFindUser.UseVisualStyleBackColor = true;
            this.btnFindUser.Click += new System.EventHandler(this.btnFindUser_Click);
            // 
            // btnIdentity
            // 
            this.btnIdentity.Location = new System.Drawing.Point(135, 174);
            this.btnIdentity.Name = "btnIdentity";
            this.btnIdentity.Size = new System.Drawing.Size(117, 23);
            this.btnIdentity.TabIndex = 7;
            this.btnIdentity.Text = "Find Identity";
            this.btnIdentity.UseVisualStyleBackColor = true;
            this.btnIdentity.Click += new System.EventHandler(this.btnIdentity_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(3, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(146, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Active Directory Groups:";
            // 
            // btnGetActDirGroups
            // 
            this.btnGetActDirGroups.Location = new System.Drawing.Point(135, 75);
            this.btnGetActDirGroups.Name = "btnGetActDirGroups";
            this.btnGetActDirGroups.Size = new System.Drawing.Size(117, 23);
            this.btnGetActDirGroups.TabIndex = 10;
            this.btnGetActDirGroups.Text = "Get Act Dir Groups";
            this.btnGetActDirGroups.UseVisualStyleBackColor = true;
            this.btnGetActDirGroups.Click += new System.EventHandler(this.btnGetActDirGroups_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(276, 3);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(293, 409);
            this.dataGridView1.TabIndex = 11;
            // 
            // txtSiteGUID
            // 
            this.txtSiteGUID.Location = new System.Drawing.Point(6, 24);
            this.txtSiteGUID.Name = "txtSiteGUID";
            this.txtSiteGUID.Size = new System.Drawing.Size(246, 20);
            this.txtSiteGUID.TabIndex = 14;
            this.txtSiteGUID.Text = "Site GUID";
            // 
            // txtGroupName
            // 
            this.txtGroupName.Location = new System.Drawing.Point(6, 49);
            this.txtGroupName.Name = "txtGroupName";
            this.txtGroupName.Size = new System.Drawing.Size(246, 20);
            this.txtGroupName.TabIndex = 15;
            this.txtGroupName.Text = "Group Name";
            // 
            // btnTestEncryption
            // 
            this.btnTestEncryption.Location = new System.Drawing.Point(140, 386);
            this.btnTestEncryption.Name = "btnTestEncryption";
            this.btnTestEncryption.Size = new System.Drawing.Size(117, 23);
            this.btnTestEncryption.TabIndex = 16;
            this.btnTestEncryption.Text = "Test Encryption";
            this.btnTestEncryption.UseVisualStyleBackColor = true;
            this.btnTestEncryption.Click += new System.EventHandler(this.btnTestEncryption_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(6, 148);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(246, 20);
            this.textBox1.TabIndex = 17;
            this.textBox1.Text = "Domain";
            // 
            // btnTestSPUtility
            // 
            this.btnTestSPUtility.Location = new System.Drawing.Point(11, 386);
            this.btnTestSPUtility.Name = "btnTestSPUtility";
            this.btnTestSPUtility.Size = new System.Drawing.Size(117, 23);
            this.btnTestSPUtility.TabIndex = 19;
            this.btnTestSPUtility.Text = "Test SPUtility";
            this.btnTestSPUtility.UseVisualStyleBackColor = true;
            this.btnTestSPUtility.Click += new System.EventHandler(this.btnTestSPUtility_Click);
            // 
            // btnScalability
            // 
            this.btnScalability.Location = new System.Drawing.Point(11, 357);
            this.btnScalability.Name = "btnScalability";
            this.btnScalability.Size = new System.Drawing.Size(117, 23);
            this.btnScalability.TabIndex = 21;
            this.btnScalability.Text = "Large Data Memtest";
            this.btnScalability.UseVisualStyleBackColor = true;
            this.btnScalability.Click += new System.EventHandler(this.btnScalability_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 37);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(584, 500);
            this.tabControl1.TabIndex = 27;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox7);
            this.tabPage1.Controls.Add(this.groupBox6);
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Controls.Add(this.groupBox4);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(576, 474);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Tools";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.UpdateLibraryListButton);
            this.groupBox7.Location = new System.Drawing.Point(300, 228);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(270, 80);
            this.groupBox7.TabIndex = 34;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "ControlPoint Policies Library List";
            this.groupBox7.Enter += new System.EventHandler(this.groupBox7_Enter);
            // 
            // UpdateLibraryListButton
            // 
            this.UpdateLibraryListButton.Location = new System.Drawing.Point(28, 31);
            this.UpdateLibraryListButton.Name = "UpdateLibraryListButton";
            this.UpdateLibraryListButton.Size = new System.Drawing.Size(153, 23);
            this.UpdateLibraryListButton.TabIndex = 1;
            this.UpdateLibraryListButton.Text = "Update Library List Ids";
            this.UpdateLibraryListButton.UseVisualStyleBackColor = true;
            this.UpdateLibraryListButton.Click += new System.EventHandler(this.UpdateLibraryListButton_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.label5);
            this.groupBox6.Controls.Add(this.OneDriveCB);
            this.groupBox6.Controls.Add(this.label2);
            this.groupBox6.Controls.Add(this.button1);
            this.groupBox6.Controls.Add(this.UserToAddTB);
            this.groupBox6.Location = new System.Drawing.Point(9, 325);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(270, 143);
            this.groupBox6.TabIndex = 33;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Auto Add CP Online User";
            this.groupBox6.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(116, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Set user permission for:";
            // 
            // OneDriveCB
            // 
            this.OneDriveCB.AutoSize = true;
            this.OneDriveCB.Location = new System.Drawing.Point(33, 77);
            this.OneDriveCB.Name = "OneDriveCB";
            this.OneDriveCB.Size = new System.Drawing.Size(97, 17);
            this.OneDriveCB.TabIndex = 3;
            this.OneDriveCB.Text = "OneDrive Sites";
            this.OneDriveCB.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "User Name:";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(33, 104);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(93, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Add User";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.btnAutoAddUsers_Click);
            // 
            // UserToAddTB
            // 
            this.UserToAddTB.Location = new System.Drawing.Point(73, 24);
            this.UserToAddTB.Name = "UserToAddTB";
            this.UserToAddTB.Size = new System.Drawing.Size(191, 20);
            this.UserToAddTB.TabIndex = 0;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.btnPolicyCancel);
            this.groupBox5.Controls.Add(this.btnPolicyRun);
            this.groupBox5.Location = new System.Drawing.Point(300, 121);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(270, 80);
            this.groupBox5.TabIndex = 32;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Unregister ControlPoint Policies";
            // 
            // btnPolicyCancel
            // 
            this.btnPolicyCancel.Location = new System.Drawing.Point(133, 31);
            this.btnPolicyCancel.Name = "btnPolicyCancel";
            this.btnPolicyCancel.Size = new System.Drawing.Size(74, 23);
            this.btnPolicyCancel.TabIndex = 1;
            this.btnPolicyCancel.Text = "Cancel";
            this.btnPolicyCancel.UseVisualStyleBackColor = true;
            this.btnPolicyCancel.Click += new System.EventHandler(this.btnPolicyCancel_Click);
            // 
            // btnPolicyRun
            // 
            this.btnPolicyRun.Location = new System.Drawing.Point(28, 31);
            this.btnPolicyRun.Name = "btnPolicyRun";
            this.btnPolicyRun.Size = new System.Drawing.Size(74, 23);
            this.btnPolicyRun.TabIndex = 0;
            this.btnPolicyRun.Text = "Run";
            this.btnPolicyRun.UseVisualStyleBackColor = true;
            this.btnPolicyRun.Click += new System.EventHandler(this.btnPolicyRun_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btnConfigSettingType);
            this.groupBox4.Location = new System.Drawing.Point(9, 228);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(270, 80);
            this.groupBox4.TabIndex = 31;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "ControlPoint Configuration Settings";
            // 
            // btnConfigSettingType
            // 
            this.btnConfigSettingType.Location = new System.Drawing.Point(28, 31);
            this.btnConfigSettingType.Name = "btnConfigSettingType";
            this.btnConfigSettingType.Size = new System.Drawing.Size(140, 23);
            this.btnConfigSettingType.TabIndex = 0;
            this.btnConfigSettingType.Text = "Update to multi-line text";
            this.btnConfigSettingType.UseVisualStyleBackColor = true;
            this.btnConfigSettingType.Click += new System.EventHandler(this.btnConfigSettingType_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.txtDaysOfAuditLogToRetain);
            this.groupBox3.Controls.Add(this.lblNumberDaysToRetain);
            this.groupBox3.Controls.Add(this.btnCancelArchive);
            this.groupBox3.Controls.Add(this.btnArchiveAuditLog);
            this.groupBox3.Location = new System.Drawing.Point(9, 121);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(270, 80);
            this.groupBox3.TabIndex = 30;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Audit Log";
            // 
            // txtDaysOfAuditLogToRetain
            // 
            this.txtDaysOfAuditLogToRetain.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::xcUtilities.Properties.Settings.Default, "DaysToRetain", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.txtDaysOfAuditLogToRetain.Location = new System.Drawing.Point(200, 18);
            this.txtDaysOfAuditLogToRetain.Name = "txtDaysOfAuditLogToRetain";
            this.txtDaysOfAuditLogToRetain.Size = new System.Drawing.Size(38, 20);
            this.txtDaysOfAuditLogToRetain.TabIndex = 30;
            this.txtDaysOfAuditLogToRetain.Text = global::xcUtilities.Properties.Settings.Default.DaysToRetain;
            // 
            // lblNumberDaysToRetain
            // 
            this.lblNumberDaysToRetain.AutoSize = true;
            this.lblNumberDaysToRetain.Location = new System.Drawing.Point(30, 21);
            this.lblNumberDaysToRetain.Name = "lblNumberDaysToRetain";
            this.lblNumberDaysToRetain.Size = new System.Drawing.Size(164, 13);
            this.lblNumberDaysToRetain.TabIndex = 29;
            this.lblNumberDaysToRetain.Text = "# Of Days to Keep in SharePoint:";
            // 
            // btnCancelArchive
            // 
            this.btnCancelArchive.Location = new System.Drawing.Point(151, 47);
            this.btnCancelArchive.Name = "btnCancelArchive";
            this.btnCancelArchive.Size = new System.Drawing.Size(87, 23);
            this.btnCancelArchive.TabIndex = 28;
            this.btnCancelArchive.Text = "Cancel Archive";
            this.btnCancelArchive.UseVisualStyleBackColor = true;
            this.btnCancelArchive.Click += new System.EventHandler(this.btnCancelArchive_Click);
            // 
            // btnArchiveAuditLog
            // 
            this.btnArchiveAuditLog.Location = new System.Drawing.Point(28, 47);
            this.btnArchiveAuditLog.Name = "btnArchiveAuditLog";
            this.btnArchiveAuditLog.Size = new System.Drawing.Size(100, 23);
            this.btnArchiveAuditLog.TabIndex = 27;
            this.btnArchiveAuditLog.Text = "Archive Audit Log";
            this.btnArchiveAuditLog.UseVisualStyleBackColor = true;
            this.btnArchiveAuditLog.Click += new System.EventHandler(this.btnArchiveAuditLog_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnRunAnomalousActivity);
            this.groupBox2.Controls.Add(this.btnRunScheduler);
            this.groupBox2.Location = new System.Drawing.Point(300, 26);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(270, 73);
            this.groupBox2.TabIndex = 29;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Scheduler";
            // 
            // btnRunScheduler
            // 
            this.btnRunScheduler.Location = new System.Drawing.Point(20, 32);
            this.btnRunScheduler.Name = "btnRunScheduler";
            this.btnRunScheduler.Size = new System.Drawing.Size(98, 23);
            this.btnRunScheduler.TabIndex = 21;
            this.btnRunScheduler.Text = "Run Scheduler";
            this.btnRunScheduler.UseVisualStyleBackColor = true;
            this.btnRunScheduler.Click += new System.EventHandler(this.btnRunScheduler_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnRunDiscovery);
            this.groupBox1.Controls.Add(this.btnCancelDiscovery);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(9, 26);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(270, 73);
            this.groupBox1.TabIndex = 28;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Discovery";
            // 
            // btnRunDiscovery
            // 
            this.btnRunDiscovery.Location = new System.Drawing.Point(28, 30);
            this.btnRunDiscovery.Name = "btnRunDiscovery";
            this.btnRunDiscovery.Size = new System.Drawing.Size(98, 23);
            this.btnRunDiscovery.TabIndex = 6;
            this.btnRunDiscovery.Text = "Run Discovery";
            this.btnRunDiscovery.UseVisualStyleBackColor = true;
            this.btnRunDiscovery.Click += new System.EventHandler(this.btnRunDiscovery_Click);
            // 
            // btnCancelDiscovery
            // 
            this.btnCancelDiscovery.Location = new System.Drawing.Point(151, 30);
            this.btnCancelDiscovery.Name = "btnCancelDiscovery";
            this.btnCancelDiscovery.Size = new System.Drawing.Size(98, 23);
            this.btnCancelDiscovery.TabIndex = 7;
            this.btnCancelDiscovery.Text = "Cancel Discovery";
            this.btnCancelDiscovery.UseVisualStyleBackColor = true;
            this.btnCancelDiscovery.Click += new System.EventHandler(this.btnCancelDiscovery_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.btnResolvePrinicipal);
            this.tabPage2.Controls.Add(this.txtWAPGuid);
            this.tabPage2.Controls.Add(this.txtPrincipalLoginName);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.dataGridView1);
            this.tabPage2.Controls.Add(this.btnScalability);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.btnTestSPUtility);
            this.tabPage2.Controls.Add(this.txtADUser);
            this.tabPage2.Controls.Add(this.btnFindUser);
            this.tabPage2.Controls.Add(this.textBox1);
            this.tabPage2.Controls.Add(this.btnIdentity);
            this.tabPage2.Controls.Add(this.btnTestEncryption);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.txtGroupName);
            this.tabPage2.Controls.Add(this.btnGetActDirGroups);
            this.tabPage2.Controls.Add(this.txtSiteGUID);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(576, 474);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Debug";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // btnResolvePrinicipal
            // 
            this.btnResolvePrinicipal.Location = new System.Drawing.Point(140, 289);
            this.btnResolvePrinicipal.Name = "btnResolvePrinicipal";
            this.btnResolvePrinicipal.Size = new System.Drawing.Size(117, 23);
            this.btnResolvePrinicipal.TabIndex = 25;
            this.btnResolvePrinicipal.Text = "Resolve Principal";
            this.btnResolvePrinicipal.UseVisualStyleBackColor = true;
            this.btnResolvePrinicipal.Click += new System.EventHandler(this.btnResolvePrinicipal_Click);
            // 
            // txtWAPGuid
            // 
            this.txtWAPGuid.Location = new System.Drawing.Point(11, 238);
            this.txtWAPGuid.Name = "txtWAPGuid";
            this.txtWAPGuid.Size = new System.Drawing.Size(246, 20);
            this.txtWAPGuid.TabIndex = 24;
            this.txtWAPGuid.Text = "Web App. GUID";
            // 
            // txtPrincipalLoginName
            // 
            this.txtPrincipalLoginName.Location = new System.Drawing.Point(11, 263);
            this.txtPrincipalLoginName.Name = "txtPrincipalLoginName";
            this.txtPrincipalLoginName.Size = new System.Drawing.Size(246, 20);
            this.txtPrincipalLoginName.TabIndex = 23;
            this.txtPrincipalLoginName.Text = "Login name, display name, or email address";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(8, 220);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(130, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "Resolve SP Principal:";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(603, 24);
            this.menuStrip1.TabIndex = 28;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportImportToolStripMenuItem,
            this.siteProvisioningToolStripMenuItem});
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
            this.startToolStripMenuItem.Text = "Start";
            // 
            // exportImportToolStripMenuItem
            // 
            this.exportImportToolStripMenuItem.Name = "exportImportToolStripMenuItem";
            this.exportImportToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exportImportToolStripMenuItem.Text = "Export/Import";
            this.exportImportToolStripMenuItem.Click += new System.EventHandler(this.exportImportToolStripMenuItem_Click);
            // 
            // siteProvisioningToolStripMenuItem
            // 
            this.siteProvisioningToolStripMenuItem.Name = "siteProvisioningToolStripMenuItem";
            this.siteProvisioningToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.siteProvisioningToolStripMenuItem.Text = "Site Provisioning";
            // 
            // btnRunAnomalousActivity
            // 
            this.btnRunAnomalousActivity.Location = new System.Drawing.Point(132, 32);
            this.btnRunAnomalousActivity.Name = "btnRunAnomalousActivity";
            this.btnRunAnomalousActivity.Size = new System.Drawing.Size(128, 23);
            this.btnRunAnomalousActivity.TabIndex = 22;
            this.btnRunAnomalousActivity.Text = "Run Anomalous Activity";
            this.btnRunAnomalousActivity.UseVisualStyleBackColor = true;
            this.btnRunAnomalousActivity.Click += new System.EventHandler(this.btnRunAnomalousActivity_Click);
            // 
            // xcUtility
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(603, 576);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "xcUtility";
            this.Text = "ControlPoint Utility";
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Adds a column with the given display name and type, and returns its Id. Guid.Empty comes
        /// back when web or list is null or when the new field is not found again by name.
        /// </summary>
        private Guid CreateField(SPWeb web, SPList list, string fieldName, SPFieldType fieldType, bool isRequired)
        {
            Guid fieldId = Guid.Empty;

            if (web != null && list != null)
            {
                try
                {
                    // AllowUnsafeUpdates is turned on for the change and reset in finally, even
                    // when adding the field throws.
                    web.AllowUnsafeUpdates = true;
                    list.Fields.Add(fieldName, fieldType, isRequired);
                    list.Update(true);

                    var newField = list.Fields.GetField(fieldName);

                    if (newField != null)
                    {
                        fieldId = newField.Id;
                    }
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }

            return fieldId;
        }

        /// <summary>
        /// Changes only the field's Title and can hide it; the internal name stays the same. That
        /// is why RearrangeDefaultViewFields can still refer to the converted columns as
        /// "TEMP_VALUE_FIELD" and "TEMP_DESCRIPTION_FIELD". Equal old and new names do nothing.
        /// </summary>
        private void RenameField(SPWeb web, SPList list, string oldFieldName, string newFieldName, bool hideRenamedField)
        {
            SPField fldOriginal = null;

            if (web != null && list != null && oldFieldName != newFieldName)
            {
                try
                {
                    web.AllowUnsafeUpdates = true;
                    fldOriginal = list.Fields.GetField(oldFieldName);

                    if (fldOriginal != null)
                    {
                        fldOriginal.Title = newFieldName;

                        if (hideRenamedField)
                        {
                            fldOriginal.Hidden = true;
                        }

                        fldOriginal.Update(true);
                    }

                    // The list is updated even when no field of the old name was found.
                    list.Update(true);
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Copies the source value into dest on every item. A failure on one item is swallowed, so
        /// the remaining items are still copied.
        /// </summary>
        private void CopyField(SPWeb web, SPList list, string source, string dest)
        {
            if (web != null && list != null && source != dest)
            {
                try
                {
                    web.AllowUnsafeUpdates = true;

                    foreach (SPListItem item in list.Items)
                    {
                        try
                        {
                            item[dest] = item[source];
                            item.Update();
                        }
                        catch { }
                    }

                    list.Update(true);
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Clears Sealed and sets AllowDeletion before deleting, so the Delete call on the list's
        /// field is permitted.
        /// </summary>
        private void DeleteField(SPWeb web, SPList list, string fieldName)
        {
            if (web != null && list != null && !string.IsNullOrEmpty(fieldName))
            {
                try
                {
                    web.AllowUnsafeUpdates = true;
                    var fld = list.Fields.GetField(fieldName);
                    fld.Sealed = false;
                    fld.AllowDeletion = true;
                    fld.Update();
                    list.Fields[fieldName].Delete();
                    list.Update(true);
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Returns the first view flagged as default, fetched again from the collection by its ID,
        /// or null when the list is null or no view is flagged.
        /// </summary>
        private SPView GetDefaultView(SPList list)
        {
            SPView retView = null;

            if (list != null)
            {
                foreach (SPView view in list.Views)
                {
                    if (view.DefaultView)
                    {
                        retView = list.Views[view.ID];
                        break;
                    }
                }
            }

            return retView;
        }

        /// <summary>
        /// Removes the column from the default view only when the view contains it, so an absent
        /// name is a no-op. The settings conversion passes "Parameter_x0020_Value", which is how
        /// the view names the value column.
        /// </summary>
        private void DeleteFieldFromDefaultView(SPWeb web, SPList list, string viewFieldName)
        {
            SPView dfltView = null;

            if (web != null && list != null && !string.IsNullOrEmpty(viewFieldName))
            {
                dfltView = GetDefaultView(list);
                if (dfltView != null && dfltView.ViewFields.Exists(viewFieldName))
                {
                    web.AllowUnsafeUpdates = true;
                    try
                    {
                        dfltView.ViewFields.Delete(viewFieldName);
                        dfltView.Update();
                    }
                    finally
                    {
                        web.AllowUnsafeUpdates = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the field by ID, so it still works after the field has been renamed. The column
        /// goes at the end of the view until RearrangeDefaultViewFields reorders it.
        /// </summary>
        private void AddConvertedFieldToDefaultView(SPWeb web, SPList list, Guid fieldId)
        {
            SPView dfltView = null;
            SPField newField = null;

            if (web != null && list != null)
            {
                try
                {
                    dfltView = GetDefaultView(list);
                    web.AllowUnsafeUpdates = true;
                    if (dfltView != null)
                    {
                        newField = list.Fields[fieldId];

                        if (newField != null)
                        {
                            dfltView.ViewFields.Add(newField);
                            dfltView.Update();
                        }
                    }
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Removes five columns from the default view and appends them again, so they end in this
        /// order: converted value, converted description, Notes, Editor, Modified.
        /// </summary>
        private void RearrangeDefaultViewFields(SPWeb web, SPList list)
        {
            SPView dfltView = null;

            if (web != null && list != null)
            {
                try
                {
                    dfltView = GetDefaultView(list);
                    web.AllowUnsafeUpdates = true;
                    if (dfltView != null)
                    {
                        dfltView.ViewFields.Delete("TEMP_DESCRIPTION_FIELD");
                        dfltView.ViewFields.Delete("TEMP_VALUE_FIELD");
                        dfltView.ViewFields.Delete("Modified");
                        dfltView.ViewFields.Delete("Editor");
                        dfltView.ViewFields.Delete(CP_CONFIG_SETTINGS_LIST_NOTES_FIELD_NAME);
                        // The view is saved between the removals and the re-adds, so the re-added
                        // columns are appended at the end.
                        dfltView.Update();
                        dfltView.ViewFields.Add("TEMP_VALUE_FIELD");
                        dfltView.ViewFields.Add("TEMP_DESCRIPTION_FIELD");
                        dfltView.ViewFields.Add(CP_CONFIG_SETTINGS_LIST_NOTES_FIELD_NAME);
                        dfltView.ViewFields.Add("Editor");
                        dfltView.ViewFields.Add("Modified");
                        dfltView.Update();
                    }
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Unhides the named field when it is hidden; the list is updated in either case.
        /// </summary>
        private void MakeFieldVisible(SPWeb web, SPList list, string fieldName)
        {
            SPField fld = null;

            if (web != null && list != null && !string.IsNullOrEmpty(fieldName))
            {
                try
                {
                    web.AllowUnsafeUpdates = true;
                    fld = list.Fields.GetField(fieldName);

                    if (fld != null && fld.Hidden)
                    {
                        fld.Hidden = false;
                        fld.Update(true);
                    }

                    list.Update(true);
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Replaces a single-line text column with a multi-line one of the same display name while
        /// keeping its values. msg stays empty on success and holds the reason otherwise.
        /// </summary>
        private void ConvertTextFieldToMultiline(SPWeb web, SPList list, string fieldName, string viewFieldName,  string newFieldName, string tempFieldName, string backupFieldName, ref string msg)
        {
            SPField fldOriginal = null;
            bool doRollback = false;

            msg = string.Empty;

            if (web != null && list != null && !string.IsNullOrEmpty(fieldName))
            {
                try
                {
                    fldOriginal = list.Fields.GetField(fieldName);

                    if (fldOriginal != null)
                    {
                        // A Note field means an earlier run has already converted the column. Any
                        // type other than Text is refused.
                        if (fldOriginal.Type == SPFieldType.Note)
                        {
                            msg = "The field " + fieldName + " has been already converted to multi-line text.";
                        }
                        else if (fldOriginal.Type == SPFieldType.Text)
                        {
                            try
                            {
                                // Steps in order: a text backup copy, a new Note column filled
                                // from the original, removal of the old column from the view, the
                                // original retitled (for example to "Old_Parameter_Value") and
                                // hidden, the Note column given the original title, and that
                                // column added to the view.
                                CreateField(web, list, backupFieldName, SPFieldType.Text, false);
                                CopyField(web, list, fieldName, backupFieldName);
                                var fieldId = CreateField(web, list, tempFieldName, SPFieldType.Note, false);
                                CopyField(web, list, fieldName, tempFieldName);
                                DeleteFieldFromDefaultView(web, list, viewFieldName);
                                RenameField(web, list, fieldName, newFieldName, true);
                                RenameField(web, list, tempFieldName, fieldName, false);
                                AddConvertedFieldToDefaultView(web, list, fieldId);
                            }
                            catch (Exception ex)
                            {
                                // A failure keeps the backup column and its copied values. Nothing
                                // else is undone here, and the error text is returned in msg.
                                doRollback = true;
                                msg = ex.Message;
                            }
                            finally
                            {
                                if (!doRollback)
                                {
                                    // After a clean conversion the backup column is no longer
                                    // needed and is deleted.
                                    DeleteField(web, list, backupFieldName);
                                }
                            }
                        }
                        else
                        {
                            msg = "The field " + fieldName + " type is not 'Text'.  This field cannot be updated.";
                        }
                    }
                    else
                    {
                        msg = "Could not find the field " + fieldName + " in the ControlPoint Settings list.";
                    }
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                }
            }
        }

        /// <summary>
        /// Converts the value and description columns of the settings list on the configuration
        /// site to multi-line text, then reorders the default view. Runs with elevated privileges.
        /// </summary>
        private void btnConfigSettingType_Click(object sender, EventArgs e)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Updating ControlPoint Settings list...", Traverse.TraverseTimingSwitch);
            setStatus("Updating ControlPoint Settings list...");

            SPList configSettingList = null;
            string statusMessage = string.Empty;
            try
            {
                // Exceptions thrown inside the elevated delegate reach the catch below, which
                // turns them into the status text.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                { 
                    // The web application URL comes from the "URL" app setting; without it the
                    // conversion cannot start.
                    string sURL = ConfigurationManager.AppSettings["URL"];
                    if (string.IsNullOrEmpty(sURL))
                    {
                        throw new Exception("You need to configure the URL setting first in file xcUtilities.exe.config");
                    }

                    SPWebApplication webApp = SPWebApplication.Lookup(new Uri(sURL));
                    if (webApp == null)
                    {
                        throw new Exception(string.Format("ControlPoint WebApp couldn't be find in the URL '{0}'", sURL));
                    }

                    string siteToLookFor = "ControlPoint Configuration Site";
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "looking for '" + siteToLookFor + "'", Traverse.TraverseTimingSwitch);

                    // Every site in the web application is checked, and each is disposed in
                    // finally, whether it matched or not.
                    foreach (SPSite site in webApp.Sites)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, site.Url, Traverse.TraverseTimingSwitch);
                        try
                        {
                            // A site counts as the configuration site when its root web title
                            // matches exactly.
                            if (site.RootWeb.Title == CP_CONFIG_SITE_NAME)
                            {
                                configSettingList = ConfigSetMethods.GetConfigList(site.RootWeb, CP_CONFIG_SETTINGS_LIST_NAME);
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "ConfigSettingList=" + configSettingList, Traverse.TraverseTimingSwitch);

                                if (configSettingList != null)
                                {
                                    ConvertTextFieldToMultiline(site.RootWeb, configSettingList, CP_CONFIG_SETTINGS_LIST_VALUE_FIELD_NAME, CP_CONFIG_SETTINGS_LIST_VIEW_FIELD_NAME, CP_CONFIG_SETTINGS_LIST_RENAMED_VALUE_FIELD_NAME, "TEMP_VALUE_FIELD", "BACKUP_VALUE_FIELD", ref statusMessage);
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Converted 'Parameter Value' column to multiline type has finish with output '{0}'", statusMessage), Traverse.TraverseTimingSwitch);

                                    // An "already converted" message is non-empty too, so a second
                                    // run stops after the value column and skips the description
                                    // column and the reordering.
                                    if (string.IsNullOrEmpty(statusMessage))
                                    {
                                        ConvertTextFieldToMultiline(site.RootWeb, configSettingList, CP_CONFIG_SETTINGS_LIST_DESCRIPTION_FIELD_NAME, CP_CONFIG_SETTINGS_LIST_DESCRIPTION_FIELD_NAME, CP_CONFIG_SETTINGS_LIST_RENAMED_DESCRIPTION_FIELD_NAME, "TEMP_DESCRIPTION_FIELD", "BACKUP_DESCRIPTION_FIELD", ref statusMessage);
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Converted 'Description' column to multiline type has finish with output '{0}'", statusMessage), Traverse.TraverseTimingSwitch);
                                    }

                                    if (string.IsNullOrEmpty(statusMessage))
                                    {
                                        RearrangeDefaultViewFields(site.RootWeb, configSettingList);
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Rearranged Columns", Traverse.TraverseTimingSwitch);
                                    }

                                    setStatus(statusMessage);
                                    // statusMessage is captured by the delegate, so this
                                    // assignment is also what the setStatus after the elevated
                                    // block shows when the conversion left no message.
                                    if (string.IsNullOrEmpty(statusMessage))
                                    {
                                        statusMessage = "ControlPoint Settings list has been successfully updated.";
                                    }
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("End multiline conversion with message:'{0}'", statusMessage), Traverse.TraverseTimingSwitch);
                                    // Returning ends the delegate, so no further sites are scanned
                                    // once a configuration site with the list has been handled.
                                    return;
                                }
                            }
                        }
                        finally
                        {
                            if (site != null)
                            {
                                site.Dispose();
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                statusMessage = ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("ExceptionRaised changing to multiline\n{0}\n{1}", ex.Message, ex.StackTrace), Traverse.TraverseTimingSwitch);
            }

            // Shows the success text, the conversion's message, or the exception text. When no
            // configuration site was found, the label shows only the timestamp.
            setStatus(statusMessage);
        }

        /// <summary>
        /// Walks every site of every web application of every web service in the local farm, with
        /// elevated privileges, and removes the policy event receivers from each site's webs and
        /// visible lists.
        /// </summary>
        private void btnPolicyRun_Click(object sender, EventArgs e)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                setStatus("Processing...");
                var sb = new StringBuilder();

                foreach (SPService service in SPFarm.Local.Services)
                {
                    if (service is SPWebService)
                    {

                        foreach (SPWebApplication webapp in ((SPWebService)service).WebApplications)
                        {
                            foreach (SPSite site in webapp.Sites)
                            {
                                try
                                {
                                    // TraverseSPWeb starts from this web and descends through its
                                    // subwebs; the web is disposed by using.
                                    using (SPWeb web = site.OpenWeb())
                                    {
                                        TraverseSPWeb(web);
                                    }
                                }
                                catch (Exception err)
                                {
                                    try
                                    {
                                        // Each site's error is written to the trace log with event
                                        // id 1195, and logging failures are ignored so the walk
                                        // goes on.
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Unregistering Policy Error Happend At : " + site.Url + " Error:" + err.ToString(), SchedulingSwitch, 1195);
                                    }
                                    catch { }
                                    // Only the first error's text goes into the final dialog;
                                    // later errors are only logged.
                                    if (sb.Length == 0)
                                        sb.Append("You might need to run xcUtilities application under ControlPoint service account to remove ControlPoint policies. xcUtilities can be found at " + System.Windows.Forms.Application.ExecutablePath + ". Error Happened At : Site URL:" + site.Url + " - Error: " + err.ToString());
                                }
                                finally
                                {
                                    site.Dispose();
                                }
                            }
                        }
                    }
                }
                if (sb.Length > 0)
                {
                    MessageBox.Show(sb.ToString(), "ControlPoint Utility: Completed with errors");
                    setStatus("Process is failed.");
                }
                else
                {
                    setStatus("Process is completed.");

                }
            }
            );
        }

        /// <summary>
        /// Removes matching receivers from the web and from each list that is not hidden, then
        /// recurses into subwebs and disposes each one after its subtree is done.
        /// </summary>
        private void TraverseSPWeb(SPWeb web)
        {
            web.AllowUnsafeUpdates = true;
            UnregisterEvents(web.EventReceivers);
            for (int i = 0; i < web.Lists.Count; i++)
            {
                if (!web.Lists[i].Hidden)
                    UnregisterEvents(web.Lists[i].EventReceivers);
            }
            web.AllowUnsafeUpdates = false;

            foreach (SPWeb subweb in web.Webs)
            {
                TraverseSPWeb(subweb);
                subweb.Dispose();
            }
        }

        /// <summary>
        /// Walks the collection from the end, so deleting an entry does not shift the entries still
        /// to be checked. Fifteen class names are matched: ten current names and five OLD_ names.
        /// </summary>
        private void UnregisterEvents(SPEventReceiverDefinitionCollection eventReceivers)
        {
            for (int j = eventReceivers.Count - 1; j >= 0; j--)
            {
                if (eventReceivers[j].Class == CLASS_NAME_WEB_RECEIVER
                    || eventReceivers[j].Class == CLASS_NAME_LIST_RECEIVER
                    || eventReceivers[j].Class == CLASS_NAME_ITEM_RECEIVER
                    || eventReceivers[j].Class == CLASS_NAME_LIST_RECEIVER_CONTENT_INSERTION
                    || eventReceivers[j].Class == CLASS_NAME_LIST_RECEIVER_ITEM_DELETION
                    || eventReceivers[j].Class == OLD_CLASS_NAME_WEB_RECEIVER
                    || eventReceivers[j].Class == OLD_CLASS_NAME_LIST_RECEIVER
                    || eventReceivers[j].Class == OLD_CLASS_NAME_ITEM_RECEIVER
                    || eventReceivers[j].Class == OLD_CLASS_NAME_LIST_RECEIVER_CONTENT_INSERTION
                    || eventReceivers[j].Class == OLD_CLASS_NAME_LIST_RECEIVER_ITEM_DELETION
                    || eventReceivers[j].Class == CLASS_NAME_LIST_RECEIVER_LIST_CREATION
                    || eventReceivers[j].Class == CLASS_NAME_LIST_RECEIVER_LIST_DELETION
                    || eventReceivers[j].Class == CLASS_NAME_LIST_RECEIVER_LIST_ADDED 
                    || eventReceivers[j].Class == CLASS_NAME_ITEM_RECEIVER_UPLOAD_LIMIT
                    || eventReceivers[j].Class == CLASS_NAME_ITEM_RECEIVER_EXTENSION_LIMIT)
                {
                    eventReceivers[j].Delete();
                }
            }
        }

        /// <summary>
        /// Exits the whole application, not just this operation.
        /// </summary>
        private void btnPolicyCancel_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        /// <summary>
        /// Opens the export/import form without blocking this one.
        /// </summary>
        private void exportImportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportImport.ExportImport ex = new ExportImport.ExportImport();
            ex.Show();
        }

        /// <summary>
        /// When OneDrive Sites is checked, asks for tenant credentials, gathers the OneDrive URLs,
        /// and makes the user typed in UserToAddTB a site admin on each. The first failure stops
        /// the loop, and its message goes to the status label.
        /// </summary>
        private void btnAutoAddUsers_Click(object sender, EventArgs e)
        {
            if (OneDriveCB.Checked)
            {
                using (AuthTenant ath = new AuthTenant())
                {
                    ath.ShowDialog();
                    if (ath.DialogResult == DialogResult.OK)
                    {
                        try
                        {
                            var oneDriveUrls = GetOneDrives(ath.TenantUser, ath.TenantPassword);
                            foreach (var url in oneDriveUrls)
                            {
                                SetOneDrivePermission(url, UserToAddTB.Text, ath.TenantUser, ath.TenantPassword);
                            }
                            setStatus("User added successfully");
                        }
                        catch (Exception ex)
                        {
                            setStatus("User added unsuccessfully. Error: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Connects to the tenant admin URL from the HOSTEDCENTRALURL app setting with the given
        /// credentials and marks the user as site admin of one OneDrive URL. Each URL gets its own
        /// context and two round trips.
        /// </summary>
        private void SetOneDrivePermission(string oneDriveUrl, string user, string tenantUser, string tenantPassword)
        {
            var url = CoreCommon.getAppSettings("HOSTEDCENTRALURL");

            using (Microsoft.SharePoint.Client.ClientContext context = new Microsoft.SharePoint.Client.ClientContext(url))
            {
                // SharePointOnlineCredentials takes a SecureString, so the password is copied into
                // one character by character.
                var pass = new SecureString();
                foreach (char c in tenantPassword)
                    pass.AppendChar(c);

                context.Credentials = new Microsoft.SharePoint.Client.SharePointOnlineCredentials(tenantUser, pass);

                Tenant tenant = new Tenant(context);
                context.Load(tenant);
                context.ExecuteQuery();

                tenant.SetSiteAdmin(oneDriveUrl, user, true);
                context.ExecuteQuery();
            }
        }

        private List<string> GetOneDrives(string user, string pass)
        {
            var OneDriveUrls = new List<string>();
            var url = CoreCommon.getAppSettings("HOSTEDCENTRALURL").Replace("-admin.sharepoint.com", "-my.sharepoint.com/");
            var securePassword = new SecureString();
            foreach (char c in pass)
                securePassword.AppendChar(c);

            Microsoft.SharePoint.Client.SharePointOnlineCredentials cred = new Microsoft.SharePoint.Client.SharePointOnlineCredentials(user, securePassword);

            using (Microsoft.SharePoint.Client.ClientContext ctx = new Microsoft.SharePoint.Client.ClientContext(url))
            {
                ctx.Credentials = cred;
                // The web is loaded before its SiteUsers, one ExecuteQuery each, so the user
                // collection is filled before the loop reads it.
                ctx.Load(ctx.Web);
                ctx.ExecuteQuery();
                ctx.Load(ctx.Web.SiteUsers);
                ctx.ExecuteQuery();

                foreach (Microsoft.SharePoint.Client.User userSite in ctx.Web.SiteUsers)
                {
                    try
                    {
                        PeopleManager peopleManager = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(ctx);
                        // One profile query is sent per user. Users whose profile lookup fails are
                        // skipped and add no URL.
                        PersonProperties personProperties = peopleManager.GetPropertiesFor(userSite.LoginName);
                        ctx.Load(personProperties, p => p.PersonalUrl);
                        ctx.ExecuteQuery();
                        OneDriveUrls.Add(personProperties.PersonalUrl);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return OneDriveUrls;
        }

        /// <summary>
        /// Hands setStatus to the operation as a callback, so the operation's progress messages
        /// appear in the status label.
        /// </summary>
        private void UpdateLibraryListButton_Click(object sender, EventArgs e)
        {
            setStatus("Process  is started");
            var operation = new UpdatePolicyListIdsOperation(setStatus);
            operation.ExecuteOperation();
        }

        private void groupBox7_Enter(object sender, EventArgs e)
        {

        }


    }
}
