/*
 * Prepares and runs the activity-by-profile Telerik report, either at once or as a scheduled job.
 * Page_Load wires the master page, selection and scheduler events, and on first load it reads
 * query-string flags for run-now, tree mode and mandatory subsites. Jobscheduler_AfterLoad raises
 * LoadProfileProperties so the presenter fills ProfileProperties, then binds the property
 * drop-down and either applies defaults or restores a saved schedule. Both running and scheduling
 * call DetermineReportNameFromSelection and then ProcessActivityByProfileReport, which rebuild the
 * shared rptObj parameter hashtable. ValidateForm then writes the form values into that hashtable
 * and any errors into sMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.Lib;
using xcAdmin.Logic;
using cpPresenter.IView;
using cpPresenter.Presenter;
using Telerik.Web.UI;
using galsaRio.Logic;

namespace xcAdmin
{
    public class xcActivityByProfile : xcReportPage, IProfilePropertiesView, xcIView
    {
        /// <summary>
        /// Profile properties sorted by DisplayName, filled only by the ProfileProperties setter
        /// when it gets a non-empty dictionary. BindData uses it as the drop-down source, and it is
        /// not kept across requests.
        /// </summary>
        private List<UserProfileProperty> orderedListProps;

        /// <summary>
        /// Yesterday, worked out when the page object is created, and used as the default end date.
        /// </summary>
        private DateTime dtDefaultEnd = DateTime.Today.AddDays(-1);
        /// <summary>
        /// Created in OnInit with this page as its view, then initialised with the session id in
        /// Page_Load on every request.
        /// </summary>
        private xcManageUserProfiles ctrl;

        protected UpdatePanel upCriteria;
        protected xcLabel lblStartDate;
        protected xcLabel lblEndDate;
        protected xcDatePicker dtStartDate;
        protected xcDatePicker dtEndDate;
        protected xcLabel XcLabelRangeDate;
        protected xcLabel lblProfile;
        protected xcDropDownList XcDropDownList1;
        protected xcCheckBox cboxExapand;
        protected xcLabel lblExpand;

        protected void btnReset_Click(object sender, EventArgs e)
        {
            //clears message table
            SetInitialParamenters(true);
            myMaster.SetStatus("");
            // Hides any report output left from an earlier run.
            myMaster.ToggleReport("", false);
        }
        protected override void btnRun_Click(object sender, EventArgs e)
        {
            // Must run first because ProcessActivityByProfileReport reads the reportName and
            // reportFileName fields it sets.
            this.DetermineReportNameFromSelection();
            this.ProcessActivityByProfileReport(reportName, reportFileName);
            ExecuteReport();

        }

        //sets hash table parameters for activity report
        protected void ProcessActivityByProfileReport(string rname, string rptFileName)
        {
            // The culture is taken from the request thread so report text and formatting follow
            // the current user's culture.
            rptObj.sCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            rptObj.resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            // Drops parameters left from an earlier run before the report definition is read
            // again.
            rptObj.xcParms.Clear();
            rptObj.reportName = rname;
            rptObj.reportFileName = rptFileName;

            System.Xml.Linq.XDocument dxDataSets;
            System.Xml.Linq.XDocument dxParms;
            System.Xml.Linq.XDocument dxViews;
            // The out argument replaces the local rptFileName, while the call on the next line
            // uses the reportFileName field with ".trdx" removed, so "xcrActivityByProfile.trdx"
            // becomes "xcrActivityByProfile".
            xcReportData.ReadTelerikReportFiles(rptFileName, out rptFileName, out dxDataSets, out dxParms, out dxViews);
            rptObj.identifyTelerikDataSets(dxDataSets);
            rptObj.readTelerikReportParameters(dxDataSets, dxParms, dxViews, reportFileName.Replace(".trdx", ""), reportName);

            rptObj.sDTKey = this.SessionId;
            // A non-empty toScope marks the job as eligible for multi-report scheduling.
            if (!String.IsNullOrEmpty(rptObj.toScope))
            {
                myMaster.jobSchedule.multiReportEligible = true;
            }

            // New schedules take parameter values from the query string, while editing an existing
            // schedule takes them from its saved XML.
            if (myMaster.jobSchedule.FormMaintMode != "Update")
            {
                rptObj.htParmValues = rptObj.LoadQueryString(this);
            }
            else
            {
                rptObj.htParmValues = rptObj.turnXMLParametersIntoHashtable(myMaster.jobSchedule.parmXML);

                CPOperation op = ProtoActions.GetOperation(rname);
                if (op != null)
                {
                    // The tree mode is restored from the operation level: LIST gives LIST, WEB
                    // gives USERMGMNT, and any other level gives SITE.
                    string mode = op.Level == "LIST" ? "LIST" : op.Level == "WEB" ? "USERMGMNT" : "SITE";
                    TreeBuilder1.QuickSearch.SetMode(mode);
                    TreeBuilder1.trvTB.Mode = mode;
                }
            }
            rptObj.LoadValuesFromConfig(false, true);

            // With no serialized selection the live tree selection from the master page is used,
            // otherwise the saved selection is deserialized.
            if (String.IsNullOrEmpty(sXMLSelection))
            {
                rptObj.rptSrvc.selection = myMaster.getSelection();
            }
            else
            {
                rptObj.rptSrvc.selection = xcSchedule.DeserializeSelection(sXMLSelection);
            }

            rptObj.ReconcileParmsAndHash(this, false);

            sPotentialTitle = xcAdminResources.xcrActivityByProfile_TITLE;
            myMaster.SetTitle(sPotentialTitle);
            // Set after ReconcileParmsAndHash, so the hashtable ends up holding the resource title
            // in both ReportTitle and reportTitle.
            rptObj.htParmValues["ReportTitle"] = rptObj.reportTitle = sPotentialTitle;
        }

        #region protected and private methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ctrl = new xcManageUserProfiles(this, this.UniqueID);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, including postbacks, before the controller is initialised.
            MenuCommon.PageLoad(this, false);
            ctrl.InitController(this.SessionId);
            
            if (!this.IsPostBack)
            {
                myMaster.isSchedulingAvailable = true;
                myMaster.showSelection = true;
                myMaster.showResults = true;
                myMaster.jobSchedule.ParentActionMode = PageCommand.Report.ToString();
                myMaster.jobSchedule.sJobCode = "xcrActivityByProfile";

                myMaster.scheduleControl.bBAPreventEmail = false;


                myMaster.scheduleControl.bBAPreventEmail = false;
                // Email is blocked only when the app setting reads "true" in any letter case and
                // isUserBAdmin holds, otherwise it stays false.
                if (galsaRio.Logic.CoreCommon.xc2string(LibCommon.getAppSettings("BAPreventScheduledEmail")).ToLower() == "true" && isUserBAdmin)
                { myMaster.scheduleControl.bBAPreventEmail = true; }



                // Without USEACTIVITYDBDATES the range label switches to the older resource text.
                if (!SNames.IsTrue("USEACTIVITYDBDATES"))
                    XcLabelRangeDate.Text = rptObj.GetResource("RANGE_ACTIVITY_LABEL_OLD");

                myMaster.jobSchedule.getParmsXML += this.Schedule_getParmsXML;
                myMaster.jobSchedule.AfterLoad += this.Jobscheduler_AfterLoad;
                myMaster.btnCancel.Visible = true;
                myMaster.btnReset.Visible = true;
                myMaster.btnRun.Visible = true;

                // SetMinDate reads this through ReportName, which falls back to the default name
                // when the query string has no REPORT value.
                this.Properties["ReportName"] = Request.QueryString["REPORT"];

                string runnow = CoreCommon.xc2string(Request.QueryString["RUNNOW"]);
                bool runAuto = false;
                // bool.TryParse accepts only "true" or "false" in any letter case, so RUNNOW=1 or
                // a missing value leaves runAuto false.
                bool.TryParse(runnow, out runAuto);

                if (runAuto)
                {
                    // A client startup script clicks the run button, so an automatic run takes the
                    // same postback path as a manual click.
                    string executeScript = "$get('" + btnRun.ClientID + "').click();";
                    ScriptManager.RegisterStartupScript(btnRun, typeof(xcButton), "runreportniw", executeScript, true);
                    this.RunningAutomatically = true;
                }


                XcDropDownList1.SelectedIndexChanged += ddactivivty_SelectedIndexChanged;

                string webmode = Request.QueryString["WEBING"];
                string listmode = Request.QueryString["LISTING"];
                string mode = "SITE";
                // LISTING takes precedence over WEBING: both "true" gives LIST, only WEBING gives
                // USERMGMNT, and neither gives SITE.
                if (!string.IsNullOrEmpty(listmode) && listmode.ToLower() == "true")
                    mode = "LIST"; 
                else if (!string.IsNullOrEmpty(webmode) && webmode.ToLower() == "true")
                    mode = "USERMGMNT"; 

                if (CoreCommon.xc2string(Request.QueryString["MandatorySubsites"]).ToLower() == "true")
                    myMaster.Selection.MandatorySubsites = true;

                TreeBuilder1.QuickSearch.SetMode(mode);
                TreeBuilder1.trvTB.Mode = mode;

                this.DetermineReportNameFromSelection();
                
            }
            // Title and help link are set on every request, postbacks included.
            this.Title = sPotentialTitle = xcAdminResources.xcrActivityByProfile_TITLE;
            myMaster.SetTitle(sPotentialTitle);
            myMaster.HelpLink = Resources.Help.xcActivityByProfile;

            // Handlers are attached on every request because the page object, and its event
            // subscriptions, are rebuilt for each postback.
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);
            myMaster.TimerMaster.Tick += new EventHandler<EventArgs>(TimerMaster_Tick);
            myMaster.jobSchedule.getParmsXML += this.Schedule_getParmsXML;
            myMaster.jobSchedule.AfterLoad += this.Jobscheduler_AfterLoad;
            btnRun.Click += new EventHandler(btnRun_Click);
            btnReset.Click += new EventHandler(btnReset_Click);
        }

        /// <summary>
        /// Rebuilds the parameters exactly as a run would, then validates them, so the saved job
        /// matches what running now would produce.
        /// </summary>
        protected override void Schedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            this.DetermineReportNameFromSelection();
            this.ProcessActivityByProfileReport(reportName, reportFileName);

            bool valid = ValidateForm();
            // The messages are copied whether or not validation passed, and the target array must
            // be at least as long as sMessage.
            sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);

            // The parameter and selection XML replace the saved values only when the form is
            // valid.
            if (valid)
            {
                myMaster.jobSchedule.parmXML = rptObj.turnReportHashtableIntoXML();
                myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            }
            e.isGood = true;
        }

        protected override void Jobscheduler_AfterLoad(object sender, EventArgs e)
        {
            // Profile properties must be loaded before BindData, because the ProfileProperties
            // setter fills orderedListProps, the drop-down source.
            if (!this.IsPostBack)
            {
                SetProfileProperties();
                BindData();
                if (myMaster.jobSchedule.FormMaintMode != "Update")
                {
                    SetInitialParamenters(false);
                }
            }

            // return from cancelling Edit Schedule
            if (myMaster.jobSchedule.FormMaintMode == ScheduleMaintMode.Update.ToString() && !IsPostBack)
            {
                // parmsXML is not null; fill up (load) fields with values
                rptObj.htParmValues = rptObj.turnXMLParametersIntoHashtable(myMaster.jobSchedule.parmXML);

                // The casts expect string values, as they come back from the saved XML, and
                // DateTime.Parse uses the current culture.
                dtStartDate.SelectedDate = DateTime.Parse((string)(rptObj.htParmValues["StartDate"]));
                dtEndDate.SelectedDate = DateTime.Parse((string)(rptObj.htParmValues["EndDate"]));


                // Any stored value other than "false", in any letter case, leaves the box checked,
                // for example "True".
                if (rptObj.htParmValues["isExpanded"].ToString().ToLower() == "false")
                {
                    cboxExapand.Checked = false;
                }
                else
                {
                    cboxExapand.Checked = true;
                }

                string sProperty = rptObj.htParmValues["PropertyName"].ToString();
                // A saved property that is no longer offered falls back to the first item, the
                // placeholder BindData inserts.
                if (XcDropDownList1.FindItemByValue(sProperty) != null)
                {
                    XcDropDownList1.FindItemByValue(sProperty).Selected = true;
                }
                else
                {
                    XcDropDownList1.SelectedIndex=0;
                }
            }

            // File name and job code are derived again from reportName after loading.
            this.reportFileName = reportName + ".trdx";
            myMaster.jobSchedule.sJobCode = reportName;
            
        }

        protected override void Selection_AfterLoad(object sender, EventArgs e)
        {
            base.Selection_AfterLoad(sender, e);
            // Minimum dates are applied again whenever the selection loads or changes.
            SetMinDate();
        }

        protected override void Selection_SelectionChanged(object sender, EventArgs e)
        {
            base.Selection_SelectionChanged(sender, e);

            SetMinDate();
        }

        protected void SetMinDate()
        {
            // Minimum dates are set only when USEACTIVITYDBDATES is on, MinDate has a value and
            // both pickers exist.
            if (SNames.IsTrue("USEACTIVITYDBDATES"))
            {
                if (MinDate.HasValue)
                {
                    if (dtStartDate != null && dtEndDate != null)
                    {
                        dtStartDate.MinDate = (DateTime)MinDate;
                        dtEndDate.MinDate = (DateTime)MinDate;
                    }
                }
            }
        }

        protected void ddactivivty_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refreshes the criteria panel after the property changes.
            upCriteria.Update();
        }

        protected void SetInitialParamenters(bool updatePanel)
        {
            cboxExapand.Checked = true;

            //set date

            DateTime defaultDate = DateTime.Today.AddDays(-30);
            // The start date is 30 days ago unless MinDate is later. If MinDate is 10 days ago the
            // start becomes MinDate, and if it is 60 days ago the start stays 30 days ago.
            dtStartDate.SelectedDate = (dtStartDate.MinDate < defaultDate) ? defaultDate : dtStartDate.MinDate;
            dtEndDate.SelectedDate = dtDefaultEnd;

            // Index 0 is the placeholder item inserted by BindData.
            XcDropDownList1.SelectedIndex = 0;

            // Only the reset button passes true, since during the first load the whole page
            // renders anyway.
            if (updatePanel)
            {
                upCriteria.Update();
            }

        }

        //validates hash as well user form to produce another hash for XML output
        //this hash will be passed to the database for inserting in scheduler
        protected override bool ValidateForm()
        {
            bool isValid = true;
            bool startvalid = false;
            bool endvalid = false;
            DateTime StartDate = DateTime.Today;
            DateTime EndDate = DateTime.Today;
            // The first 12 message slots are cleared, and i points to the next free slot. At most
            // three messages are added, because the mismatch check needs both dates picked while
            // the parse checks run only for unpicked ones.
            Array.Clear(sMessage, 0, 12);
            int i = 0;

            // Assumes an item is selected, which BindData and SetInitialParamenters ensure through
            // the placeholder at index 0.
            string sProperty = XcDropDownList1.SelectedItem.Value;
            string sPropertyDisplayName = XcDropDownList1.SelectedItem.Text;

            if (string.IsNullOrEmpty(sProperty))
            {
                isValid = false;
                sMessage[i] = xcAdminResources.UserProfilePropNameIsRequired;
                i++;
            }

            // input for Start of range
            if (dtStartDate.SelectedDate != null)
            {
                startvalid = true;
                StartDate = (DateTime)dtStartDate.SelectedDate;
            }

            // input for End of range
            if (dtEndDate.SelectedDate != null)
            {
                endvalid = true;
                EndDate = (DateTime)dtEndDate.SelectedDate;
            }


            // The order of dates is checked only when both pickers hold a selected date.
            if (endvalid & startvalid)
            {
                if (StartDate > EndDate)
                {
                    isValid = false;
                    sMessage[i] = xcAdminResources.StartEndMisMatch;
                    i++;
                }
            }

            // Typed text is parsed as a fallback only while the end picker is visible.
            if (dtEndDate.Visible)
            {
                // test for date just in case input was not modified thru the DatePicker.Show() dialog
                // if without that modification, the Selected* fields are null

                if (dtStartDate.SelectedDate == null)
                {
                    try
                    {
                        StartDate = DateTime.Parse(dtStartDate.DateInput.Text);
                    }
                    catch (Exception)
                    {
                        isValid = false;
                        sMessage[i] = xcAdminResources.NotStartDate;
                        i++;
                    }
                }

                if (dtEndDate.SelectedDate == null)
                {
                    try
                    {
                        EndDate = DateTime.Parse(dtEndDate.DateInput.Text);
                    }
                    catch (Exception)
                    {
                        isValid = false;
                        sMessage[i] = xcAdminResources.NotEndDate;
                        i++;
                    }
                }
            }

            // collect values for submit to scheduler sp

            rptObj.htParmValues["PropertyName"] = sProperty;

            rptObj.htParmValues["PropertyDisplayName"] = sPropertyDisplayName;

            // The dates are stored even when validation fails, and a date that is neither picked
            // nor parseable falls back to today.
            rptObj.htParmValues["StartDate"] = StartDate;
            rptObj.htParmValues["EndDate"] = EndDate;

            // Stored as a bool, which Jobscheduler_AfterLoad later reads back from the XML as
            // text.
            rptObj.htParmValues["isExpanded"] = cboxExapand.Checked;

            return isValid;
        }

        #region ReportInfo

        /// <summary>
        /// Kept in Properties, and defaults to "xcrActivityByProfile" on first access when no
        /// REPORT value was stored.
        /// </summary>
        private String ReportName
        {
            get
            {
                if (this.Properties["ReportName"] == null)
                    this.Properties["ReportName"] = "xcrActivityByProfile";

                return (string)this.Properties["ReportName"];

            }
            set { this.Properties["ReportName"] = value; }
        }

        /// <summary>
        /// Keeps reportName, the .trdx file name and the scheduler job code in step, for example
        /// "xcrActivityByProfile" and "xcrActivityByProfile.trdx".
        /// </summary>
        private void DetermineReportNameFromSelection()
        {
            reportName = ReportName;
            this.reportFileName = reportName + ".trdx";
            myMaster.jobSchedule.sJobCode = reportName;

        }

        #endregion

        // bind data sources
        private void BindData()
        {
            XcDropDownList1.DataSource = orderedListProps;
            XcDropDownList1.DataTextField = "DisplayName";
            XcDropDownList1.DataValueField = "Name";
            XcDropDownList1.DataBind();

            // Inserted after DataBind so the placeholder stays first and is not replaced by the
            // bound items.
            XcDropDownList1.Items.Insert(0, new RadComboBoxItem(xcAdminResources.Select));
        }


        //this is where the selection gets passed to the server without requiring a button click
        //by raising the eventhandler LoadProfileProperties
        private void SetProfileProperties()
        {
            // Raised only when there is a subscriber, and the presenter is expected to answer by
            // setting ProfileProperties.
            if (this.LoadProfileProperties != null)
                this.LoadProfileProperties(null, new EventArgs());
        }

        // IView Contract

        public event EventHandler LoadProfileProperties;

        /// <summary>
        /// Kept in ViewState so it survives postbacks, and the getter creates an empty dictionary
        /// on first use. The setter rebuilds orderedListProps, so display names "Region" and
        /// "Department" bind in the order Department, Region.
        /// </summary>
        public Dictionary<string, UserProfileProperty> ProfileProperties
        {
            get
            {
                if (this.ViewState["ProfileProps"] == null)
                    this.ViewState["ProfileProps"] = new Dictionary<string, UserProfileProperty>();

                return (Dictionary<string, UserProfileProperty>)this.ViewState["ProfileProps"];
            }

            set
            {
                this.ViewState["ProfileProps"] = value;

                if (((Dictionary<string, UserProfileProperty>)this.ViewState["ProfileProps"]).Count() > 0)
                {
                    orderedListProps = ProfileProperties.OrderBy(kv => kv.Value.DisplayName).Select(kv => kv.Value).ToList();
                }
            }
        }

        public List<PTTreeNode> Selection
        {
            // The live tree selection is read from the master page on each access.
            get { return myMaster.getSelection(); }
        }
        #endregion

    }
}
