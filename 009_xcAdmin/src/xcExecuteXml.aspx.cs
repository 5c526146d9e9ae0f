/*
 * Runs an operation described in XML, taken from one of three sources: a path typed into the copy
 * panel, an uploaded file, or a file or list item named in the query string, which also clicks Run
 * automatically on first load. Page_Load wires the master page's buttons, timer and schedule
 * events on every request. ValidateXml picks a validator by which panel is visible, and the
 * validators fill OperationXml and OperationDoc for btnRun_Click or the scheduling handler to use
 * in the same request. A run either hands a path to XmlActions.Run, passes non-report jobs to the
 * master's RunGeneric, or starts an async report job that TimerMaster_Tick polls until the report
 * viewer can be shown.
 */
namespace xcAdmin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using xcAdmin.Logic;
    using galsaRio.Logic;
    using Belvovan.CommonCore;
    using System.Xml;
    using System.Xml.Linq;
    using System.IO;
    using System.Web.UI.WebControls;
    using Belvovan.Lib;
    using Telerik.Web.UI;
    using Belvovan.AdminBridge.Logic.Bridge;
    /// <summary>
    /// Executes XML page
    /// </summary>
    public partial class xcExecuteXml : xcPage
    {
        /// <summary>
        /// The operation document
        /// </summary>
        XmlDocument OperationDoc;

        /// <summary>
        /// Gets current master page
        /// </summary>
        protected xcAdminActions myMaster
        {
            // The cast throws if the page is hosted by a different master page type, and every
            // button property below goes through it.
            get { return (xcAdminActions)this.Master; }
        }
        /// <summary>
        /// Page_Load hides this button on first load; btnRun_Click shows it only while an async
        /// report job is running.
        /// </summary>
        protected xcButton btnCancel
        {
            get { return myMaster.btnCancel; }
        }

        /// <summary>
        /// Gets the run button from master page.
        /// </summary>
        protected xcButton btnRun
        {
            get { return myMaster.btnRun; }
        }

        /// <summary>
        /// Gets the Reset button from master page.
        /// </summary>
        protected xcButton btnReset
        {
            get { return myMaster.btnReset; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether flag for controls deserialization
        /// </summary>
        public bool ControlsDeserialized
        {
            // Seeds false into ViewState the first time it is read, so the bool cast below never
            // meets null.
            get
            {
                if (ViewState["ControlsDeserialized"] == null)
                    ViewState["ControlsDeserialized"] = false;

                return (bool)ViewState["ControlsDeserialized"];
            }
            set
            {
                ViewState["ControlsDeserialized"] = value;
            }
        }

        /// <summary>
        /// Gets or sets operation XML
        /// </summary>
        public string OperationXml
        {
            // Kept in the Properties bag under its own name; the string cast accepts null, so an
            // unset entry reads as null and the validators test it with IsNullOrEmpty.
            get { return (string)Properties["OperationXml"]; }
            set { Properties["OperationXml"] = value; }
        }

        /// <summary>
        /// Gets or sets the XML file URL.
        /// </summary>
        /// <value>The XML file URL.</value>
        public string XmlFileUrl
        {
            // Set from the XMLFILEURL query value on first load; ValidateParamXMLFile resolves it
            // relative to the App_Data folder.
            get { return (string)Properties["XmlFileUrl"]; }
            set { Properties["XmlFileUrl"] = value; }
        }

        /// <summary>
        /// Gets or sets name of the XML list.
        /// </summary>
        /// <value>The name of the XML list.</value>
        public string XmlListName
        {
            // Together with XmlFileName, selects the list item that ValidateParamXMLFile fetches
            // through SPAccess.
            get { return (string)Properties["XmlListName"]; }
            set { Properties["XmlListName"] = value; }
        }

        /// <summary>
        /// Gets or sets name of the XML file.
        /// </summary>
        /// <value>The name of the XML file.</value>
        public string XmlFileName
        {
            get { return (string)Properties["XmlFileName"]; }
            set { Properties["XmlFileName"] = value; }
        }

        /// <summary>
        /// Gets or sets the RPT obj.
        /// </summary>
        /// <value>The RPT obj.</value>
        private xcReportData rptObj
        {
            // Non-null only after btnRun_Click has started a report job; TimerMaster_Tick passes
            // its null state to TimerChecks and only builds a viewer URL when it is set.
            get { return (xcReportData)Properties["rptObj"]; }
            set { Properties["rptObj"] = value; }
        }

        /// <summary>
        /// Handles the Load event of the Page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            /* Adding click event here aswell as xcMaster, to gain control over run process */
            btnRun.Click += new EventHandler(btnRun_Click);
            // Handlers are attached on every request, postbacks included, because Web Forms does
            // not keep event wiring between requests.
            btnReset.Click += new EventHandler(btnReset_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // First-request setup only; on postbacks the query-string values come back from
            // Properties instead.
            if (!IsPostBack)
            {
                btnCancel.Visible = false;
                myMaster.SetTitle(xcAdminResources.ExecuteXMLInstructions);
                MenuCommon.PageLoad(this, false);
                myMaster.HelpLink = Resources.Help.ExecuteXml;
                myMaster.showSelection = false;
                phCopyXML.Visible = false;
                CopyXML.Visible = false;
                myMaster.jobSchedule.ParentActionMode = "Report";
                myMaster.canCancel = true;
                // The query values are read once here, and their presence decides whether the page
                // runs by itself.
                XmlFileUrl = galsaRio.Logic.CoreCommon.xc2string(Request.QueryString["XMLFILEURL"]);
                XmlListName = galsaRio.Logic.CoreCommon.xc2string(Request.QueryString["XMLLISTNAME"]);
                XmlFileName = galsaRio.Logic.CoreCommon.xc2string(Request.QueryString["XMLFILENAME"]);
                bool autoRun = false;
                // A file URL or a list name each turns on autoRun; a file name alone does not.
                if (!string.IsNullOrEmpty(XmlFileUrl))
                {
                    autoRun = true;
                }
                if (!string.IsNullOrEmpty(XmlListName))
                {
                    autoRun = true;
                }
                // Hiding the upload panel here, with the copy panel already hidden, is what later
                // sends ValidateXml to ValidateParamXMLFile.
                phUploadControl.Visible = !autoRun;
                if (autoRun)
                {
                    myMaster.showParameters = false;
                    // On click, the browser shows a loading status and blanks ReportFrame before
                    // the postback.
                    btnRun.OnClientClick = "SetStatusEx('" + xcAdminResources.LOADINGREPORTDATA + "');document.getElementById('ReportFrame').src='';";
                    string popscr = "$get('" + btnRun.ClientID + "').click();";
                    // The startup script clicks Run once the page has rendered, so the automatic
                    // run arrives as a normal postback with all handlers wired.
                    System.Web.UI.ScriptManager.RegisterStartupScript(btnRun, typeof(Belvovan.Lib.xcButton), "runreportniw", popscr, true);

                }
                // Scheduling is offered only in upload mode, not for query-string runs.
                myMaster.isSchedulingAvailable = phUploadControl.Visible;
            }
            // Master-page events are wired on every request, like the button handlers above.
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.scheduleControl.getParmsXML += new ScheduleMaint.getParmsDelegate(scheduleControl_ValidateParameters);
            myMaster.TimerMaster.Tick += new EventHandler<EventArgs>(TimerMaster_Tick);
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancels the job on the master, then clears the upload control and refreshes the
            // buttons' update panel so the change reaches the browser.
            myMaster.CancelJob();
            upload.ClearAll(btnRun);
            myMaster.updButtons.Update();
        }

        /// <summary>
        /// Handles the Tick event of the TimerMaster control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void TimerMaster_Tick(object sender, EventArgs e)
        {
            bool itsNew = false;
            // Proceeds only when TimerChecks returns true and reports itsNew as false; rptObj ==
            // null tells it whether a report job is pending.
            if (myMaster.TimerChecks(rptObj == null, out itsNew) == true && itsNew == false)
            {
                upload.ClearAll(btnRun);
                if (rptObj != null)
                {
                    // When the report has no data sets, returns without opening the viewer.
                    if (!rptObj.isThereDataSets())
                    {
                        return;
                    }
                    string src = "xcTelerikReportVwr.aspx";
                    // The report data travels to the viewer page inside its URL, built by
                    // PassObjectInURL.
                    src = MenuCommon.PassObjectInURL(rptObj, src);
                    myMaster.ToggleReport(src, true);
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btnReset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void btnReset_Click(object sender, EventArgs e)
        {
            // Clears the status, the typed path and the viewer; this is also how btnRun_Click's
            // catch block puts the page back after an error.
            myMaster.SetStatus("");
            txtXmlPath.Text = "";
            string src = "xcTelerikReportVwr.aspx";

            // The viewer path is prefixed with the layouts location, and ToggleReport with false
            // hides the report.
            src = galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + src;
            myMaster.ToggleReport(src, false);

            upload.ClearAll();


            // Stops the timer so TimerMaster_Tick no longer polls, and shows Run again, which
            // earlier steps may have hidden.
            myMaster.TimerMaster.Enabled = false;
            btnRun.Visible = true;
            myMaster.jobSchedule.ParentActionMode = "Report";

        }

        /// <summary>
        /// Jobs the schedule_ after load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Restores the saved parameters only on the first load of a schedule being updated;
            // the ViewState flag keeps this from running a second time.
            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update" && !ControlsDeserialized)
            {
                string parmXML = myMaster.jobSchedule.parmXML;
                ControlsDeserialized = true;
            
                // The saved parmXML is placed back into the path box, the same value
                // scheduleControl_ValidateParameters stores for typed paths.
                txtXmlPath.Text = parmXML;

            }
        }



        /// <summary>
        /// Selections the after load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Selection_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Repeats the Page_Load rule that scheduling is available only when the upload
                // panel is shown.
                myMaster.isSchedulingAvailable = phUploadControl.Visible;
                myMaster.btnXml.Visible = false;
            }
        }

        /// <summary>
        /// Scheules the Job
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="xcAdmin.Logic.scheduleEventArgs"/> instance containing the event data.</param>
        void scheduleControl_ValidateParameters(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
           
            // ValidateXml runs first because, in upload mode, it is what loads OperationDoc for
            // the branch below.
            if (ValidateXml())
            {
                if (txtXmlPath.Text != "")
                {
                    // For a typed path, the current selection and the path itself are stored, with
                    // job code ExecuteXml in Action mode.
                    myMaster.scheduleControl.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
                    myMaster.scheduleControl.parmXML = txtXmlPath.Text;
                    myMaster.jobSchedule.ParentActionMode = "Action";
                    myMaster.jobSchedule.sJobCode = "ExecuteXml";
                }
                else if (!string.IsNullOrEmpty(upload.FileName))
                {
                    // For an upload, the job contract parsed from OperationDoc supplies the
                    // parameters, job type, job code and scope.
                    xcJobDataContract jL = Belvovan.AdminBridge.Logic.Bridge.xcScheduleA.DeSerializeOperationFromXML(OperationDoc);
                    myMaster.scheduleControl.parmXML = jL.sParmXml;
                    myMaster.jobSchedule.ParentActionMode = jL.sJobType;
                    myMaster.jobSchedule.sJobCode = jL.sJobCode;
                    myMaster.scheduleControl.selectionXML = jL.sJobScopeXml;
                }
                // Reached after successful validation even when neither branch ran, for example
                // with an empty path and no uploaded file name.
                e.isGood = true;
                return;
            }
            e.isGood = false;

        }


        /// <summary>
        /// Validates the XML.
        /// </summary>
        /// <returns></returns>
        protected bool ValidateXml()
        {
            try
            {
                // Order of precedence: copy panel, then upload panel, otherwise the query-string
                // source when both panels are hidden.
                if (phCopyXML.Visible)
                {
                    return ValidateCopyXML();
                }
                else if (phUploadControl.Visible)
                {
                    return ValidateUploadXMLFile();
                }
                else if (!phCopyXML.Visible && !phUploadControl.Visible)
                {
                    return ValidateParamXMLFile();
                }

            }
            catch (Exception ex)
            {
                // Any exception thrown by a validator, such as a missing file or a prohibited DTD,
                // becomes a message and a false result.
                ShowMessage(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the copy XML.
        /// </summary>
        /// <returns></returns>
        protected bool ValidateCopyXML()
        {
            if (string.IsNullOrEmpty(txtXmlPath.Text))
            {
                ShowMessage(xcAdminResources.NotaValidPath);
                return false;
            }
            else
            {
                // The extension test trims and lowercases first, so " Job.XML " passes.
                if (txtXmlPath.Text.Trim().ToLower().EndsWith(".xml") != true)
                {
                    ShowMessage(xcAdminResources.NoTask);
                    return false;
                }
                //Check whether the file has proper action or not
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
                XDocument actionDoc;
                // The text is opened as a path or URI; with DtdProcessing.Prohibit, any DTD in the
                // document makes the reader throw, and ValidateXml catches that.
                using (XmlReader reader = XmlReader.Create(txtXmlPath.Text, readerSettings))
                {
                    actionDoc = XDocument.Load(reader);
                }
                // Only the text of the first Action element, in document order, is used.
                IEnumerable<XElement> Actions =  from c in actionDoc.Descendants("Action") select c;
                string actionType = "";
                foreach (XElement descendant in Actions)
                {
                    actionType = descendant.Value;
                    break; 
                }
                // Empty when there is no Action element or its text is empty.
                if (string.IsNullOrEmpty(actionType))
                {
                    ShowMessage(xcAdminResources.ActionType + " " + actionType + xcAdminResources.IsNotSupported);
                    return false;
                }

                Dictionary<string, Type> ActionDictionary = XmlActions.GetActionDictionary();
                Type ActionType = null;
                try
                {
                    // An action name missing from the dictionary throws KeyNotFoundException,
                    // which is reported with the same unsupported-action message.
                    ActionType = ActionDictionary[actionType];
                }
                catch (Exception)
                {
                    ShowMessage(xcAdminResources.ActionType + " " + actionType + xcAdminResources.IsNotSupported);
                    return false;
                }
                // A name that is present but mapped to null is rejected as well.
                if (ActionType == null)
                {
                    ShowMessage(xcAdminResources.ActionType + " " + actionType + xcAdminResources.IsNotSupported);
                    return false;
                }
              
                
                
            }
            return true;
        }

        /// <summary>
        /// Validates the upload XML file.
        /// </summary>
        /// <returns></returns>
        protected bool ValidateUploadXMLFile()
        {
            if (string.IsNullOrEmpty(upload.FileName))
            {
                ShowMessage(xcAdminResources.NotaValidPath);
                return false;
            }
            else
            {
                // Rewinds to the start so the whole upload is read even if the stream was read
                // earlier in the request.
                StreamReader sr = new StreamReader(upload.UploadedStream);
                sr.BaseStream.Position = 0;
                OperationXml = sr.ReadToEnd();

                if (string.IsNullOrEmpty(OperationXml))
                {
                    ShowMessage(xcAdminResources.NoTask);
                    return false;
                }
                else
                {
                    OperationDoc = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities.
                    OperationDoc.XmlResolver = null;
                    try
                    {
                        OperationDoc.LoadXml(OperationXml);
                    }
                    catch (Exception ex)
                    {
                        // When the DEVENV app setting is TRUE, the full exception text is shown;
                        // otherwise only a generic structure message.
                        if (Belvovan.Lib.LibCommon.getAppSettings("DEVENV").Trim().ToUpper() == "TRUE")
                        {
                            ShowMessage(ex.ToString());
                        }
                        else
                        {
                            ShowMessage(xcAdminResources.INVALIDFILESTRUCTURE);
                        }
                        return false;
                    }
                }

            }
            return true;

        }

        /// <summary>
        /// Validates the param XML file.
        /// </summary>
        /// <returns></returns>
        protected bool ValidateParamXMLFile()
        {
            // Rejects only one case: no URL, a list name, and no file name, for example list
            // "Jobs" with the file name empty. Every other combination goes on.
            if (string.IsNullOrEmpty(XmlFileUrl) && !string.IsNullOrEmpty(XmlListName) && string.IsNullOrEmpty(XmlFileName))
            {
                ShowMessage(xcAdminResources.NoTask);
                return false;
            }
            else
            {
                OperationDoc = new XmlDocument();
                OperationDoc.XmlResolver = null;
                // Cleared first so values from an earlier request cannot leak into this run.
                OperationXml = "";
                if (!string.IsNullOrEmpty(XmlFileUrl))
                {
                    try
                    {
                        // The file is read only from the application's App_Data folder.
                        string xmlFolder = Path.GetFullPath(galsaRio.Logic.Common.GetAppDataPath()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        string xmlPath = Path.GetFullPath(Path.Combine(xmlFolder, XmlFileUrl));
                        if (!xmlPath.StartsWith(xmlFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            myMaster.SetStatus(XmlFileUrl + " " + xcAdminResources.NotaValidPath);
                            return false;
                        }
                        StreamReader sr = new StreamReader(xmlPath);
                        OperationXml = sr.ReadToEnd();
                        // An empty file is reported the same way as a bad path.
                        if (string.IsNullOrEmpty(OperationXml))
                        {
                            myMaster.SetStatus(XmlFileUrl + " " + xcAdminResources.NotaValidPath);
                            return false;
                        }
                    }
                    catch
                    {
                        // Any read failure, such as a missing file or denied access, ends up as
                        // the same invalid-path status.
                        myMaster.SetStatus(XmlFileUrl + " " + xcAdminResources.NotaValidPath);
                        return false;
                    }
                    try
                    {
                        // Text that is not well-formed XML is reported as an invalid file
                        // structure rather than a bad path.
                        OperationDoc.LoadXml(OperationXml);
                    }
                    catch (Exception)
                    {
                        myMaster.SetStatus(XmlFileUrl + " " + xcAdminResources.INVALIDFILESTRUCTURE);
                        return false;
                    }
                }
                // When both a URL and a list name are given, the document fetched from the list
                // replaces the one loaded from the file.
                if (!string.IsNullOrEmpty(XmlListName))
                {
                    Guid configSiteGuid = galsaRio.Logic.SPAccess.GetConfigSiteGuid();
                    string status = "";
                    try
                    {
                        // A non-empty status from this call counts as failure, even when a
                        // document came back.
                        OperationDoc = galsaRio.Logic.SPAccess.GetExecuteXMLListItemXML(configSiteGuid, XmlListName, XmlFileName, out status);
                        if (!string.IsNullOrEmpty(status))
                        {
                            myMaster.SetStatus(status);
                            return false;
                        }
                        OperationXml = OperationDoc.ToString();
                    }
                    catch (Exception ex)
                    {
                        // Same DEVENV switch as in ValidateUploadXMLFile: full exception text, or
                        // a generic message.
                        if (Belvovan.Lib.LibCommon.getAppSettings("DEVENV").Trim().ToUpper() == "TRUE")
                        {
                            ShowMessage(ex.ToString());
                        }
                        else
                        {
                            ShowMessage(xcAdminResources.INVALIDFILESTRUCTURE);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private void ShowMessage(string msg)
        {
            // Every message is raised against btnRun through MenuCommon.DisplayMessages.
            MenuCommon.DisplayMessages(new string[] { msg }, btnRun, null, btnRun);
            
        }

        /// <summary>
        /// Handles the Click event of the btnRun control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            // The master's generic checks run before the XML is validated; failing either stops
            // the run silently here, since any messages come from those checks.
            if (!myMaster.GenericallyValidated)
            {
                return;
            }
            if (!ValidateXml())
            {
                return;
            }
            ActionDataHolder ret = new ActionDataHolder();
            try
            {
                // A fresh task ID for each run; report jobs use it to report progress.
                string taskID = myMaster.GetNewTaskID();

                // A typed path takes precedence over any OperationDoc loaded during validation.
                if (txtXmlPath.Text != "")
                {
                    // When Run returns true, a warning is added so GetActionStatus shows a warning
                    // status instead of plain success.
                    if (XmlActions.Run(txtXmlPath.Text, taskID) == true)
                    {
                        ret.addWarning("Warning");
                    }
                    myMaster.SetStatus(MenuCommon.GetActionStatus(ret) + " " + xcAdminResources.REPORTGEN);
                    myMaster.showRunResults();
                    // Run stays hidden until Reset shows it again.
                    btnRun.Visible = false;

                }
                else if (OperationDoc != null)
                {
                    // OperationDoc was filled by ValidateXml earlier in this same request.
                    xcJobDataContract jL = Belvovan.AdminBridge.Logic.Bridge.xcScheduleA.DeSerializeOperationFromXML(OperationDoc);
                    var op = galsaRio.Logic.ProtoActions.GetOperation(jL.sJobCode);
                    // NOMF is true when the job code is unknown or the operation carries the NOMF
                    // exclusion.
                    bool NOMF = op == null || op.HasExclusion("NOMF");

                    // A job with an empty type does nothing further.
                    if (!string.IsNullOrEmpty(jL.sJobType))
                    {
                        var selection = xcSchedule.DeserializeSelection(jL.sJobScopeXml);
                        int oldKount = selection.Count;
                        // Only a non-empty selection is filtered; for example, 5 items of which 3
                        // suit the operation leaves 3, and the scope XML is rewritten. 0 left
                        // stops with an error.
                        if (oldKount > 0)
                        {
                            selection = Belvovan.Core.Logic.Selection.SelectionCommon.FilterSelection4Operation(selection, jL.sJobCode);
                            if (selection.Count == 0)
                            {
                                MenuCommon.ShowError(btnRun, xcAdminResources.NOVALIDSELECTION, myMaster.updButtons);
                                return;
                            }
                            if (oldKount != selection.Count)
                            {
                                jL.sJobScopeXml = xcSchedule.SerializeSelection(selection); // original user selection shrank 
                            }
                        }
                        // if it's another action path
                        if (jL.sJobType != "Report")
                        {
                            // Clears rptObj so TimerMaster_Tick does not open a report for a
                            // non-report job.
                            rptObj = null;
                            myMaster.NOMF = NOMF;
                            galsaRio.Logic.ProtoActions.AdjustParameters(jL);
                            myMaster.RunGeneric(jL);
                        }
                        else // it's reports, they are not so generic
                        {
                            // Report jobs under NOMF refuse selections that span more than one
                            // farm.
                            if (NOMF && galsaRio.Logic.Common.IsMultiFarmOperation(selection))
                            {
                                MenuCommon.ShowError(btnRun, xcAdminResources.NoMultiFarmSelection, myMaster.updButtons);
                                return;
                            }
                            // The report object keeps the job so that TimerMaster_Tick can later
                            // pass it to the viewer.
                            rptObj = new xcReportData();
                            rptObj.PopulateReportFromJobUI(jL);
                            rptObj.job4Async = jL;
                            rptObj.job4Async.sReportFormat = "DataSet"; //not a real report format actually
                            rptObj.job4Async.TaskID = taskID;

                            // While the job runs, Cancel is shown and Reset and Run are hidden;
                            // the timer starts so TimerMaster_Tick polls for the result.
                            myMaster.btnCancel.Visible = true;
                            myMaster.btnReset.Visible = false;
                            btnRun.Visible = false;
                            new galsaRio.Logic.ProgressMonitor().SetStatus(taskID, xcAdminResources.Processing1);
                            myMaster.TimerMaster.Enabled = true;
                            // The async job starts only after the status and timer are set up.
                            cpPresenter.Services.xcScheduleProto.CallProcessJob(rptObj.job4Async, true);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Resets the page first, because reset clears the status; the exception text set
                // afterwards then stays visible.
                btnReset_Click(null, null);
                myMaster.SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }

        }
    }
}
