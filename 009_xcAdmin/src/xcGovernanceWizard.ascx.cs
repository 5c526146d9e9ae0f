/*
 * Runs a step-by-step wizard that creates or edits a governance policy: a start step for name and
 * type, one step per topic question with child answer controls loaded from .ascx files, and a
 * review grid. Question metadata becomes QuestionAnswer objects held in ViewState dictionaries
 * that link topics, children, parent conditions and control ids. Edits wait in PendingTopicAnswers
 * and PendingChildAnswers until a topic passes validation on Next or Save. Finish serializes
 * committed answers into data contract XML, validates it, then saves the policy, its answers and
 * contracts and raises WizardCompleted. Page_Load recreates the current topic's controls on every
 * postback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Runtime.Serialization;
using System.Resources;
using System.Reflection;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations;
using Belvovan.SPAccessCore;
using Belvovan.OuterModel.Operations;
using Microsoft.Security.Application;
using BP2 = Belvovan.Core.Logic.Operations.Support;
using CO = xcAdmin.Logic.MenuCommon;
using WB = Belvovan.Lib.WebDataManager;
using galsaRio.Logic;
using xcAdmin.Logic;


namespace xcAdmin
{
    /// <summary>
    /// User control whose host page must be both an xcGovernancePolicy (cast in CheckCacheUpdated
    /// and LibraryBrowserEvent) and an xcPageProto (cast in Properties). Nearly all of its state
    /// lives in ViewState, so it survives the partial postbacks raised inside the update panels,
    /// and every handler reads that state back instead of relying on fields of the control
    /// instance.
    /// </summary>
    public class xcGovernanceWizard : UserControl
    {
        #region Controls
        /// <summary>
        /// Update panels whose Update() calls below push server-side changes back to the browser
        /// during partial postbacks; each handler refreshes only the panels whose content it
        /// changed.
        /// </summary>
        protected UpdatePanel updWizard;
        /// <summary>
        /// Three-view container switched through ActiveViewIndex with the index constants below;
        /// NavigateWizard also switches on the active view's ID, so the IDs "vwWizardPolicyStart",
        /// "vwWizardQA" and "vwWizardFinish" must stay in step with these views.
        /// </summary>
        protected xcMultiView mvWizardMain;
        protected xcView vwWizardPolicyStart;
        protected xcLabel WizTitle;
        protected UpdatePanel updPolicyAndType;
        protected xcLabel lblGovPolicy;
        protected xcTextBox txtGovPolicyName;
        protected xcLabel lblPolRequired;
        protected xcLabel lblType;
        /// <summary>
        /// Governance type choice, bound to GovTypes with Name as text and xcGovernanceTypeID as
        /// value; InitializeWizard shows it only when no type id was given, that is when a new
        /// policy is being created.
        /// </summary>
        protected RadioButtonList rbTypeQuestion;
        protected xcLabel lblGovType;
        protected xcView vwWizardQA;
        protected xcLabel lblSectionQuestion;
        /// <summary>
        /// Yes/No pair for the current topic question. Their Checked state is set by LoadDynamicQA,
        /// read by HasQuestionsBeenAnswered, and turned into a pending topic answer by
        /// dqAnswer_CheckedChanged.
        /// </summary>
        protected xcRadioButton dqAnswerYes;
        protected xcRadioButton dqAnswerNo;
        /// <summary>
        /// Receives the child question controls created by LoadDynamicQA. It is cleared at the
        /// start of every navigation and refilled on each postback, so it only ever holds the
        /// controls of one topic.
        /// </summary>
        protected PlaceHolder phDynamicControls;
        protected xcView vwWizardFinish;
        protected xcLabel lblReview;
        /// <summary>
        /// Telerik grid on the finish view; grdReview_NeedDataSource feeds it the DataSet from
        /// loadDynamicGridWithQuestionAnswers whenever it is rebound.
        /// </summary>
        protected xcGrid grdReview;
        protected UpdatePanel updSideBar;
        protected xcLabel lblSteps;
        /// <summary>
        /// Step list bound from BindQuestionsToSideBarList; its Select commands jump straight to a
        /// step through SideBarList_ItemCommand.
        /// </summary>
        protected DataList SideBarList;
        protected UpdatePanel updNavButtons;
        protected xcButton btnCancel;
        protected xcButton btnSave;
        protected xcButton btnFinish;
        protected xcButton btnBack;
        protected xcButton btnNext;
        protected xcButton btnSkip;
        #endregion

        #region Public Properties

        /// <summary>
        /// Folder prefix put in front of each question's ControlSrc before LoadControl. Example: a
        /// ControlSrc of xcDQListBoxQuestion.ascx loads the layouts path plus
        /// /UserControls/Wizard/xcDQListBoxQuestion.ascx.
        /// </summary>
        public string xcDynamicControlPath
        {
            get
            {                
                // Reading the property stores the default in ViewState, so the value is persisted
                // even if it is never set; every ViewState property below follows the same lazy
                // pattern.
                if (ViewState["xcDynamicControlPath"] == null)
                    ViewState["xcDynamicControlPath"] = galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "/UserControls/Wizard/";
                return (string)ViewState["xcDynamicControlPath"];
            }
            set
            {
                ViewState["xcDynamicControlPath"] = value;
            }
        }
        
        /// <summary>
        /// Base URL plus layouts path, used only as the prefix of the sidebar status images, to
        /// which \Images\ and a file name are appended.
        /// </summary>
        public string ControlPointUrlPath
        {
            get
            {
                if (ViewState["ControlPointUrlPath"] == null)
                    ViewState["ControlPointUrlPath"] = Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.GetCPBaseURL() + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan();
                return (string)ViewState["ControlPointUrlPath"];
            }
            set
            {
                ViewState["ControlPointUrlPath"] = value;
            }
        }

        /// <summary>
        /// Cache key handed over by a library list control through LibraryBrowserEvent and later
        /// read by CheckCacheUpdated; it stays empty until such an event arrives.
        /// </summary>
        public string cacheID
        {
            get
            {
                if (ViewState["cacheID"] == null)
                    ViewState["cacheID"] = "";
                return (string)ViewState["cacheID"];
            }
            set
            {
                ViewState["cacheID"] = value;
            }
        }

        /// <summary>
        /// Id of the dynamic control that raised the library browser event; GetCacheParameters
        /// passes it to PopulateLibraryListUserControl so the chosen folder reaches that same
        /// control.
        /// </summary>
        public string childControlId
        {
            get
            {
                if (ViewState["childControlId"] == null)
                    ViewState["childControlId"] = "";
                return (string)ViewState["childControlId"];
            }
            set
            {
                ViewState["childControlId"] = value;
            }
        }
        
        /// <summary>
        /// Raised with a flag and the policy name: the flag is true when Cancel ends the wizard
        /// without pending changes and false after UpdatePolicyDataProcess has saved the policy.
        /// </summary>
        public event WizardCompletedEventHandler WizardCompleted;
        #endregion

        #region Public Methods

        /// <summary>
        /// Resets all wizard state and opens the first step. It reads CurrentTypeId here and
        /// CurrentPolicyId through NavigateWizard, so the host must set those, and for edits also
        /// ConnectionString and CurrentPolicyName, before calling it.
        /// </summary>
        public void InitializeWizard()
        {
            // initialize with defaults
            InitializeQuestionHolders(true);
            // Topic 0 is the start step; the ActiveStepIndex and labels are set afterwards by
            // NavigateWizard("Start").
            currentTopic = 0;            
            CurrentTypeInfo = new GovTypeInfo();            
            AnswersHaveChanged = false;
            rbTypeQuestion.Visible = false;
            lblGovType.Visible = false;
            // An empty type id means a new policy, so the user picks a type from the radio list;
            // otherwise the type is fixed and only shown as a label.
            if (CurrentTypeId == "")
            {
                // load governance types                
                rbTypeQuestion.Visible = true;
                this.LoadGovernanceTypes();
            }
            else
            {
                // In edit mode the name box posts back as soon as its text changes.
                txtGovPolicyName.AutoPostBack = true;
                lblGovType.Visible = true;
                // CurrentTypeInfo supplies DataContract and JobType, which later decide which
                // contract class is serialized and whether topics are validated as a Report or an
                // Action.
                CurrentTypeInfo = GetGovernanceTypeInfo(CurrentTypeId);
                lblGovType.Text = Microsoft.Security.Application.Encoder.HtmlEncode(CurrentTypeInfo.Name);
				
            }
            // The question metadata must be loaded before NavigateWizard, because the edit branch
            // of Start calls GetDynamicPolicyQA, which reads GovTypeQuestions through
            // GetQuestionsForGovType.
            this.LoadGovTypeQuestions();
			
            NavigateWizard("Start");			
        }

        /// <summary>
        /// Replaces every question holder with an empty one. Passing false keeps the two pending
        /// answer dictionaries, so rebuilding questions for the same type, as GetDynamicQA and
        /// GetDynamicPolicyQA do, keeps answers the user has entered but not yet committed.
        /// </summary>
        protected void InitializeQuestionHolders(bool InitPendingChanges)
        {
            TopicQuestionGuids = new List<Guid>();
            QuestionAndAnswers = new Dictionary<Guid, QuestionAnswer>();
            TopicChildHierarchy = new Dictionary<Guid, List<Guid>>();
            ControlToGuid = new Dictionary<string, Guid>();
            ChildParentHierarchy = new Dictionary<Guid, Guid>();
            if (InitPendingChanges)
            {
                PendingChildAnswers = new Dictionary<string, xcDQAnswers>();
                PendingTopicAnswers = new Dictionary<string, xcDQAnswers>();
            }
        }

        /// <summary>
        /// Saves the policy as incomplete without running the Finish validation; the whole save
        /// sequence is in UpdatePolicyDataProcess.
        /// </summary>
        public void UpdateData()
        {
            UpdatePolicyDataProcess(true);
        }

        /// <summary>
        /// Reads the cache entry named by cacheID. When GetCacheParameters reports a list result it
        /// calls the page's SetTimerValues with (false, true), whereas LibraryBrowserEvent calls it
        /// with (true, true).
        /// </summary>
        public void CheckCacheUpdated()
        {

            xcGovernancePolicy govPage = (xcGovernancePolicy)Page;
            if (GetCacheParameters(cacheID))
            {
                govPage.SetTimerValues(false, true);
            }
        }

        /// <summary>
        /// Returns true only when the cache held a list of strings. A plain string entry is fetched
        /// again with the flag true and reported as false; a missing entry returns false without a
        /// second fetch.
        /// </summary>
        public bool GetCacheParameters(string cacheID)
        {
            Object thisObject = xcCache.getStoredCacheObject(cacheID, false);
            if (thisObject != null)
            {
                if (thisObject is String)
                {
                    xcCache.getStoredCacheObject(cacheID, true);
                    return false;
                }
                else
                {
                    // Only the first list entry is used, as a comma-separated parameter string.
                    // Example: "Folder,Shared Documents" gives parameters[0] "Folder" and the
                    // folder "Shared Documents"; "TurnOffTimer" updates no control but still
                    // returns true.
                    List<String> returnedObject = (List<String>)thisObject;
                    List<String> paths = new List<string>();
                    string[] parameters = returnedObject[0].Split(',');
                    foreach (string parameter in parameters)
                    {
                        paths.Add(parameter);
                    }
                    if (parameters[0] != "TurnOffTimer")
                    {
                        // With a single token the folder is empty, and that empty string is still
                        // written into the control and recorded as its answer.
                        string folder = paths.Count > 1 ? parameters[1] : "";
                        PopulateLibraryListUserControl(folder, childControlId);
                    }
                    // The entry is fetched once more with true on this path as well before
                    // reporting success.
                    xcCache.getStoredCacheObject(cacheID, true);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Private Properties
        /// <summary>
        /// Step label format: {0} is ActiveStepIndex and {1} the topic count plus one for the start
        /// step. Example: the second of three topics has ActiveStepIndex 3 and reads "Question 3 of
        /// 4".
        /// </summary>
        private const string wizQuestionCount = "Question {0} of {1}";
        /// <summary>
        /// ActiveViewIndex values of the start, question and finish views of mvWizardMain, in that
        /// order.
        /// </summary>
        private const int vwWizardPolicyStartIndex = 0;
        private const int vwWizardQAIndex = 1;
        private const int vwWizardFinishIndex = 2;
        #endregion
        #region ViewState Properties
        
        /// <summary>
        /// Passes straight through to the host page's property dictionary; it requires the page to
        /// be an xcPageProto and keeps nothing in this control's ViewState.
        /// </summary>
        public PropertyDict Properties
        {
            get
            {
                return ((xcPageProto)this.Page).Properties;
            }
            set
            {
                ((xcPageProto)this.Page).Properties = value;
            }
        }

        /// <summary>
        /// Connection string passed to the insert, update and delete calls; GetDynamicPolicyQA
        /// instead opens its connection by the fixed name "xcAdmin".
        /// </summary>
        public string ConnectionString
        {
            get
            {
                if (ViewState["ConnectionString"] == null)
                    ViewState["ConnectionString"] = "";
                return (string)ViewState["ConnectionString"];
            }
            set
            {
                ViewState["ConnectionString"] = value;
            }
        }

        /// <summary>
        /// -1 marks a new policy, and many branches test for it. UpdatePolicyDataProcess replaces
        /// it with the id returned by UpdatePolicy, so after a first save the same control behaves
        /// as if editing.
        /// </summary>
        public int CurrentPolicyId
        {
            get
            {
                if (ViewState["CurrentPolicyId"] == null)
                    ViewState["CurrentPolicyId"] = -1;
                return (int)ViewState["CurrentPolicyId"];
            }
            set
            {
                ViewState["CurrentPolicyId"] = value;
            }
        }        

        /// <summary>
        /// Governance type id as a Guid string; empty until the user chooses a type or the host
        /// sets one. UpdatePolicy parses it with new Guid, so a non-empty value must be a valid
        /// Guid.
        /// </summary>
        public string CurrentTypeId
        {
            get
            {
                if (ViewState["CurrentTypeId"] == null)
                    ViewState["CurrentTypeId"] = "";
                return (string)ViewState["CurrentTypeId"];
            }
            set
            {
                ViewState["CurrentTypeId"] = value;
            }
        }

        /// <summary>
        /// Name the policy had when the wizard opened; ChangedPolicyName, set by
        /// ValidatePolicyGroup, takes precedence in the review grid and on save whenever it is not
        /// empty.
        /// </summary>
        public string CurrentPolicyName
        {
            get
            {
                if (ViewState["CurrentPolicyName"] == null)
                    ViewState["CurrentPolicyName"] = "";
                return (string)ViewState["CurrentPolicyName"];
            }
            set
            {
                ViewState["CurrentPolicyName"] = value;
            }
        }

        public string ChangedPolicyName
        {
            get
            {
                if (ViewState["ChangedPolicyName"] == null)
                    ViewState["ChangedPolicyName"] = "";
                return (string)ViewState["ChangedPolicyName"];
            }
            set
            {
                ViewState["ChangedPolicyName"] = value;
            }
        }

        /// <summary>
        /// Messages from the last validation pass; callers display only the first entry, and every
        /// validating method starts by replacing the list.
        /// </summary>
        private List<string> ValidationErrors
        {
            get
            {
                if (ViewState["ValidationErrors"] == null)
                    ViewState["ValidationErrors"] = new List<string>();                
                    
                return (List<string>)ViewState["ValidationErrors"];
            }
            set
            {
                ViewState["ValidationErrors"] = value;
            }
        }

        /// <summary>
        /// Maps a child question guid to the guid of the question whose answer decides whether the
        /// child is enabled. Only questions with a ParentQuestionId get an entry, and
        /// IsControlEnabled expects one.
        /// </summary>
        private Dictionary<Guid, Guid> ChildParentHierarchy
        {
            get
            {
                if (ViewState["ChildParentHierarchy"] == null)
                    ViewState["ChildParentHierarchy"] = new Dictionary<Guid, Guid>();

                return (Dictionary<Guid, Guid>)ViewState["ChildParentHierarchy"];
            }
            set
            {
                ViewState["ChildParentHierarchy"] = value;
            }
        }

        /// <summary>
        /// Maps a dynamic control id ("dq" plus the question guid) back to its question guid. Like
        /// ChildParentHierarchy it is filled only for questions that have a parent.
        /// </summary>
        private Dictionary<string, Guid> ControlToGuid
        {
            get
            {
                if (ViewState["ControlToGuid"] == null)
                    ViewState["ControlToGuid"] = new Dictionary<string, Guid>();

                return (Dictionary<string, Guid>)ViewState["ControlToGuid"];
            }
            set
            {
                ViewState["ControlToGuid"] = value;
            }
        }

        /// <summary>
        /// Topic guid to the child question guids shown on that topic's step, in the order the
        /// metadata rows were read (JobSubCode descending, then SortOrder).
        /// </summary>
        private Dictionary<Guid, List<Guid>> TopicChildHierarchy
        {
            get
            {
                if (ViewState["TopicChildHierarchy"] == null)
                    ViewState["TopicChildHierarchy"] = new Dictionary<Guid, List<Guid>>();

                return (Dictionary<Guid, List<Guid>>)ViewState["TopicChildHierarchy"];
            }
            set
            {
                ViewState["TopicChildHierarchy"] = value;
            }
        }

        /// <summary>
        /// Topic guids in display order; topic step n (currentTopic n) uses entry n-1, and the
        /// count drives step labels and sidebar rows.
        /// </summary>
        private List<Guid> TopicQuestionGuids
        {
            get
            {
                if (ViewState["TopicQuestionGuids"] == null)
                    ViewState["TopicQuestionGuids"] = new List<Guid>();

                return (List<Guid>)ViewState["TopicQuestionGuids"];
            }
            set
            {
                ViewState["TopicQuestionGuids"] = value;
            }
        }

        /// <summary>
        /// Every question of the current type, topics and children alike, keyed by question guid.
        /// QuestionAnswer objects are changed in place through this dictionary, so the object kept
        /// in ViewState is the one modified.
        /// </summary>
        private Dictionary<Guid, QuestionAnswer> QuestionAndAnswers
        {
            get
            {
                if (ViewState["QuestionAndAnswers"] == null)
                    ViewState["QuestionAndAnswers"] = new Dictionary<Guid, QuestionAnswer>();

                return (Dictionary<Guid, QuestionAnswer>)ViewState["QuestionAndAnswers"];
            }
            set
            {
                ViewState["QuestionAndAnswers"] = value;
            }
        }

        /// <summary>
        /// Uncommitted child answers keyed by control id. Change events fill it, validation and
        /// display read it before stored answers, and every step change discards it.
        /// </summary>
        private Dictionary<string, xcDQAnswers> PendingChildAnswers
        {
            get
            {
                if (ViewState["PendingChildAnswers"] == null)
                    ViewState["PendingChildAnswers"] = new Dictionary<string, xcDQAnswers>();

                return (Dictionary<string, xcDQAnswers>)ViewState["PendingChildAnswers"];
            }
            set
            {
                ViewState["PendingChildAnswers"] = value;
            }
        }

        /// <summary>
        /// Uncommitted Yes/No topic answers keyed by control id. New policies start with a pending
        /// Yes for each topic; SetDynamicControlAnswers moves an entry into QuestionAndAnswers and
        /// removes it.
        /// </summary>
        private Dictionary<string, xcDQAnswers> PendingTopicAnswers
        {
            get
            {
                if (ViewState["PendingTopicAnswers"] == null)
                    ViewState["PendingTopicAnswers"] = new Dictionary<string, xcDQAnswers>();

                return (Dictionary<string, xcDQAnswers>)ViewState["PendingTopicAnswers"];
            }
            set
            {
                ViewState["PendingTopicAnswers"] = value;
            }
        }

        /// <summary>
        /// Set when pending answers are committed; Cancel asks for confirmation only while it is
        /// true.
        /// </summary>
        private bool AnswersHaveChanged
        {
            get
            {
                if (ViewState["AnswersHaveChanged"] == null)
                    ViewState["AnswersHaveChanged"] = false;

                return (bool)ViewState["AnswersHaveChanged"];
            }
            set
            {
                ViewState["AnswersHaveChanged"] = value;
            }
        }
        #endregion
        #region Object Properties
        /// <summary>
        /// One-based step number shown in the step label and used for sidebar selection: 1 for the
        /// start step, currentTopic + 1 for a topic and topic count + 1 for review.
        /// </summary>
        private int ActiveStepIndex
        {
            get
            {
                if (ViewState["ActiveStepIndex"] == null)
                    ViewState["ActiveStepIndex"] = 0;

                return (int)ViewState["ActiveStepIndex"];
            }
            set
            {
                ViewState["ActiveStepIndex"] = value;
            }
        }

        //Contains the current dynamic question or zero if no questions have been answered
        private int currentTopic
        {
            // One-based topic number with 0 for the start step; subtract one to index
            // TopicQuestionGuids.
            get
            {
                if (ViewState["currentTopic"] == null)
                    ViewState["currentTopic"] = 0;

                return (int)ViewState["currentTopic"];
            }
            set
            {
                ViewState["currentTopic"] = value;
            }
        }
        /// <summary>
        /// Name, DataContract and JobType of the selected type; an empty GovTypeInfo while no type
        /// is chosen.
        /// </summary>
        private GovTypeInfo CurrentTypeInfo
        {
            get
            {
                if (ViewState["CurrentTypeInfo"] == null)
                    ViewState["CurrentTypeInfo"] = new GovTypeInfo();

                return (GovTypeInfo)ViewState["CurrentTypeInfo"];
            }
            set
            {
                ViewState["CurrentTypeInfo"] = value;
            }
        }

        /// <summary>
        /// Contract XML that passed validation, keyed by ContractCode; built by
        /// ValidatePolicyContract and written to the database by UpdatePolicyDataProcess after a
        /// complete save.
        /// </summary>
        private Dictionary<string, string> ValidatedDataContracts
        {
            get
            {
                if (ViewState["ValidatedDataContracts"] == null)
                    ViewState["ValidatedDataContracts"] = new Dictionary<string, string>();

                return (Dictionary<string, string>)ViewState["ValidatedDataContracts"];
            }
            set
            {
                ViewState["ValidatedDataContracts"] = value;
            }
        }
        #endregion
        #region DataTable Properties
        /// <summary>
        /// Joined question metadata of all governance types, built by LoadGovTypeQuestions and
        /// filtered per type by GetQuestionsForGovType.
        /// </summary>
        private DataTable GovTypeQuestions
        {
            get
            {
                if (ViewState["GovTypeQuestions"] == null)
                    ViewState["GovTypeQuestions"] = new DataTable();

                return (DataTable)ViewState["GovTypeQuestions"];
            }
            set
            {
                ViewState["GovTypeQuestions"] = value;
            }
        }
        /// <summary>
        /// All governance types from the wizard metadata, kept for binding the type radio list.
        /// </summary>
        private DataTable GovTypes
        {
            get
            {
                if (ViewState["GovTypes"] == null)
                    ViewState["GovTypes"] = new DataTable();

                return (DataTable)ViewState["GovTypes"];
            }
            set
            {
                ViewState["GovTypes"] = value;
            }
        }
        #endregion
        /// <summary>
        /// True once LoadDynamicQA has created a child control; Page_Load then rebuilds them on
        /// postback so their posted values and change events reach this control. Navigation resets
        /// it before clearing the placeholder.
        /// </summary>
        private bool DynamicControlLoaded
        {
            get
            {
                if (ViewState["DynamicControlLoaded"] == null)
                    ViewState["DynamicControlLoaded"] = false;
                return (bool)ViewState["DynamicControlLoaded"];
            }
            set
            {
                ViewState["DynamicControlLoaded"] = value;
            }
        }

        #region Private Methods

        /// <summary>
        /// Runs on every request. The first request gets empty holders; later requests recreate the
        /// current topic's controls, because controls added in code are not kept by the page
        /// between requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                InitializeQuestionHolders(true);
                currentTopic = 0;
                AnswersHaveChanged = false;
            }
            if (DynamicControlLoaded)
            {
                // false leaves the Yes/No buttons with their posted state instead of resetting
                // them from stored answers.
                LoadDynamicQA(currentTopic, false);
            }
        }

        /// <summary>
        /// Binds a copy of the type table, so the data source is separate from the GovTypes object
        /// kept in ViewState.
        /// </summary>
        protected void LoadGovernanceTypes()
        {
            GovTypes = galsaRio.Logic.WizardXmlHelpers.GetWizardMetaData("xcGovernanceType");
            rbTypeQuestion.DataTextField = "Name";
            rbTypeQuestion.DataValueField = "xcGovernanceTypeID";
            rbTypeQuestion.DataSource = GovTypes.Copy();
            rbTypeQuestion.DataBind();
        }

        /// <summary>
        /// Builds a typed question table from two metadata tables joined on xcQuestionID: per-type
        /// settings come from xcDynamicQuestions, display text, control file and data type from
        /// xcQuestions. Dynamic questions without a matching question are dropped by the inner
        /// join.
        /// </summary>
        protected void LoadGovTypeQuestions()
        {
            DataTable dtQuestions = galsaRio.Logic.WizardXmlHelpers.GetWizardMetaData("xcQuestions");
            DataTable dtDynamicQuestions = galsaRio.Logic.WizardXmlHelpers.GetWizardMetaData("xcDynamicQuestions");
            DataTable dtGovTypeQs = new System.Data.DataTable();

            dtGovTypeQs.Columns.Add("xcDynamicQuestionID", typeof(string));
            dtGovTypeQs.Columns.Add("xcGovernanceTypeID", typeof(string));
            dtGovTypeQs.Columns.Add("IsTopic", typeof(bool));
            dtGovTypeQs.Columns.Add("IsRequired", typeof(bool));
            dtGovTypeQs.Columns.Add("TopicQuestionId", typeof(string));
            dtGovTypeQs.Columns.Add("ParentQuestionId", typeof(string));
            dtGovTypeQs.Columns.Add("xcQuestionID", typeof(string));
            dtGovTypeQs.Columns.Add("SortOrder", typeof(int));
            dtGovTypeQs.Columns.Add("JobSubCode", typeof(string));
            dtGovTypeQs.Columns.Add("DataContractColumn", typeof(string));
            dtGovTypeQs.Columns.Add("QuestionText", typeof(string));
            dtGovTypeQs.Columns.Add("ControlSrc", typeof(string));
            dtGovTypeQs.Columns.Add("DataType", typeof(string));
            dtGovTypeQs.Columns.Add("ResourceCode", typeof(string));
            dtGovTypeQs.Columns.Add("ValidationCode", typeof(string));
            dtGovTypeQs.Columns.Add("EnableOnParentValue", typeof(string));

            var query = from dq in dtDynamicQuestions.AsEnumerable()
                        join q in dtQuestions.AsEnumerable()
                        on dq.Field<string>("xcQuestionID") equals q.Field<string>("xcQuestionID")
                        select new
                        {
                            xcDynamicQuestionID = dq.Field<string>("xcDynamicQuestionID"),
                            xcGovernanceTypeID = dq.Field<string>("xcGovernanceTypeID"),
                            IsTopic = dq.Field<string>("IsTopic"),
                            IsRequired = dq.Field<string>("IsRequired"),
                            TopicQuestionId = dq.Field<string>("TopicQuestionId"),
                            ParentQuestionId = dq.Field<string>("ParentQuestionId"),
                            xcQuestionID = dq.Field<string>("xcQuestionID"),
                            SortOrder = dq.Field<string>("SortOrder"),
                            JobSubCode = dq.Field<string>("JobSubCode"),
                            DataContractColumn = dq.Field<string>("DataContractColumn"),
                            QuestionText = q.Field<string>("QuestionText"),
                            ControlSrc = q.Field<string>("ControlSrc"),
                            DataType = q.Field<string>("DataType"),
                            ResourceCode = q.Field<string>("ResourceCode"),
                            ValidationCode = dq.Field<string>("ValidationCode"),
                            EnableOnParentValue = dq.Field<string>("EnableOnParentValue")
                        };

            // Text flags become bool and SortOrder becomes int; a missing IsTopic or IsRequired
            // converts to false and a missing SortOrder to 0, because Convert treats a null string
            // that way.
            if (query != null && query.Count() > 0)
            {
                foreach (var iquery in query)
                {
                    DataRow drQuestion = dtGovTypeQs.NewRow();
                    drQuestion["xcDynamicQuestionID"] = iquery.xcDynamicQuestionID;
                    drQuestion["xcGovernanceTypeID"] = iquery.xcGovernanceTypeID;
                    drQuestion["IsTopic"] = Convert.ToBoolean(iquery.IsTopic);
                    drQuestion["IsRequired"] = Convert.ToBoolean(iquery.IsRequired);
                    drQuestion["TopicQuestionId"] = iquery.TopicQuestionId;
                    drQuestion["ParentQuestionId"] = iquery.ParentQuestionId;
                    drQuestion["xcQuestionID"] = iquery.xcQuestionID;
                    drQuestion["SortOrder"] = Convert.ToInt32(iquery.SortOrder);
                    drQuestion["JobSubCode"] = iquery.JobSubCode;
                    drQuestion["DataContractColumn"] = iquery.DataContractColumn;
                    drQuestion["QuestionText"] = iquery.QuestionText;
                    drQuestion["ControlSrc"] = iquery.ControlSrc;
                    drQuestion["DataType"] = iquery.DataType;
                    drQuestion["ResourceCode"] = iquery.ResourceCode;
                    drQuestion["ValidationCode"] = iquery.ValidationCode;
                    drQuestion["EnableOnParentValue"] = iquery.EnableOnParentValue;

                    dtGovTypeQs.Rows.Add(drQuestion);
                }
            }
            GovTypeQuestions = dtGovTypeQs;
        }

        /// <summary>
        /// Only ValidateTopicAnswers calls this, and only for Report types. A topic not answered
        /// Yes returns true at once; otherwise at least one child must hold a non-null value, a
        /// pending value replacing the stored one.
        /// </summary>
        protected bool HasQuestionsBeenAnswered(int TopicNum)
        {            
            if (!dqAnswerYes.Checked)
                return true;

            Guid TopicGuid = TopicQuestionGuids[TopicNum];
            bool HasAnswers = false;
            foreach (Guid ControlId in TopicChildHierarchy[TopicGuid])
            {
                QuestionAnswer cqa = QuestionAndAnswers[ControlId];
                object value = cqa.AnswerValue;
                if (PendingChildAnswers.ContainsKey(cqa.ControlId))
                {
                    value = PendingChildAnswers[cqa.ControlId].Value;
                }

                if (value != null)
                {
                    HasAnswers = true;
                    break;
                }
            }
            return HasAnswers;
        }

        /// <summary>
        /// Fills empty child answers of a topic from the contract defaults: a new contract instance
        /// is serialized, and each child's ContractColumn names the XML element whose value is
        /// copied. Children the user changed keep their state unless overrideChangedAnswers is
        /// true.
        /// </summary>
        protected void SetDataContractDefaultValues(int Topic, bool overrideChangedAnswers)
        {
            // A topic without children needs no contract at all.
            if (TopicChildHierarchy[TopicQuestionGuids[Topic]].Count == 0)
                return;
            string serializedData = GetSerializedDataObject(CurrentTypeInfo.DataContract);
            
            XElement xmlDataContract = XElement.Parse(serializedData);

            foreach (Guid ChildId in TopicChildHierarchy[TopicQuestionGuids[Topic]])
            {
                QuestionAnswer cqa = QuestionAndAnswers[ChildId];
                if (cqa.AnswerValue == null && cqa.ContractColumn!="" && (!cqa.AnswersHaveChanged || overrideChangedAnswers))
                {
                    // OutputFileName takes the question's ContractCode as its default rather than
                    // a value from the contract XML.
                    if (cqa.ContractColumn == "OutputFileName")
                    {
                        cqa.AnswerValue = cqa.ContractCode;
                        QuestionAndAnswers[ChildId] = cqa;
                    }
                    else
                    {
                        // Single requires exactly one element with this name in the default
                        // contract XML.
                        XElement ProcessingKey = xmlDataContract.Elements().Where(element => element.Name == cqa.ContractColumn).Single();
                        if (ProcessingKey != null && ProcessingKey.Value != null)
                        {
                            // Date answers are parsed into DateTime so the date control receives a
                            // date, not text.
                            if (cqa.DataType == xcDQDataTypes.Date)
                                cqa.AnswerValue = DateTime.Parse(ProcessingKey.Value);
                            else
                                cqa.AnswerValue = ProcessingKey.Value;
                            QuestionAndAnswers[ChildId] = cqa;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Commits the current topic's pending answers into QuestionAndAnswers. The pending topic
        /// entry is removed once copied; pending child entries stay, and NavigateWizard discards
        /// them after this returns. Any commit sets AnswersHaveChanged.
        /// </summary>
        protected void SetDynamicControlAnswers()
        {
            // There is nothing to commit on the start step (currentTopic 0) or for a type without
            // topics.
            if (TopicQuestionGuids.Count == 0 || currentTopic < 1)
                return;
            Guid TopicGuid = TopicQuestionGuids[currentTopic-1];
            if (PendingTopicAnswers.ContainsKey(QuestionAndAnswers[TopicGuid].ControlId))
            {
                AnswersHaveChanged = true;
                xcDQAnswers x = PendingTopicAnswers[QuestionAndAnswers[TopicGuid].ControlId];
                QuestionAndAnswers[TopicGuid].AnswerValue = x.Value;
                QuestionAndAnswers[TopicGuid].AnswerText = x.Text;
                QuestionAndAnswers[TopicGuid].AnswersHaveChanged = true;
                PendingTopicAnswers.Remove(QuestionAndAnswers[TopicGuid].ControlId);
            }
            if (PendingChildAnswers.Count == 0)
                return;
            
            // Only children of the current topic are committed; pending entries of other controls
            // are ignored here.
            foreach (Guid ControlId in TopicChildHierarchy[TopicGuid])
            {
                if (PendingChildAnswers.ContainsKey(QuestionAndAnswers[ControlId].ControlId))
                {
                    AnswersHaveChanged = true;
                    xcDQAnswers x = PendingChildAnswers[QuestionAndAnswers[ControlId].ControlId];
                    QuestionAndAnswers[ControlId].AnswerValue = x.Value;
                    QuestionAndAnswers[ControlId].AnswerText = x.Text; 
                    QuestionAndAnswers[ControlId].AnswersHaveChanged = true;
                }
            }
            
        }

        /// <summary>
        /// Returns false as soon as a required answer is null. The topic counts when required; a
        /// child counts only when required and enabled, so disabled children never block. A pending
        /// entry, even one holding null, replaces the stored answer.
        /// </summary>
        protected bool AreRequiredQuestionsAnswered(int Topic)
        {
            Guid TopicGuid = TopicQuestionGuids[Topic];
            QuestionAnswer tqa = QuestionAndAnswers[TopicGuid];

            if (tqa.Required)
            {
                if (PendingTopicAnswers.ContainsKey(QuestionAndAnswers[TopicGuid].ControlId))
                {
                    if (PendingTopicAnswers[QuestionAndAnswers[TopicGuid].ControlId].Value==null)
                        return false;
                }
                else if (tqa.AnswerValue == null)
                    return false;
            }

            foreach (Guid ControlId in TopicChildHierarchy[TopicGuid])
            {
                QuestionAnswer cqa = QuestionAndAnswers[ControlId];
                if (cqa.Required && cqa.Enabled) 
                {   
                    if (PendingChildAnswers.ContainsKey(QuestionAndAnswers[ControlId].ControlId))
                    {
                        if (PendingChildAnswers[QuestionAndAnswers[ControlId].ControlId].Value != null)
                            continue;
                        return false;
                    }
                    else
                    {
                        if (cqa.AnswerValue == null)
                            return false;
                    }                       
                }
            }
            return true;
        }

        /// <summary>
        /// Validates one topic by building its data contract. After the Report and required checks,
        /// and only for a topic answered Yes, child values are written into a default contract XML,
        /// SyncDataContract completes it, and the contract's own validation runs for the topic's
        /// ValidationCode.
        /// </summary>
        protected bool ValidateTopicAnswers(int Topic)
        {
            ValidationErrors = new List<string>();
            // Report topics answered Yes must have at least one child answer before anything else
            // is checked.
            if (CurrentTypeInfo.JobType == "Report")
            {
                if (!HasQuestionsBeenAnswered(Topic))
                {
                    ValidationErrors.Add(Resources.WizardQuestions.NoQuestionsAnswered);
                    return false;
                }
            }

            if (!AreRequiredQuestionsAnswered(Topic))
            {
                ValidationErrors.Add(Resources.WizardQuestions.RequiredAnswersToCompletePolicy);
                return false;
            }

            // The template is a freshly serialized default contract, so elements not written below
            // keep the contract's own defaults.
            string serializedData = GetSerializedDataObject(CurrentTypeInfo.DataContract);
            XElement xmlDataContract = XElement.Parse(serializedData);

            bool hasFinished = false;
            List<string> validationCodes = new List<string>(); // keep track of all validations to perform
            List<string> sectionNames = new List<string>(); // keep track of all section names in list
            Guid TopicGuid = TopicQuestionGuids[Topic];
            
            QuestionAnswer tqa = QuestionAndAnswers[TopicGuid];
            
            // The pending Yes/No replaces the stored one; TryParse gives false for anything that
            // is not a boolean string.
            if (tqa.AnswerValue != null)
                bool.TryParse(tqa.AnswerValue.ToString(), out hasFinished);
            if (PendingTopicAnswers.ContainsKey(QuestionAndAnswers[TopicGuid].ControlId))
            {

                bool.TryParse(PendingTopicAnswers[QuestionAndAnswers[TopicGuid].ControlId].Value.ToString(), out hasFinished);                
            }
            // A topic answered No passes without any contract checks.
            if (hasFinished)
            {
                if (!string.IsNullOrEmpty(tqa.ContractColumn))
                {
                    XElement UpdateValue = xmlDataContract.Elements().Where(element => element.Name == tqa.ContractColumn).Single();
                    if (UpdateValue != null)
                        UpdateValue.Value = hasFinished.ToString().ToLower();
                }
                // ContractCode is passed to SyncDataContract as the section to sync,
                // ValidationCode to the contract validation afterwards.
                if (galsaRio.Logic.CoreCommon.xc2string(tqa.ContractCode) != "" && !validationCodes.Contains(tqa.ContractCode))
                    validationCodes.Add(tqa.ContractCode);
                if (galsaRio.Logic.CoreCommon.xc2string(tqa.ValidationCode)!="" && !sectionNames.Contains(tqa.ValidationCode))
                    sectionNames.Add(tqa.ValidationCode);                        

                // Pending child values replace committed ones, so the check sees what is on screen
                // before it is committed.
                foreach (Guid ControlId in TopicChildHierarchy[TopicGuid])
                {
                    QuestionAnswer cqa = QuestionAndAnswers[ControlId];

                    object value = cqa.AnswerValue;

                    if (PendingChildAnswers.ContainsKey(QuestionAndAnswers[ControlId].ControlId))
                    {
                        value = PendingChildAnswers[QuestionAndAnswers[ControlId].ControlId].Value;
                    }

                    if (cqa.ContractColumn != "")
                    {
                        XElement UpdateValue = xmlDataContract.Elements().Where(element => element.Name == cqa.ContractColumn).Single();
                        if (UpdateValue != null)
                        {
                            // Missing values get defaults by type: strings and dates keep the
                            // contract default, booleans become false, numbers become 0, or -1 for
                            // Limit1 and Limit2. Currency has no case and keeps its default.
                            switch (cqa.DataType)
                            {
                                case xcDQDataTypes.String:
                                    if (value != null)
                                        UpdateValue.Value = galsaRio.Logic.CoreCommon.xc2string(value);
                                    break;
                                case xcDQDataTypes.Boolean:
                                    if (value == null)
                                        value = false;
                                    UpdateValue.Value = (CoreCommon.xc2string(value)).ToLower();
                                    break;
                                case xcDQDataTypes.Date:
                                    if (value != null)
                                    {
                                        DateTime dtValue = Convert.ToDateTime(value);
                                        // The "s" format writes the sortable pattern
                                        // yyyy-MM-ddTHH:mm:ss that the contract XML expects for
                                        // dates.
                                        UpdateValue.Value = dtValue.ToString("s");
                                    }
                                    break;
                                case xcDQDataTypes.Integer:
                                case xcDQDataTypes.Double:
                                    if (value == null)
                                    {
                                        value = 0;
                                        if (cqa.ContractColumn == "Limit1" || cqa.ContractColumn == "Limit2")
                                            value = -1;
                                    }
                                    UpdateValue.Value = galsaRio.Logic.CoreCommon.xc2string(value);
                                    break;
                            }
                        }
                    }
                }
                string xml = xmlDataContract.ToString();
                // The synced XML, not the hand-filled template, is what gets validated.
                serializedData = SyncDataContract(CurrentTypeInfo.DataContract, xml, validationCodes);
                ValidationErrors = ValidateDataContractTopicForErrors(CurrentTypeInfo.DataContract, serializedData, sectionNames);
                if (ValidationErrors.Count > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the type up in the metadata again; an unknown id returns an empty GovTypeInfo. The
        /// id column is parsed with new Guid, which throws on a malformed value.
        /// </summary>
        protected GovTypeInfo GetGovernanceTypeInfo(string GovernanceTypeID)
        {
            GovTypeInfo rv = new GovTypeInfo();

            var query = from gt in galsaRio.Logic.WizardXmlHelpers.GetWizardMetaData("xcGovernanceType").AsEnumerable()
                        where gt.Field<string>("xcGovernanceTypeID") == GovernanceTypeID
                        select new { xcGovernanceTypeID = new Guid(gt.Field<string>("xcGovernanceTypeID")),
                                     Name = gt.Field<string>("Name"),
                                     DataContract = gt.Field<string>("DataContract"),
                                     JobType = gt.Field<string>("JobType")
                        };

            if (query == null || query.Count() <= 0) return new GovTypeInfo();

            // Only the first matching row is used.
            rv.xcGovernanceTypeID = query.ToArray()[0].xcGovernanceTypeID;            
            rv.Name = query.ToArray()[0].Name;
            rv.DataContract = query.ToArray()[0].DataContract;
            rv.JobType = query.ToArray()[0].JobType;
            
            return rv;
        }

        /// <summary>
        /// Passes the name and id to the governance policy lookup with this control's connection
        /// string.
        /// </summary>
        protected int GetPolicyId(string PolicyName, int PolicyId)
        {
            return BP2.GovernancePolicy.GetPolicyId(PolicyName, PolicyId, ConnectionString, null);
        }

        /// <summary>
        /// Returns the type's question rows ordered by JobSubCode descending, then SortOrder. With
        /// no rows it returns a DataTable without columns, which callers meet as an empty row set.
        /// </summary>
        protected DataTable GetQuestionsForGovType(string GovTypeId)
        {
            DataTable rv = new DataTable();
            var query = (from dq in GovTypeQuestions.AsEnumerable()
                         where dq.Field<string>("xcGovernanceTypeID") == GovTypeId
                         orderby dq.Field<string>("JobSubCode") descending,
                                 dq.Field<int>("SortOrder")                                 
                         select (DataRow)dq).ToArray();

            if (query != null & query.Count() > 0)                                             
                rv = query.CopyToDataTable();            
            return rv;
        }

        /// <summary>
        /// Edit-mode counterpart of GetDynamicQA: builds the same holders but left-joins each
        /// question with the answers stored for the policy, so saved values reappear. If loading
        /// answers fails the error is traced and every question loads unanswered.
        /// </summary>
        protected void GetDynamicPolicyQA(string PolicyId, string TypeId)
        {
            InitializeQuestionHolders(false);
            DataTable dtAnswers = new DataTable();
            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@xcGovernancePolicyID", PolicyId);

                WB oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("xcAdmin");
                dtAnswers = oDataManager.GetDataTable("xcDynamicQuestions", "xcAdmin", oDataManager.getSQL("SQL_Wizard", "GET_DYNAMIC_QA_FOR_POLICY"), param);
                oDataManager.CloseAll();
            }
            
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(),
                                               new System.Diagnostics.TraceSwitch("GeneralTrace", "GeneralTrace"), 1031);
            }

            // DefaultIfEmpty makes da null for questions without a stored answer row, which the
            // branches below test before reading answer columns.
            var Questions = from dq in GetQuestionsForGovType(TypeId).AsEnumerable()
                              from da in dtAnswers.AsEnumerable().Where(da =>
                                                da.Field<System.Guid>("xcDynamicQuestionID") == new Guid(dq.Field<string>("xcDynamicQuestionID") )).DefaultIfEmpty()
                              select new{ dq, da};
                        
            if (Questions != null & Questions.Count()>0)
            {          
                foreach (var question in Questions)
                {
                    Guid QuestionId = new Guid(question.dq.Field<string>("xcDynamicQuestionID"));
                    QuestionAnswer qa= new QuestionAnswer();
                    qa.QuestionId = QuestionId;
                    // The control id "dq" plus the question guid ties the question to its dynamic
                    // control and to its pending answer entries.
                    qa.ControlId = "dq"+QuestionId.ToString();
                    qa.ControlSrc = question.dq.Field<string>("ControlSrc");
                    qa.QuestionText = Encoder.HtmlEncode(GetResourceText(question.dq.Field<string>("QuestionText"), question.dq.Field<string>("ResourceCode")));
                    qa.ContractColumn = question.dq.Field<string>("DataContractColumn");
                    qa.ContractCode = question.dq.Field<string>("JobSubCode");
                    qa.Required = question.dq.Field<bool>("IsRequired");
                    qa.ValidationCode = question.dq.Field<string>("ValidationCode");
                    qa.EnableWhenParentValueIs = question.dq.Field<string>("EnableOnParentValue");
                    qa.AnswerText = "";
                    qa.AnswersHaveChanged = false;                    

                    // Only list and combo questions carry item XML, built from their contract
                    // column by GetListInfo.
                    switch (qa.ControlSrc)
                    {
                        case "xcDQListBoxQuestion.ascx":
                        case "xcDQComboBoxQuestion.ascx":
                            qa.ListItems = Encoder.HtmlEncode(GetListInfo(qa.ContractColumn));
                            break;
                    }

                    string dataType = question.dq.Field<string>("DataType");
                    bool isTopic = question.dq.Field<bool>("IsTopic");
                    Guid topicGuid = Guid.Empty;

                    if (question.dq.Field<string>("TopicQuestionId") != null)
                        topicGuid = new Guid(galsaRio.Logic.CoreCommon.xc2string(question.dq.Field<string>("TopicQuestionId")));
                    Guid parentGuid = Guid.Empty;

                    if (question.dq.Field<string>("ParentQuestionId") != null)
                        parentGuid = new Guid(galsaRio.Logic.CoreCommon.xc2string(question.dq.Field<string>("ParentQuestionId")));

                    // UserText is the display text saved with the answer and becomes AnswerText
                    // for the review grid.
                    if (question.da != null && question.da.Field<string>("UserText")!=null)
                        qa.AnswerText = galsaRio.Logic.CoreCommon.xc2string( question.da.Field<string>("UserText"));

                    // Each data type reads its own answer column; a database null leaves
                    // AnswerValue null.
                    switch (dataType)
                    {
                        case "String":
                            qa.DataType = xcDQDataTypes.String;
                            if (question.da!=null)
                                qa.AnswerValue = galsaRio.Logic.CoreCommon.xc2string( question.da.Field<string>("StringAnswer"));

                            break;
                        case "Integer":
                            qa.DataType = xcDQDataTypes.Integer;
                            if (question.da != null)
                                qa.AnswerValue = question.da.IsNull("IntegerAnswer") ? null : (object)galsaRio.Logic.CoreCommon.xc2Int(question.da.Field<int>("IntegerAnswer"));
                            break;
                        case "Double":
                            qa.DataType = xcDQDataTypes.Double;
                            if (question.da != null)
                                qa.AnswerValue = question.da.IsNull("DoubleAnswer") ? null : (object)galsaRio.Logic.CoreCommon.xc2long(question.da.Field<double>("DoubleAnswer"));
                            break;
                        case "Date":
                            qa.DataType = xcDQDataTypes.Date;
                            if (question.da != null)
                            {
                                qa.AnswerValue = question.da.IsNull("DateAnswer") ? null : (object)question.da.Field<DateTime>("DateAnswer");
                            }
                            break;
                        case "Currency":
                            qa.DataType = xcDQDataTypes.Currency;
                            if (question.da != null)
                                qa.AnswerValue = question.da.IsNull("CurrencyAnswer") ? null : (object)galsaRio.Logic.CoreCommon.xc2decimal( question.da.Field<decimal>("CurrencyAnswer"));
                            break;
                        case "Boolean":
                            qa.DataType = xcDQDataTypes.Boolean;
                            if (question.da != null)
                                qa.AnswerValue = question.da.IsNull("BooleanAnswer") ? null : (object)galsaRio.Logic.CoreCommon.xc2Bool(question.da.Field<bool>("BooleanAnswer"));
                            else if (isTopic)
                            {
                                xcDQAnswers dqAI = new xcDQAnswers();
                                dqAI.Value = true;                     
                                dqAI.Text = xcAdminResources.yes;
                                if (!PendingTopicAnswers.ContainsKey(qa.ControlId))
                                {                                    
                                    PendingTopicAnswers.Add(qa.ControlId, dqAI);
                                }
                            }
                            break;
                        default:
                            qa.DataType = xcDQDataTypes.String;
                            if (question.da != null && question.da.Field<string>("StringAnswer") != null)
                                qa.AnswerValue = galsaRio.Logic.CoreCommon.xc2string( question.da.Field<string>("StringAnswer"));
                            break;
                    }
                    
                    // A topic is enabled only when its stored answer converts to true.
                    if (isTopic)
                    {
                        qa.Enabled = galsaRio.Logic.CoreCommon.xc2Bool(qa.AnswerValue);
                        TopicQuestionGuids.Add(qa.QuestionId);
                    }
                    
                    // Children are listed under their topic in the order rows arrive, which is the
                    // display order on the topic step.
                    if (topicGuid != Guid.Empty) // Track child question reference through parent/topic relationship
                    {                        
                        if (!TopicChildHierarchy.ContainsKey(topicGuid))
                            TopicChildHierarchy.Add(topicGuid, new List<Guid>());
                        List<Guid> dcomps = TopicChildHierarchy[topicGuid];
                        dcomps.Add(qa.QuestionId);
                        TopicChildHierarchy[topicGuid] = dcomps;
                    }

                    // Only questions with a parent are registered for enablement checks and
                    // control lookups.
                    if (parentGuid != Guid.Empty) // Track controlids by question guid
                    {
                        if (!ChildParentHierarchy.ContainsKey(qa.QuestionId))
                            ChildParentHierarchy.Add(qa.QuestionId, parentGuid);
                        if (!ControlToGuid.ContainsKey(qa.ControlId))
                            ControlToGuid.Add(qa.ControlId, qa.QuestionId);
                    }
                    
                    // Dictionary.Add throws on a repeated key, so each xcDynamicQuestionID may
                    // appear only once per type.
                    QuestionAndAnswers.Add(qa.QuestionId, qa);
                }
            }
        }

        /// <summary>
        /// Looks ResourceCode up in WizardQuestions for the current thread culture and falls back
        /// to defaultText when the lookup throws or returns nothing; the result is always
        /// HTML-encoded.
        /// </summary>
        protected string GetResourceText(string defaultText, string ResourceCode)
        {
            string rvText = "";
            try
            {
                rvText = ResourceMgr.GetString(ResourceCode, System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(),
                                               new System.Diagnostics.TraceSwitch("GeneralTrace", "GeneralTrace"), 1032);
            }
            if (string.IsNullOrEmpty(rvText))
                rvText = defaultText;

            return Encoder.HtmlEncode(rvText);
        }
        
        /// <summary>
        /// Resource manager over the Resources.WizardQuestions set in the App_GlobalResources
        /// assembly, created with each control instance.
        /// </summary>
        private readonly ResourceManager ResourceMgr = new ResourceManager("Resources.WizardQuestions", Assembly.Load("App_GlobalResources"));

        /// <summary>
        /// Builds the item XML for list and combo questions by contract column; any other column
        /// returns an empty string. Display texts are localized while values are fixed codes,
        /// except QuotaTemplate, whose values are the template names.
        /// </summary>
        protected string GetListInfo(string Column)
        {
            string rv = "";
            List<string> valueItems = new List<string>();
            List<string> listItems = new List<string>();
            switch (Column)
            {
                case "RunInterval":
                    listItems = new List<string> { xcAdminResources.Select, xcAdminResources.Hours, xcAdminResources.Days, xcAdminResources.Weeks, xcAdminResources.Months };
                    valueItems = new List<string> { "Select", "HOURLY", "DAILY", "WEEKLY", "MONTHLY" };
                    rv = buildListItems(listItems, valueItems);
                    break;
                case "PermissionLevel":
                    listItems = new List<string> { xcAdminResources.Select, xcAdminResources.Any, xcAdminResources.FullControl, xcAdminResources.Contribute, xcAdminResources.Design, xcAdminResources.Guest, xcAdminResources.Read, xcAdminResources.Edit };
                    valueItems = new List<string> { "Select", "ANY", "ADMINISTRATOR", "CONTRIBUTOR", "WEBDESIGNER", "GUEST", "READER", "EDITOR" };
                    rv = buildListItems(listItems, valueItems);
                    break;
                // Template names are sorted, copied as values, and then Select and the
                // individual-quota entry are put in front of both lists so texts and values stay
                // aligned by index. Example: templates B, A give Select, IndividualQuota, A, B.
                case "QuotaTemplate":
                    listItems = SPAccessC.getQuotaTemplateNames();
                    listItems.Sort();
                    valueItems.AddRange(from b in listItems select b);
                    listItems.Insert(0, xcAdminResources.Select);
                    listItems.Insert(1, xcAdminResources.IndividualQuota);
                    valueItems.Insert(0, "Select");
                    valueItems.Insert(1, xcAdminResources.IndividualQuota);
                    rv = buildListItems(listItems, valueItems);
                    break;
                case "VersionHistoryType":
                    listItems = new List<string> { "No Versioning", "Create major versions. Example: 1, 2, 3, 4", "Create major and minor (draft) versions. Example: 1.0, 1.1, 1.2, 2.0" };
                    valueItems = new List<string> { VersionHistoryType.NoVersioning.ToString(), VersionHistoryType.MajorVersions.ToString(), VersionHistoryType.MajorAndMinorVersions.ToString() };
                    rv = buildListItems(listItems, valueItems);
                    break;
            }
            return rv;
        }

        /// <summary>
        /// Pairs texts with values by index into an Items element of Item elements with text and
        /// value attributes. With an empty value list each value equals its text; otherwise
        /// valueItems must be at least as long as textItems.
        /// </summary>
        protected string buildListItems(List<string> textItems, List<string> valueItems)
        {
            XElement ielList = new XElement("Items");
            var items = textItems.Select((x, i) => new
                        {
                            itemText = x,
                            Index = i
                        });
            foreach (var item in items)
            {
                string itemValue = valueItems.Count == 0 ? item.itemText : valueItems[item.Index];
                XElement anItem = new XElement("Item",
                            new XAttribute("text", item.itemText), new XAttribute("value", itemValue));
                ielList.Add(anItem);
            }
            return ielList.ToString();
        }

        /// <summary>
        /// New-policy builder: turns the type's metadata rows into QuestionAnswer objects and fills
        /// the holders. Pending answers survive the reset, so each topic starts with a pending Yes
        /// unless the user already gave one.
        /// </summary>
        protected void GetDynamicQA(string TypeId)
        {
            InitializeQuestionHolders(false);
            DataTable Questions = GetQuestionsForGovType(TypeId);
            
            if (Questions.Rows.Count>0)
            {       
                
                foreach (DataRow question in Questions.Rows)
                {

                    Guid QuestionId = new Guid(CoreCommon.xc2string(question["xcDynamicQuestionID"]));
                    QuestionAnswer qa = new QuestionAnswer();
                    // Metadata strings are HTML-encoded before storing; the question text is
                    // already encoded by GetResourceText.
                    string controlSrc = Encoder.HtmlEncode(question["ControlSrc"].ToString());
                    string questionText = GetResourceText(question["QuestionText"].ToString(), question["ResourceCode"].ToString());
                    string contractColumn = Encoder.HtmlEncode(question["DataContractColumn"].ToString());
                    string contractCode = Encoder.HtmlEncode(question["JobSubCode"].ToString());
                    string validationCode = Encoder.HtmlEncode(question["ValidationCode"].ToString());
                    string enableOnParentValue = Encoder.HtmlEncode(question["EnableOnParentValue"].ToString());

                    qa.QuestionId = QuestionId;
                    qa.ControlId = "dq" + QuestionId.ToString();
                    qa.ControlSrc = controlSrc;
                    qa.QuestionText = questionText;
                    qa.ContractColumn = contractColumn; // xml column name of data contract
                    qa.ContractCode = contractCode;    // Description of job subcodes or data control
                    qa.ValidationCode = validationCode; // validation codes that must execute for topic answer (note: enabled/disabled controls always validated)                    
                    qa.EnableWhenParentValueIs = enableOnParentValue;
                    qa.AnswersHaveChanged = false;
                    qa.AnswerText = ""; // is display value, ie Yes, No, 123 something dddd
                    qa.Required = false;
                    // Children start disabled; LoadDynamicQA decides their enablement from the
                    // parent answer when it shows them.
                    qa.Enabled = false;

                    if (question["IsRequired"] != System.DBNull.Value)
                        qa.Required = Convert.ToBoolean(question["IsRequired"]);                    

                    switch (qa.ControlSrc)
                    {
                        case "xcDQListBoxQuestion.ascx":
                        case "xcDQComboBoxQuestion.ascx":
                            qa.ListItems = Encoder.HtmlEncode(GetListInfo(qa.ContractColumn));
                            break;
                    }

                    string dataType = question["DataType"].ToString();
                    bool isTopic = false;
                    Guid topicGuid = Guid.Empty;
                    Guid parentGuid = Guid.Empty;

                    // A DBNull flag leaves the question as a non-topic.
                    if (question["IsTopic"] != System.DBNull.Value) 
                        isTopic = Convert.ToBoolean(question["IsTopic"]);                    
                        
                    if (question["TopicQuestionId"] != System.DBNull.Value)                    
                        topicGuid = new Guid(galsaRio.Logic.CoreCommon.xc2string(question["TopicQuestionId"]));

                    if (question["ParentQuestionId"] != System.DBNull.Value)
                        parentGuid = new Guid(galsaRio.Logic.CoreCommon.xc2string(question["ParentQuestionId"]));

                    // Unknown data type names are treated as strings.
                    switch (dataType)
                    {
                        case "String":
                            qa.DataType = xcDQDataTypes.String;
                            break;
                        case "Integer":
                            qa.DataType = xcDQDataTypes.Integer;
                            break;
                        case "Double":
                            qa.DataType = xcDQDataTypes.Double;                            
                            break;
                        case "Date":
                            qa.DataType = xcDQDataTypes.Date;                            
                            break;
                        case "Currency":
                            qa.DataType = xcDQDataTypes.Currency;                                                        
                            break;
                        case "Boolean":
                            qa.DataType = xcDQDataTypes.Boolean;                            
                            break;
                        default:
                            qa.DataType = xcDQDataTypes.String;                            
                            break;
                    }

                    // Topics are enabled and default to Yes, so a new policy shows each topic's
                    // children immediately.
                    if (isTopic)
                    {
                        qa.Enabled = true;
                        TopicQuestionGuids.Add(qa.QuestionId);
                        xcDQAnswers dqAI = new xcDQAnswers();
                        dqAI.Value = true;                        
                        dqAI.Text = xcAdminResources.yes;
                        if (!PendingTopicAnswers.ContainsKey(qa.ControlId))
                        {                            
                            PendingTopicAnswers.Add(qa.ControlId, dqAI);
                        }
                    }
                    
                    if (topicGuid != Guid.Empty)
                    {
                        // Track children questions by topic guid
                        if (!TopicChildHierarchy.ContainsKey(topicGuid))
                            TopicChildHierarchy.Add(topicGuid, new List<Guid>());
                        List<Guid> dcomps = TopicChildHierarchy[topicGuid];
                        dcomps.Add(qa.QuestionId);
                        TopicChildHierarchy[topicGuid] = dcomps;
                    }

                    if (parentGuid != Guid.Empty)
                    {
                        // Track parent question guid by child question guid
                        if (!ChildParentHierarchy.ContainsKey(qa.QuestionId))
                            ChildParentHierarchy.Add(qa.QuestionId, parentGuid);

                        // Track controlids associated with question guids
                        if (!ControlToGuid.ContainsKey(qa.ControlId))
                            ControlToGuid.Add(qa.ControlId, qa.QuestionId);                        
                    }
                    
                    QuestionAndAnswers.Add(qa.QuestionId, qa);
                }
            }
        }

        /// <summary>
        /// Decides whether a child question is enabled from its parent's current answer: a pending
        /// topic answer first, then a pending child answer, then the stored one. The child must
        /// have an entry in ChildParentHierarchy.
        /// </summary>
        protected bool IsControlEnabled(Guid ChildControlId)
        {            
            bool boolValue = true;

            // Get parent control id by child control guid
            Guid parentGuid = ChildParentHierarchy[ChildControlId];
            
            // get control info
            QuestionAnswer parentqa = QuestionAndAnswers[parentGuid]; 
            QuestionAnswer childqa = QuestionAndAnswers[ChildControlId];

            // Evaluate appropriate value of parent
            object value;

            if (PendingTopicAnswers.ContainsKey(parentqa.ControlId))
                value = PendingTopicAnswers[parentqa.ControlId].Value;
            else if (PendingChildAnswers.ContainsKey(parentqa.ControlId))
                value = PendingChildAnswers[parentqa.ControlId].Value;
            else
                value = parentqa.AnswerValue;

            // A String parent enables the child when its answer is a case-insensitive substring of
            // EnableWhenParentValueIs; an empty answer disables it. Example: "DAILY,WEEKLY" with
            // answer "weekly" enables. A Boolean parent enables on true; other types leave the
            // child enabled.
            switch (parentqa.DataType)
            {
                case xcDQDataTypes.String:
                    string answerValue = galsaRio.Logic.CoreCommon.xc2string(value);
                    boolValue = (answerValue == "") ? false : childqa.EnableWhenParentValueIs.ToLower().Contains(answerValue.ToLower());
                    break;
                case xcDQDataTypes.Boolean:
                    boolValue = galsaRio.Logic.CoreCommon.xc2Bool(value); // Enabled only accepts boolean value, so pass if true for everything else
                    break;
            }

            return boolValue;
        }

        /// <summary>
        /// Creates the child controls of topic TopicNum (one-based) and returns whether any answer
        /// is shown. With bLoadSectionHeader the topic label and Yes/No buttons are set from the
        /// pending or stored topic answer; without it the buttons keep their posted state. TopicNum
        /// below 1 creates nothing.
        /// </summary>
        protected bool LoadDynamicQA(int TopicNum, bool bLoadSectionHeader)
        {
            bool answersProvided = false;
            bool isTopicTrue = false;
            if (TopicNum < 1)
                return false;

            if (TopicNum < 1 || TopicQuestionGuids.Count==0)
            {
                lblSectionQuestion.Visible = false;
                dqAnswerYes.Visible = false;
                dqAnswerNo.Visible = false;
                return false;
            }
            int Topic = TopicNum-1;

            lblSectionQuestion.Visible = true;
            dqAnswerYes.Visible = true;
            dqAnswerNo.Visible = true;

            QuestionAnswer tqa = QuestionAndAnswers[TopicQuestionGuids[Topic]];

            // A pending topic answer wins over the stored one; a missing answer shows as No.
            if (PendingTopicAnswers.ContainsKey(tqa.ControlId))
                isTopicTrue = galsaRio.Logic.CoreCommon.xc2Bool(PendingTopicAnswers[tqa.ControlId].Value);
            else if (tqa.AnswerValue != null && tqa.AnswerValue!=System.DBNull.Value)
                isTopicTrue = galsaRio.Logic.CoreCommon.xc2Bool(tqa.AnswerValue);            

            if (bLoadSectionHeader)
            {
                lblSectionQuestion.Text = Encoder.HtmlEncode(tqa.QuestionText);
                dqAnswerYes.Checked = isTopicTrue;
                dqAnswerNo.Checked = !isTopicTrue;
                answersProvided = true;
            }
            else
            {
                if (dqAnswerYes.Checked || dqAnswerNo.Checked)
                    answersProvided = true;
            }

            // set defaults from data contract (where applicable)                                    
            if (CurrentPolicyId == -1)
            {
                // Only new policies get contract defaults; in edit mode the stored answers stand.
                SetDataContractDefaultValues(Topic, false);
            }

            foreach (Guid guid in TopicChildHierarchy[tqa.QuestionId])
            {
                QuestionAnswer cqa = QuestionAndAnswers[guid];
                // Enablement is recomputed each time because the parent answer may have changed
                // since the last request.
                cqa.Enabled = IsControlEnabled(cqa.QuestionId);
                QuestionAndAnswers[guid] = cqa;

                string ascx = xcDynamicControlPath + cqa.ControlSrc;
                // The loaded control must implement IxcDQControls and derive from xcDQBase, as the
                // casts below require.
                UserControl control = LoadControl(ascx) as UserControl;
                // Using the question's control id lets pending answers, ControlToGuid and
                // FindControlRecursive find this control again.
                control.ID = cqa.ControlId;
                phDynamicControls.Controls.Add(control);

                IxcDQControls xcDQAnswer = (IxcDQControls)control;
                xcDQAnswer.Id = control.ID;
                xcDQAnswer.Required = cqa.Required;
                xcDQAnswer.QuestionText = cqa.QuestionText;
                xcDQAnswer.ListItems = cqa.ListItems;
                xcDQAnswer.Enabled = IsControlEnabled(cqa.QuestionId);


                // A pending value takes precedence; the stored answer is shown only while the
                // control is enabled.
                if (PendingChildAnswers.ContainsKey(control.ID))
                {
                    xcDQAnswers x = PendingChildAnswers[control.ID];
                    xcDQAnswer.AnswerValue = x.Value;
                    xcDQAnswer.AnswerText = x.Text;
                }
                else if (xcDQAnswer.Enabled && cqa.AnswerValue != null && cqa.AnswerValue != System.DBNull.Value)
                {                    
                    answersProvided = true;
                    xcDQAnswer.AnswerText = cqa.AnswerText;
                    xcDQAnswer.AnswerValue = cqa.AnswerValue;
                    cqa.AnswerText = xcDQAnswer.AnswerText;
                }

                ((xcDQBase)control).DynamicQuestionOnChange += new DynamicQuestionDataChangedEventHandler(MyControl_OnChanged);
                // Library list questions also raise a browse event, which hands the cache key to
                // this control.
                if (ascx.Contains("xcDQLibraryListQuestion"))
                {
                    ((xcDQLibraryListQuestion)control).DynamicLibraryListEvent += new xcDQLibraryListQuestion.DynamicLibraryListEventHandler(LibraryBrowserEvent);
                }
                DynamicControlLoaded = true;
            }
            return answersProvided;
        }

        /// <summary>
        /// Every child control change goes through TrackQuestionChanges, so dependent questions are
        /// re-evaluated at once.
        /// </summary>
        protected void MyControl_OnChanged(object sender, DynamicQuestionDataChangedEventArgs e) 
        {                        
            TrackQuestionChanges(e.ControlId, e.text, e.value);
        }

        /// <summary>
        /// Stores the cache key and the raising control's id in ViewState for GetCacheParameters,
        /// then calls the page's SetTimerValues with (true, true).
        /// </summary>
        protected void LibraryBrowserEvent(object sender, xcDQLibraryListQuestion.DynamicLibraryListEventArgs e)
        {
            xcGovernancePolicy govPage = (xcGovernancePolicy)Page;
            cacheID = e.cacheId;
            childControlId = e.controlId;
            govPage.SetTimerValues(true, true);
        }

        /// <summary>
        /// Builds the review DataSet: ParentQuestions holds the policy name, the type (new policies
        /// only) and one row per topic; Questions holds each topic's children with ParentQuestionId
        /// set to the topic's QuestionId. Only committed answers appear.
        /// </summary>
        protected DataSet loadDynamicGridWithQuestionAnswers()
        {
            DataTable resultQA = new DataTable("ParentQuestions");
            resultQA.Columns.Add(new DataColumn("QuestionId", typeof(Guid)));
            resultQA.Columns.Add(new DataColumn("Question", typeof(string)));
            resultQA.Columns.Add(new DataColumn("Answer", typeof(Object)));
            resultQA.Columns.Add(new DataColumn("IsTopic", typeof(int)));

            DataTable resultChildQA = new DataTable("Questions");            
            resultChildQA.Columns.Add(new DataColumn("ParentQuestionId", typeof(Guid)));
            resultChildQA.Columns.Add(new DataColumn("QuestionId", typeof(Guid)));
            resultChildQA.Columns.Add(new DataColumn("Question", typeof(string)));
            resultChildQA.Columns.Add(new DataColumn("Answer", typeof(Object)));
            resultChildQA.Columns.Add(new DataColumn("IsTopic", typeof(int)));

            DataRow drPolicyName = resultQA.NewRow();            
            drPolicyName["QuestionId"] = new Guid();
            drPolicyName["Question"] = lblGovPolicy.Text;
            // The name typed on the start step is shown once validated; otherwise the name the
            // wizard opened with.
            drPolicyName["Answer"] = ChangedPolicyName == ""?CurrentPolicyName:ChangedPolicyName;
            drPolicyName["IsTopic"] = 1;
            resultQA.Rows.Add(drPolicyName);

            if (CurrentPolicyId == -1)
            {
                drPolicyName = resultQA.NewRow();
                drPolicyName["QuestionId"] = new Guid();
                drPolicyName["Question"] = lblType.Text;
                // The type row reads the radio list, which only has a selection when creating a
                // policy.
                drPolicyName["Answer"] = rbTypeQuestion.SelectedItem.Text;
                drPolicyName["IsTopic"] = 1;
                resultQA.Rows.Add(drPolicyName);                
            }

            foreach (Guid topicGuid in TopicQuestionGuids)
            {
                QuestionAnswer tqa = QuestionAndAnswers[topicGuid];
                DataRow drTopicQA = resultQA.NewRow();
                drTopicQA["QuestionId"] = tqa.QuestionId;
                drTopicQA["Question"] = tqa.QuestionText;
                // A topic without a committed answer shows the localized No; otherwise its
                // AnswerText.
                drTopicQA["Answer"] = tqa.AnswerValue == null ? xcAdminResources.no : tqa.AnswerText;
                drTopicQA["IsTopic"] = 1;
                resultQA.Rows.Add(drTopicQA);

                foreach (Guid childGuid in TopicChildHierarchy[tqa.QuestionId])
                {                    
                    QuestionAnswer cqa = QuestionAndAnswers[childGuid];
                    DataRow drChildQA = resultChildQA.NewRow();
                    drChildQA["ParentQuestionId"] = tqa.QuestionId;
                    drChildQA["QuestionId"] = cqa.QuestionId;
                    drChildQA["Question"] = cqa.QuestionText;
                    drChildQA["Answer"] = cqa.AnswerText;
                    drChildQA["IsTopic"] = 0;
                    resultChildQA.Rows.Add(drChildQA);
                }
            }

            return new DataSet { Tables = { resultQA, resultChildQA } };
        }

        protected void grdReview_PreRender(object sender, EventArgs e)
        {
            // Runs before rendering so expand buttons of rows without children are already hidden.
            HideExpandColumnRecursive(grdReview.MasterTableView);
            
        }

        /// <summary>
        /// Handles the grid's ExpandAll and CollapseAll commands and swaps which of the two buttons
        /// is visible.
        /// </summary>
        protected void grdReview_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (e.CommandName=="ExpandAll" || e.CommandName=="CollapseAll")
            {
                bool boolExpand = e.CommandName=="ExpandAll" ? true : false;
                foreach (GridDataItem item in grdReview.Items)
                {
                    // Rows keyed with the empty Guid, the policy name and type rows built in
                    // loadDynamicGridWithQuestionAnswers, are not expanded; every other row
                    // follows the command.
                    if (item.OwnerTableView.DataKeyValues[item.ItemIndex]["QuestionId"].ToString() != "00000000-0000-0000-0000-000000000000") 
                        item.Expanded = boolExpand;
                }
                GridCommandItem parent = e.Item as GridCommandItem;
                RadButton btnCollapse = (RadButton)parent.FindControl("CollapseAll");
                btnCollapse.Visible = boolExpand;
                RadButton btnExpand = (RadButton)parent.FindControl("ExpandAll");
                btnExpand.Visible = !btnCollapse.Visible;
                updWizard.Update();
            }
        }

        /// <summary>
        /// Hides the expand cell and nested row of each nested view item in controls whose detail
        /// table has no rows. The foreach casts every entry of controls to GridItem.
        /// </summary>
        public void HideExpandColumnRecursive(ControlCollection controls)
        {
            foreach (GridItem control in controls)
            {
                GridNestedViewItem item = control as GridNestedViewItem;
                if (item != null)
                {
                    foreach (GridTableView nestedView in item.NestedTableViews)
                    {
                        if (nestedView.Items.Count == 0)
                        {
                            TableCell cell = ((GridEditableItem)nestedView.ParentItem)["ExpandColumn"];
                            cell.Controls[0].Visible = false;
                            cell.Text = " ";
                            item.Visible = false;                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same hiding for a table view, recursing into nested views that have detail tables so
        /// deeper levels are handled too.
        /// </summary>
        public void HideExpandColumnRecursive(GridTableView tableView)
        {
            foreach (GridItem item in tableView.GetItems(GridItemType.NestedView))
            {
                GridNestedViewItem nestedItem = (GridNestedViewItem)item;
                foreach (GridTableView nestedView in nestedItem.NestedTableViews)
                {
                    if (nestedView.Items.Count == 0)
                    {
                        TableCell cell = ((GridEditableItem)nestedView.ParentItem)["ExpandColumn"];
                        cell.Controls[0].Visible = false;
                        cell.Text = " ";
                        nestedItem.Visible = false;
                    }

                    if (nestedView.HasDetailTables)
                    {
                        HideExpandColumnRecursive(nestedView);
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds the step list and refreshes its panel; refresh adds topic and review rows,
        /// review selects the last row.
        /// </summary>
        protected void LoadQuestionsToSideBarList(bool refresh, bool review)
        {
            SideBarList.DataSource = BindQuestionsToSideBarList(refresh, review);
            SideBarList.DataBind();
            updSideBar.Update();            
        }

        /// <summary>
        /// Builds the step list: the start row always, and with refresh one row per topic plus a
        /// Review row. Page holds the values SideBarList_ItemCommand switches on: "pst", the
        /// one-based topic number, and "Review".
        /// </summary>
        protected DataTable BindQuestionsToSideBarList(bool refresh, bool review)
        {            
            DataTable dataTable = new DataTable();            
            dataTable.Columns.Add(new DataColumn("PageId", typeof(int)));
            dataTable.Columns.Add(new DataColumn("Page", typeof(string)));
            dataTable.Columns.Add(new DataColumn("Question", typeof(string)));
            dataTable.Columns.Add(new DataColumn("ImagePath", typeof(string)));

            DataRow drBind = dataTable.NewRow();
            int pageId = 1;
            drBind["PageId"] = pageId;
            drBind["Page"] = "pst";
            drBind["Question"] = string.Format("Governance Policy Name {0}", txtGovPolicyName.Text);
            // The start step shows a check mark only with both a name and a type; otherwise a red
            // question mark.
            drBind["ImagePath"] = ((!string.IsNullOrEmpty(txtGovPolicyName.Text)) && CurrentTypeId != "") ? ControlPointUrlPath + "\\Images\\checkmark.gif" : ControlPointUrlPath + "\\Images\\redquestionmark.gif";
            dataTable.Rows.Add(drBind);

            if (refresh)
            {
                pageId++;

                if (TopicQuestionGuids.Count > 0)
                for (int i = 0; i < TopicQuestionGuids.Count; i++)
                {
                    string sortImage = ControlPointUrlPath + "\\Images\\redquestionmark.gif";
                    QuestionAnswer cqa = QuestionAndAnswers[TopicQuestionGuids[i]];

                    // A topic shows a check mark once it has a committed answer.
                    if (cqa.AnswerValue != null)
                    {
                        sortImage = ControlPointUrlPath + "\\Images\\checkmark.gif";
                    }

                    drBind = dataTable.NewRow();
                    drBind["PageId"] = pageId + i;
                    drBind["Page"] = (i+1);
                    drBind["Question"] = cqa.QuestionText;
                    drBind["ImagePath"] = sortImage;
                    dataTable.Rows.Add(drBind);
                }

                drBind = dataTable.NewRow();
                pageId++;
                drBind["PageId"] = pageId;
                drBind["Page"] = "Review";
                drBind["Question"] = "Review";
                drBind["ImagePath"] = ControlPointUrlPath + "\\Images\\checkvalues.gif";
                dataTable.Rows.Add(drBind);
            }                                                
            
            // Review selects the last row; otherwise the row before ActiveStepIndex. Example:
            // ActiveStepIndex 3 (second topic) selects row 2, since row 0 is the start step.
            SideBarList.SelectedIndex = review ? dataTable.Rows.Count - 1 : ActiveStepIndex > 0 ? ActiveStepIndex - 1 : 0;
            
           return dataTable;
        }

        protected void grdReview_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {            
            // The grid is always rebuilt from the current committed answers.
            grdReview.DataSource = loadDynamicGridWithQuestionAnswers();            
        }

        protected void grdReview_ItemDataBound(object sender, GridItemEventArgs e)
        {
        }

        /// <summary>
        /// Choosing a type rebuilds the questions for it. Next stays disabled until a type with at
        /// least one topic is chosen; then the label reads Question 1 of topics + 1 and the sidebar
        /// lists the topics.
        /// </summary>
        protected void rbTypeQuestion_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblSteps.Text = Encoder.HtmlEncode("Question 1");
            LoadQuestionsToSideBarList(false, false);
            btnNext.Enabled = false;
            
            CurrentTypeId = "";
            CurrentTypeInfo = new GovTypeInfo();
            
            // SelectedIndex -1 means no selection, so type id and info stay empty.
            if (rbTypeQuestion.SelectedIndex > -1)
            {
                CurrentTypeId = rbTypeQuestion.SelectedValue;
                CurrentTypeInfo = GetGovernanceTypeInfo(CurrentTypeId);

                this.GetDynamicQA(CurrentTypeId);
                
                btnNext.Enabled = TopicQuestionGuids.Count > 0 ? true : false;

                if (btnNext.Enabled)
                {
                    // Example: a type with 3 topics gives "Question 1 of 4", the start step
                    // counting as question 1.
                    lblSteps.Text = Encoder.HtmlEncode(string.Format(wizQuestionCount, "1", (TopicQuestionGuids.Count + 1).ToString()));
                    LoadQuestionsToSideBarList(true, false);
                }                
            }
        }

        protected void txtGovPolicyName_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Re-evaluates Next after the name or type changed. New policies need a non-blank name and
        /// a type with topics; edit mode needs only a non-blank name. Both the input and button
        /// panels are refreshed.
        /// </summary>
        protected void checkPolicyNameTypeSettings()
        {
            if (CurrentPolicyId == -1)
            {
                lblSteps.Text = Encoder.HtmlEncode("Question 1");
                LoadQuestionsToSideBarList(false, false);
                btnNext.Enabled = false;
                
                CurrentTypeId = "";
                CurrentTypeInfo = new GovTypeInfo();

                if (rbTypeQuestion.SelectedIndex > -1)
                {
                    CurrentTypeId = rbTypeQuestion.SelectedValue;
                    CurrentTypeInfo = GetGovernanceTypeInfo(CurrentTypeId);

                    this.GetDynamicQA(CurrentTypeId);

                    if (!string.IsNullOrEmpty(txtGovPolicyName.Text.Trim()))
                        btnNext.Enabled = TopicQuestionGuids.Count > 0 ? true : false;

                    if (btnNext.Enabled)
                    {
                        lblSteps.Text = Encoder.HtmlEncode(string.Format(wizQuestionCount, "1", (TopicQuestionGuids.Count + 1).ToString()));
                        LoadQuestionsToSideBarList(true, false);
                    }
                }
            }
            else
            {
                btnNext.Enabled = (!string.IsNullOrEmpty(txtGovPolicyName.Text.Trim()));
            }
            updPolicyAndType.Update();
            updNavButtons.Update();
        }

        /// <summary>
        /// Records the topic's Yes/No as pending. No also queues a null for every child, while Yes
        /// refills empty children with contract defaults, even those changed before. The loaded
        /// children are then enabled or disabled to match.
        /// </summary>
        protected void dqAnswer_CheckedChanged(object sender, EventArgs e)
        {
            bool boolValue = dqAnswerYes.Checked ? true : false;
            // currentTopic must be 1 or more here, since the buttons only exist on a topic step.
            QuestionAnswer tqa = QuestionAndAnswers[TopicQuestionGuids[currentTopic-1]];
            UpdatePendingChanges(tqa.ControlId, dqAnswerYes.Checked ? dqAnswerYes.Text : dqAnswerNo.Text, boolValue, true);            
            if (!boolValue)
            {
                foreach (Guid guid in TopicChildHierarchy[tqa.QuestionId])
                {
                    QuestionAnswer cqa = QuestionAndAnswers[guid];
                    UpdatePendingChanges(cqa.ControlId, "", null, false);
                }
            }
            else
            {
                this.SetDataContractDefaultValues(currentTopic - 1, true);
            }
            this.ToggleChildControls(boolValue, phDynamicControls.Controls);
            updWizard.Update();            
        }

        /// <summary>
        /// Applies a topic's Yes/No to its loaded children: each is enabled only when the topic is
        /// Yes and its own parent condition holds. Disabled ones are blanked on screen; enabled
        /// ones get their committed answer back. Each control's Id must be in ControlToGuid.
        /// </summary>
        protected void ToggleChildControls(bool enabled, ControlCollection controls)
        {
            foreach (Control ctrl in controls)
            {
                IxcDQControls xcDQAnswer = ctrl as IxcDQControls;
                if (xcDQAnswer != null)
                {
                    Guid guid = ControlToGuid[xcDQAnswer.Id];
                    QuestionAnswer cqa = QuestionAndAnswers[guid];
                    cqa.Enabled = enabled && IsControlEnabled(guid);
                    QuestionAndAnswers[guid] = cqa;
                    
                    xcDQAnswer.Enabled = cqa.Enabled;
                    if (!cqa.Enabled)
                    {                        
                        xcDQAnswer.AnswerValue = null;
                        xcDQAnswer.AnswerText = "";
                    }
                    else
                    {
                        xcDQAnswer.AnswerValue = cqa.AnswerValue;
                        cqa.AnswerText = xcDQAnswer.AnswerText;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search comparing IDs case-insensitively; returns the first match, the
        /// starting control included, or null.
        /// </summary>
        protected System.Web.UI.Control FindControlRecursive(Control ctrl, string ControlId) 
        { 
            if (string.Compare(ctrl.ID, ControlId, true) == 0) 
                return ctrl;

            foreach (Control child in ctrl.Controls) 
            {
                Control foundControl = FindControlRecursive(child, ControlId); 
                if (foundControl != null) 
                    return foundControl;
            }
            return null; 
        }

        /// <summary>
        /// Writes the folder chosen in the library browser into the first dynamic control whose
        /// UniqueID contains ControlId, then records it as a pending answer so dependent children
        /// are re-evaluated.
        /// </summary>
        protected void PopulateLibraryListUserControl(string LibraryList, string ControlId) 
        {
            foreach (Control ctrl in phDynamicControls.Controls)
            {
                IxcDQControls xcDQAnswer = ctrl as IxcDQControls;
                if (xcDQAnswer != null)
                {
                    if (ctrl.UniqueID.Contains(ControlId))
                    {
                        xcDQAnswer.AnswerValue = LibraryList;
                        break;
                    }
                }
            }
            // The folder string serves as both display text and value of the pending answer.
            TrackQuestionChanges(ControlId, LibraryList, LibraryList);            
        }

        /// <summary>
        /// Creates or replaces the pending entry for ControlId in the topic or child dictionary,
        /// storing HTML-encoded text and the raw value. A null value is still kept as an entry and
        /// so overrides a stored answer.
        /// </summary>
        protected void UpdatePendingChanges(string ControlId, string text, object value, bool isTopic)
        {
            xcDQAnswers dqAI = new xcDQAnswers();
            if (isTopic)
            {
                if (!PendingTopicAnswers.ContainsKey(ControlId))
                {
                    PendingTopicAnswers.Add(ControlId, dqAI);
                }
                dqAI = PendingTopicAnswers[ControlId];
            }
            else
            {
                if (!PendingChildAnswers.ContainsKey(ControlId))
                {
                    PendingChildAnswers.Add(ControlId, dqAI);
                }
                dqAI = PendingChildAnswers[ControlId];
            }
            
            dqAI.Text = Encoder.HtmlEncode(text);
            dqAI.Value = value;

            if (isTopic)
                PendingTopicAnswers[ControlId] = dqAI;
            else
                PendingChildAnswers[ControlId] = dqAI;
        }

        /// <summary>
        /// Handles a changed child answer: records it as pending, enables Next, and re-evaluates
        /// every question whose parent is this one. ControlId must be in ControlToGuid.
        /// </summary>
        protected void TrackQuestionChanges(string ControlId, string text, object value)
        {
            UpdatePendingChanges(ControlId, text, value, false);
            btnNext.Enabled = true;
            Guid ControlQuestionId = ControlToGuid[ControlId];
            // Dependents are found by scanning ChildParentHierarchy for entries whose parent is
            // this question.
            var query = ChildParentHierarchy.Where(p => p.Value == ControlQuestionId).Select(p => p.Key).ToList();
            foreach (Guid childGuid in query)
            {
                QuestionAnswer cqa = QuestionAndAnswers[childGuid];
                
                Control Ctrlx = FindControlRecursive(phDynamicControls, cqa.ControlId);
                bool isControlEnabled = IsControlEnabled(childGuid);
                // Dependents without a loaded control are skipped.
                if (Ctrlx != null)
                {
                    IxcDQControls xcDQAnswer = (IxcDQControls)Ctrlx;
                    // A dependent that becomes disabled is blanked and given a pending null, so
                    // its old value is not committed later.
                    if (!isControlEnabled)
                    {                            
                        xcDQAnswer.AnswerValue = null;
                        xcDQAnswer.AnswerText = "";
                        UpdatePendingChanges(cqa.ControlId, "", null, false);
                    }
                    else
                    {
                        xcDQAnswer.AnswerValue = cqa.AnswerValue;
                        cqa.AnswerText = xcDQAnswer.AnswerText;
                    }
                    xcDQAnswer.Enabled = isControlEnabled;
                }
            }            
            updWizard.Update();
        }

        /// <summary>
        /// Copies pending child values back into loaded controls, matching entries by each
        /// control's UniqueID.
        /// </summary>
        protected void PopulateUserControlChanges()
        {
            foreach (Control ctrl in phDynamicControls.Controls)
            {
                IxcDQControls xcDQAnswer = ctrl as IxcDQControls;
                if (xcDQAnswer != null)
                {
                    if (PendingChildAnswers.ContainsKey(ctrl.UniqueID))
                    {
                        xcDQAnswers x = PendingChildAnswers[ctrl.UniqueID];                        
                        xcDQAnswer.AnswerValue = x.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Finish and Save are exclusive: Finish appears exactly when Save is hidden.
        /// </summary>
        protected void SetNavigateButtons(bool bBack, bool bNext, bool bSkip, bool bSave, bool bCancel)
        {
            btnCancel.Visible = bCancel;
            btnBack.Visible = bBack;
            btnNext.Visible = bNext;
            btnSkip.Visible = bSkip;
            btnSave.Visible = bSave;
            btnFinish.Visible = !bSave;
        }

        protected void SideBarList_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Example: for a new policy with ActiveStepIndex 3, rows 0 to 2 are links and later
            // rows are disabled.
            LinkButton btnQuestion = (LinkButton)e.Item.FindControl("btnQuestion");
            // Only jump to answered questions if creating policy
            btnQuestion.Enabled = (CurrentPolicyId == -1) ? (e.Item.ItemIndex < ActiveStepIndex) : true;
        }

        /// <summary>
        /// Jumps to a step without validation. Uncommitted child answers are discarded and the
        /// controls rebuilt for the target step; committed answers and pending topic answers are
        /// kept.
        /// </summary>
        protected void SideBarList_ItemCommand(object source, DataListCommandEventArgs e)
        {
            if (e.CommandName != "Select")
                return;
            string Page_str = e.CommandArgument.ToString();
            
            bool bBack = true;
            bool bNext = true;
            bool bSkip = true;
            bool bSave = true;
            
            ActiveStepIndex = 0;
            int intPage = 0;
            currentTopic = 0;

            DynamicControlLoaded = false; 
            phDynamicControls.Controls.Clear();
            PendingChildAnswers = new Dictionary<string, xcDQAnswers>();
            btnNext.Enabled = true;
            int activeStepCount = 1;

            switch (Page_str)
            {
                case "pst":
                    intPage = vwWizardPolicyStartIndex; 
                    ActiveStepIndex = 1;
                    bBack = false;
                    bSkip = false;
                    break;
               case "Review":
                    intPage = vwWizardFinishIndex; 
                    // Review is step topic count + 1, the same value the Next path reaches after
                    // the last topic.
                    ActiveStepIndex = TopicQuestionGuids.Count + activeStepCount;
                    grdReview.Rebind();
                    bNext = false;
                    bSkip = false;
                    bSave = false;
                    break;
              default:
                    // Any other argument must be a topic number; Convert.ToInt32 throws on other
                    // text.
                    currentTopic = Convert.ToInt32(Page_str);                    
                    ActiveStepIndex = currentTopic + activeStepCount;
                    intPage = vwWizardQAIndex;
                    LoadDynamicQA(currentTopic, true);
                    break;
            }

            if (mvWizardMain.ActiveViewIndex != intPage) mvWizardMain.ActiveViewIndex = intPage; 

            int index = 1;
            // Without topics there is no step count, and the label is left empty.
            int stepCount = TopicQuestionGuids.Count == 0 ? 0 : TopicQuestionGuids.Count + index;            
            lblSteps.Text = Encoder.HtmlEncode((ActiveStepIndex > 0 && stepCount > 0) ? string.Format(wizQuestionCount, ActiveStepIndex.ToString(), stepCount.ToString()) : "");
            
            SetNavigateButtons(bBack, bNext, bSkip, bSave, true);
            updWizard.Update();

        }


        /// <summary>
        /// Shared click handler: the button's CommandName (Start, Cancel, Back, Next, Skip, Save or
        /// Finish) selects the action.
        /// </summary>
        protected void btnNavigate_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            
            NavigateWizard(btn.CommandName);
        }

        /// <summary>
        /// Central step engine. Each action sets the target view, ActiveStepIndex and button flags;
        /// actions that stay in the wizard then refresh sidebar, view and step label together at
        /// the end.
        /// </summary>
        protected void NavigateWizard(string action)
        {
            bool bSideBarRefresh = true;
            bool bBack = true;
            bool bNext = true;
            bool bSkip = true;
            bool bSave = true;

            List<string> errors = new List<string> ();
            
            // Every action starts from an empty placeholder; branches that land on a topic reload
            // its controls with LoadDynamicQA.
            ActiveStepIndex = 0;
            DynamicControlLoaded = false;
            phDynamicControls.Controls.Clear();
            btnNext.Enabled = true;

            int activeStepCount = 1;
            int intPage = 0;

            switch (action)
            {
                case "Start":
                    ChangedPolicyName = "";
                    // New policy: empty start form without Back or Skip. Edit: skip the start
                    // step, load the stored answers and show topic 1 as step 2.
                    if (CurrentPolicyId == -1)
                    {                        
                        intPage = vwWizardPolicyStartIndex; 
                        ActiveStepIndex = 1;
                        txtGovPolicyName.Text = "";
                        bBack = false;                        
                        bSkip = false;
                        bSideBarRefresh = false;
                    }
                    else // Edit
                    {
                        intPage = vwWizardQAIndex;
                        bBack = true;
                        bNext = true;
                        bSkip = true;
                        currentTopic = 1; 
                        txtGovPolicyName.Text = CurrentPolicyName;
                        this.GetDynamicPolicyQA(CurrentPolicyId.ToString(), CurrentTypeId);                        
                        LoadDynamicQA(currentTopic, true);
                        ActiveStepIndex = 2;
                    }
                    break;
                case "Cancel":
                    // With committed changes a client radconfirm asks first and its callback
                    // confirmSavePendingCallBackFn decides; without changes the wizard reports
                    // cancellation straight away. Either way the method returns before sidebar and
                    // view are touched.
                    if (AnswersHaveChanged)
                    {
                        string confirmValue = "radconfirm('Changes Pending... Select Ok to save changes and continue or select cancel to continue without saving changes',confirmSavePendingCallBackFn);";
                        ScriptManager.RegisterStartupScript(btnCancel, typeof(string), "Confirm Cancel Wizard", confirmValue, true);
                        ValidationErrors = new List<string>();
                        updNavButtons.Update();
                    }                        
                    else
                    {
                        if (WizardCompleted != null)
                        {
                            WizardCompleted(this, new WizardCompleteArgs(true, CurrentPolicyName));
                        }
                    }
                    return;
                case "Back":
                    // need to know active view
                    switch (mvWizardMain.GetActiveView().ID)
                    {
                        case "vwWizardQA":
                            // Back from the first topic returns to the start step.
                            if (currentTopic == 1) // First question
                            {
                                intPage = vwWizardPolicyStartIndex; 
                                ActiveStepIndex = 1;
                                bBack = false;
                                bSkip = false;
                            }
                            else
                            {
                                intPage = vwWizardQAIndex;
                                ActiveStepIndex = --currentTopic + activeStepCount;
                                LoadDynamicQA(currentTopic, true);
                            }
                            break;
                        // From review, Back returns to the last topic, or to the start step when
                        // the type has no topics.
                        case "vwWizardFinish":
                            ActiveStepIndex = 1;
                            intPage = vwWizardPolicyStartIndex; 
                            bBack = false;
                            if (TopicQuestionGuids.Count > 0)
                            {
                                intPage = vwWizardQAIndex;
                                currentTopic = TopicQuestionGuids.Count;
                                ActiveStepIndex = currentTopic + activeStepCount;
                                LoadDynamicQA(currentTopic, true);
                                bBack = true;
                            }
                            break;
                    }
                    break;
                case "Next":
                case "Skip":                    
                    switch (mvWizardMain.GetActiveView().ID)
                    {
                        // Both Next and Skip require a valid name and type. A new policy rebuilds
                        // its questions for the chosen type; pending answers survive that rebuild.
                        case "vwWizardPolicyStart":
                            if (ValidatePolicyGroup(errors)) 
                            {
                                currentTopic = 1;
                                intPage = vwWizardQAIndex;
                                if (CurrentPolicyId == -1)
                                    this.GetDynamicQA(CurrentTypeId);
                                LoadDynamicQA(currentTopic, true);
                                ActiveStepIndex = 2;
                            }
                            else
                            {
                                // The first error is shown next to whichever button was pressed.
                                if (action=="Next")
                                    xcAdmin.Logic.MenuCommon.ShowMessage(btnNext, "", errors[0], updNavButtons, MsgImageType.OK); 
                                else
                                    xcAdmin.Logic.MenuCommon.ShowMessage(btnSkip, "", errors[0], updNavButtons, MsgImageType.OK); 
                                updWizard.Update();
                                return;
                            }                            
                            break;
                        case "vwWizardQA":
                            // Next commits the topic only after validation and stays on the step
                            // if it fails; Skip moves on without committing.
                            if (action == "Next")
                            {
                                if (!SaveTopicAnswers(currentTopic - 1))
                                {
                                    return;
                                }
                            }
                            // Uncommitted child answers never follow the user to another step.
                            PendingChildAnswers = new Dictionary<string, xcDQAnswers>();
                            // After the last topic the review grid is rebound and shown, with no
                            // Next, Skip or Save.
                            if (currentTopic >= TopicQuestionGuids.Count)
                            {
                                ActiveStepIndex = currentTopic + activeStepCount;
                                grdReview.Rebind();
                                intPage = vwWizardFinishIndex; 
                                bNext = false;
                                bSkip = false;
                                bSave = false;
                            }
                            else
                            {
                                ++currentTopic;
                                intPage = vwWizardQAIndex;
                                ActiveStepIndex = currentTopic + activeStepCount;
                                LoadDynamicQA(currentTopic, true);
                            }
                            break;
                    }
                    break;
                case "Save":
                case "Finish":
                    // Finish saves as complete only after ValidatePolicyData passes; Save stores
                    // the policy as incomplete.
                    if (action == "Finish")
                    {
                        if (ValidatePolicyData())
                        {
                            UpdatePolicyDataProcess(false);
                        }
                    }                               
                    else // save as incomplete
                    {                        
                        // On the start step only the name and type are checked; on a topic step
                        // its answers are validated and committed first.
                        if (currentTopic == 0)
                        {
                            if (!ValidatePolicyGroup(errors))                            
                            {
                                xcAdmin.Logic.MenuCommon.ShowMessage(btnSave, "", errors[0], updNavButtons, MsgImageType.OK);                                
                                updWizard.Update();
                                return;
                            }
                        }
                        else // save the answers leave at current spot
                        {
                            if (!SaveTopicAnswers(currentTopic - 1))
                            {
                                return;
                            }
                        }
                        UpdatePolicyDataProcess(true);
                    }                    
                    return;
            }
            // Adjust Side bar
            LoadQuestionsToSideBarList(bSideBarRefresh, !bNext);

            if (mvWizardMain.ActiveViewIndex != intPage)
                mvWizardMain.ActiveViewIndex = intPage;

            int index = 1;
            // Example: 3 topics give a step count of 4, so the second topic reads "Question 3 of
            // 4".
            int stepCount = TopicQuestionGuids.Count == 0 ? 0 : TopicQuestionGuids.Count + index;
            lblSteps.Text = Encoder.HtmlEncode((ActiveStepIndex > 0 && stepCount > 0) ? string.Format(wizQuestionCount, ActiveStepIndex.ToString(), stepCount.ToString()) : "");            

            SetNavigateButtons(bBack, bNext, bSkip, bSave, true);
            updWizard.Update();

        }

        /// <summary>
        /// Validates topic TopicIndex (zero-based) and commits its pending answers. On failure the
        /// first error is shown and the topic's controls are recreated, since NavigateWizard
        /// cleared the placeholder before calling.
        /// </summary>
        protected bool SaveTopicAnswers(int TopicIndex)
        {
            if (!ValidateTopicAnswers(TopicIndex))
            {                
                CO.ShowMessage(btnNext, "", ValidationErrors[0], null, MsgImageType.Error);
                updWizard.Update();
                this.LoadDynamicQA(currentTopic, false);
                return false;
            }
            SetDynamicControlAnswers();
            return true;
        }

        /// <summary>
        /// Serializes a new default instance of the named contract to XML, the template other
        /// methods fill in; any other contract name yields an empty string.
        /// </summary>
        protected string GetSerializedDataObject(string contract)
        {
            object contractData = new object();
            string serializedData = "";

            switch (contract)
            {
                case "CollectionData":
                    contractData = new CollectionData();
                    break;
                case "ListPropertySettings":
                    contractData = new ListPropertySettings(true);
                    break;
                case "PermissionsAnalysisDataHolder":
                    contractData = new PermissionsAnalysisDataHolder();
                    break;
                default:
                    contractData = null;
                    break;
            }

            if (contractData != null)
            {
                serializedData = galsaRio.Logic.CoreCommon.SerializeObjectToXML(contractData, contractData.GetType());
                // Drops one leading character when the text does not begin with '<', so
                // XElement.Parse starts at the root element.
                if (serializedData != "") if (serializedData[0] != '<') serializedData = serializedData.Remove(0, 1);
            }
            return serializedData;
        }

        /// <summary>
        /// Serializes through XmlSerializer into memory with indenting and the given encoding, then
        /// decodes the bytes with that same encoding. SyncDataContract calls it with the system
        /// default encoding and no XML declaration.
        /// </summary>
        protected string Serialize(object objectToSerialize, Type objectType, System.Text.Encoding encoding, bool omitDeclaration)
        {
            MemoryStream memoryStream = new MemoryStream();
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(objectType);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = omitDeclaration;
            settings.Encoding = encoding;

            XmlWriter xmlWriter = XmlWriter.Create(memoryStream, settings);
            serializer.Serialize(xmlWriter, objectToSerialize); //Specifying the Type explicitly means we dont need the XMLInclude's
            return encoding.GetString(memoryStream.ToArray());
        }

        /// <summary>
        /// Turns filled contract XML into a complete contract: deserializes it, applies
        /// contract-specific extras, calls DynamicDataContractSync for the section names, and
        /// serializes again. Unknown contract names return an empty string.
        /// </summary>
        protected string SyncDataContract(string ContractName, string xml, List<string> SectionNames)
        {
            string serializedData = "";

            switch (ContractName)
            {
                case "PermissionsAnalysisDataHolder":
                    PermissionsAnalysisDataHolder pahdContract = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<PermissionsAnalysisDataHolder>(xml);
                    pahdContract.DynamicDataContractSync(SectionNames); // sync all other fields with default values
                    serializedData = galsaRio.Logic.CoreCommon.SerializeObjectToXML(pahdContract, typeof(PermissionsAnalysisDataHolder));                                        
                    break;
                case "CollectionData":
                    CollectionData cdContract = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<CollectionData>(xml);
                    // Audit mask values are always refreshed; a named quota template other than
                    // the individual-quota entry sets Limit1 and Limit2 from the first two storage
                    // levels it reports.
                    cdContract.AuditMaskValues = CPAudit.getAuditMaskValues();
                    if (cdContract.QuotaTemplate != xcAdminResources.IndividualQuota && cdContract.QuotaTemplate != "")
                    {
                        List<long> levels = Belvovan.SPAccessCore.SPAccessC.getQuotaTemplateStorageLevels(cdContract.QuotaTemplate);
                        if (levels.Count > 0)
                        {
                            cdContract.Limit1 = levels[0];
                            cdContract.Limit2 = levels[1];
                        }
                    }
                    cdContract.DynamicDataContractSync(SectionNames); // sync all other fields with default values
                    serializedData = Serialize(cdContract, typeof(CollectionData), System.Text.Encoding.Default, true);
                    break;                                
                case "ListPropertySettings":
                    // Starts from a fresh settings object that processes All list types for the
                    // current user, round-tripped through XML, then copies each non-empty element
                    // of xml onto the property with the same name.
                    ListPropertySettings lpsContract = new ListPropertySettings(true);
                    lpsContract.ListTypesToProcess.Add("All");
                    lpsContract.UserName = SPAccessC.GetUserName();
                    lpsContract = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<ListPropertySettings>(galsaRio.Logic.CoreCommon.SerializeObjectToXML(lpsContract, typeof(ListPropertySettings)));
                    
                    XElement fromData = XElement.Parse(xml);                    
                    PropertyInfo[] properties = lpsContract.GetType().GetProperties();
                    
                    for (int i = 0; i < properties.Length; i++)
                    {
                        PropertyInfo info = properties[i];
                        XElement xmlPropValue = fromData.Elements().Where(element => element.Name == info.Name).SingleOrDefault();
                        if (xmlPropValue != null && xmlPropValue.Value!="")
                        {
                            string colType = info.PropertyType.Name;
                            // Nullable property types are matched by their underlying type name,
                            // so Nullable<Int32> is handled as Int32.
                            if (info.PropertyType.Name.Contains("Nullable"))
                                colType = Nullable.GetUnderlyingType(info.PropertyType).Name;
                            switch (colType)                                                           
                            {
                                case "System.Int32":
                                case "Int32":
                                    info.SetValue(lpsContract, Convert.ToInt32(xmlPropValue.Value), null);
                                    break;
                                case "System.Boolean":
                                case "Boolean":
                                    info.SetValue(lpsContract, Convert.ToBoolean(xmlPropValue.Value), null);
                                    break;
                                case "System.String":
                                case "String":                                
                                    info.SetValue(lpsContract, xmlPropValue.Value, null);
                                    break;
                                case "VersionHistoryType":
                                    info.SetValue(lpsContract, (VersionHistoryType)Enum.Parse(typeof(VersionHistoryType), xmlPropValue.Value), null);
                                    break;
                                case "CPDraftVisibilityType":
                                    info.SetValue(lpsContract, (CPDraftVisibilityType)Enum.Parse(typeof(CPDraftVisibilityType), xmlPropValue.Value), null);
                                    break;
                                case "ItemLevelPermissions":
                                    info.SetValue(lpsContract, (ItemLevelPermissions)Enum.Parse(typeof(ItemLevelPermissions), xmlPropValue.Value), null);
                                    break;
                                case "CPDefaultItemOpen":
                                    info.SetValue(lpsContract, (CPDefaultItemOpen)Enum.Parse(typeof(CPDefaultItemOpen), xmlPropValue.Value), null);
                                    break;
                                // Any other property type receives the raw string, so such a
                                // property must accept a string value.
                                default:
                                    info.SetValue(lpsContract, xmlPropValue.Value, null);
                                    break;
                            }
                        }
                         
                    }
                    lpsContract.DynamicDataContractSync(SectionNames); // sync all other fields with default values
                    serializedData = Serialize(lpsContract, typeof(ListPropertySettings), System.Text.Encoding.Default, true);
                    break;
            }
            return serializedData;
        }

        /// <summary>
        /// Any positive id returned for the name counts as an existing policy.
        /// </summary>
        protected bool PolicyExists(string Name, int PolicyId)
        {            
            int CheckForDup = GetPolicyId(Name, PolicyId);
            return (CheckForDup > 0) ? true : false;
        }

        /// <summary>
        /// Finish-time check in two stages. If no topic is answered Yes, a client radconfirm offers
        /// saving as incomplete through confirmSaveIncompleteCallBackFn and false is returned;
        /// otherwise the contract XML is built and validated, and its first error is shown on
        /// failure.
        /// </summary>
        protected bool ValidatePolicyData() 
        {
            /* check for required answers, check grid for rows and validate data to be contracted */
            ValidatedDataContracts = new Dictionary<string, string>();
            ValidationErrors = new List<string>();
            bool rvbool = ValidatePolicyAnswers();
            if (!rvbool)
            {                
                string confirmValue = "radconfirm('" + ValidationErrors[0] + "',confirmSaveIncompleteCallBackFn);";
                ScriptManager.RegisterStartupScript(btnSave, typeof(string), "Confirm Save", confirmValue, true);
                ValidationErrors = new List<string>();
                updNavButtons.Update();                
            }
            else
            {
                rvbool = ValidatePolicyContract();                
                if (!rvbool)
                {
                    xcAdmin.Logic.MenuCommon.ShowMessage(btnSave, "", ValidationErrors[0], updNavButtons, MsgImageType.OK);                                
                }
                
            }
            
            return rvbool;
        }

        /// <summary>
        /// Passes when at least one committed topic answer converts to true; pending answers are
        /// not consulted.
        /// </summary>
        protected bool ValidatePolicyAnswers()
        {
            bool incomplete = true;
            foreach (Guid Topic in TopicQuestionGuids)
            {
                if (galsaRio.Logic.CoreCommon.xc2Bool(QuestionAndAnswers[Topic].AnswerValue))
                    incomplete = false;
            }
            if (incomplete)
            {
                string errMsg = Resources.WizardQuestions.PolicyAnswersNoComplete;
                ValidationErrors.Add(errMsg); 
            }

            return (!incomplete);
        }

        /// <summary>
        /// Builds and validates contract XML from committed answers and keeps passing XML in
        /// ValidatedDataContracts. Report types get a separate contract per Yes topic keyed by that
        /// topic's ContractCode; Action types get one contract for the whole policy.
        /// </summary>
        protected bool ValidatePolicyContract()
        {
            string serializedData = "";
            XElement xmlDataContract;
            
            List<string> sectionNames = new List<string>();
            bool bSaved = false;
            string schema = "";

            switch (CurrentTypeInfo.JobType)
            {
                case "Report": 
                    // Each Yes topic starts from a fresh default contract; the first failing topic
                    // clears all collected contracts and stops the loop.
                    foreach (Guid TopicId in TopicQuestionGuids)
                    {
                        sectionNames = new List<string>();
                        bool hasFinished = false;
                        QuestionAnswer tqa = QuestionAndAnswers[TopicId];
                        if (tqa.AnswerValue != null && Convert.ToBoolean(tqa.AnswerValue))
                            hasFinished = true;
                        if (hasFinished)
                        {
                            schema = tqa.ContractCode;
                            if (!sectionNames.Contains(schema))
                                sectionNames.Add(schema);
                            serializedData = GetSerializedDataObject(CurrentTypeInfo.DataContract);
                            xmlDataContract = XElement.Parse(serializedData);
                            foreach (Guid ChildId in TopicChildHierarchy[TopicId])
                            {
                                QuestionAnswer cqa = QuestionAndAnswers[ChildId];
                                if (cqa.AnswerValue != null && cqa.ContractColumn != "")
                                {
                                    XElement UpdateValue = xmlDataContract.Elements().Where(element => element.Name == cqa.ContractColumn).Single();
                                    if (UpdateValue != null)
                                    {
                                        switch (cqa.DataType)
                                        {                                            
                                            case xcDQDataTypes.Date:
                                                DateTime dtValue = Convert.ToDateTime(cqa.AnswerValue);
                                                UpdateValue.Value = dtValue.ToString("s");
                                                break;
                                            case xcDQDataTypes.Boolean:
                                                UpdateValue.Value = cqa.AnswerValue.ToString().ToLower();
                                                break;                                            
                                            default:
                                                UpdateValue.Value = cqa.AnswerValue.ToString();
                                                break;
                                        }
                                    }
                                }
                            }
                            string topicXml = xmlDataContract.ToString();

                            serializedData = SyncDataContract(CurrentTypeInfo.DataContract, topicXml, sectionNames);
                            ValidationErrors = ValidateDataContractForErrors(CurrentTypeInfo.DataContract, serializedData, sectionNames);
                            bSaved = (ValidationErrors.Count>0? false:true);

                            if (bSaved) {
                                ValidatedDataContracts.Add(schema, serializedData);
                            }
                            else
                            {
                                ValidatedDataContracts = new Dictionary<string, string>();
                                break;
                            }
                        }
                    }
                    break;
                // All topics share one contract: each topic with a ContractColumn writes its
                // Yes/No flag, Yes topics add their children's values, and the entry is keyed by
                // the ContractCode of the last Yes topic. Example: topics A No, B Yes, C Yes give
                // sections B and C under C's code.
                case "Action":                    
                    sectionNames = new List<string>();

                    serializedData = GetSerializedDataObject(CurrentTypeInfo.DataContract);
                    xmlDataContract = XElement.Parse(serializedData);
                    foreach (Guid TopicId in TopicQuestionGuids)
                    {
                        bool hasFinished = false;
                        QuestionAnswer tqa = QuestionAndAnswers[TopicId];

                        if (tqa.AnswerValue != null && Convert.ToBoolean(tqa.AnswerValue))
                            hasFinished = true;

                        if ( !string.IsNullOrEmpty(tqa.ContractColumn))
                        {
                            XElement UpdateValue = xmlDataContract.Elements().Where(element => element.Name == tqa.ContractColumn).Single();
                            if (UpdateValue != null) UpdateValue.Value = hasFinished.ToString().ToLower();
                        }
                        if (hasFinished)
                        {
                            schema = tqa.ContractCode;
                            if (!sectionNames.Contains(schema))
                                sectionNames.Add(schema);

                            //check for children done with topic
                            foreach (Guid ChildId in TopicChildHierarchy[TopicId])
                            {
                                QuestionAnswer cqa = QuestionAndAnswers[ChildId];
                                if (cqa.AnswerValue != null && cqa.ContractColumn != "")
                                {
                                    XElement UpdateValue = xmlDataContract.Elements().Where(element => element.Name == cqa.ContractColumn).Single();
                                    if (UpdateValue != null)
                                    {
                                        string strValue = cqa.AnswerValue.ToString();
                                        switch (cqa.DataType)
                                        {
                                            case xcDQDataTypes.Boolean:
                                                strValue = cqa.AnswerValue.ToString().ToLower();                                            
                                                break;
                                            case xcDQDataTypes.Integer:
                                            case xcDQDataTypes.Double:
                                                if (cqa.ContractColumn == "Limit1" || cqa.ContractColumn == "Limit2")
                                                {
                                                    // An empty Limit1 or Limit2 is written as -1.
                                                    if (strValue == null || strValue=="")
                                                        strValue = "-1";
                                                }
                                                break;
                                        }
                                        
                                        UpdateValue.Value = strValue;
                                       
                                    }
                                }
                            }
                        }
                    }
                    string xml = xmlDataContract.ToString();

                    serializedData = SyncDataContract(CurrentTypeInfo.DataContract, xml, sectionNames);
                    ValidationErrors = ValidateDataContractForErrors(CurrentTypeInfo.DataContract, serializedData, sectionNames);
                    bSaved = (ValidationErrors.Count > 0 ? false : true);

                    if (bSaved)
                    {
                        ValidatedDataContracts.Add(schema, serializedData);
                    }
                    else
                    {
                        ValidatedDataContracts = new Dictionary<string, string>();                        
                    }
                    
                    break;
            }
            return bSaved;
        }

        /// <summary>
        /// Requires a non-blank name and a chosen type, then rejects a name that already belongs to
        /// a policy. Only a passing check stores the name in ChangedPolicyName; the untrimmed text
        /// is used for both lookup and storage.
        /// </summary>
        protected bool ValidatePolicyGroup(List<string> errors)
        {            
            bool validated = !(string.IsNullOrEmpty(txtGovPolicyName.Text.Trim()) || CurrentTypeId == "");
            if (!validated)
                errors.Add(Resources.WizardQuestions.PolicyTypeRequired);
            else
            {
                validated = !PolicyExists(txtGovPolicyName.Text, CurrentPolicyId);
                if (validated)
                    ChangedPolicyName = txtGovPolicyName.Text;
                else
                    errors.Add(string.Format(Resources.WizardQuestions.PolicyAlreadyExists, txtGovPolicyName.Text));
            }
            
            return validated;
        }

        /// <summary>
        /// Deserializes the contract XML by contract name and returns the contract's own validation
        /// messages for SectionNames; an unknown name returns an empty list.
        /// </summary>
        protected List<string> ValidateDataContractForErrors(string ContractName, string xml, List<string> SectionNames)
        {
            List<string> rvErrors = new List<string>();

            switch (ContractName)
            {
                case "PermissionsAnalysisDataHolder":
                    PermissionsAnalysisDataHolder panalysisCont = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<PermissionsAnalysisDataHolder>(xml);                    
                    rvErrors = panalysisCont.DynamicDataContractValidate(SectionNames);
                    break;
                case "CollectionData":
                    CollectionData cdCont = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<CollectionData>(xml);                    
                    rvErrors = cdCont.DynamicDataContractValidate(SectionNames);
                    break;
                case "ListPropertySettings":
                    ListPropertySettings lpsCont = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<ListPropertySettings>(xml);
                    rvErrors = lpsCont.DynamicDataContractValidate(SectionNames);
                    break;
            }
            return rvErrors;
        }

        /// <summary>
        /// Same dispatch as ValidateDataContractForErrors, used per topic by ValidateTopicAnswers
        /// with its ValidationCode list.
        /// </summary>
        protected List<string> ValidateDataContractTopicForErrors(string ContractName, string xml, List<string> ValidationCodes)
        {
            List<string> rvErrors = new List<string>();

            switch (ContractName)
            {
                case "PermissionsAnalysisDataHolder":
                    PermissionsAnalysisDataHolder panalysisCont = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<PermissionsAnalysisDataHolder>(xml);                    
                    rvErrors = panalysisCont.DynamicDataContractValidate(ValidationCodes);
                    break;
                case "CollectionData":
                    CollectionData cdCont = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<CollectionData>(xml);                    
                    rvErrors = cdCont.DynamicDataContractValidate(ValidationCodes);
                    break;
                case "ListPropertySettings":
                    ListPropertySettings lpsCont = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<ListPropertySettings>(xml);
                    rvErrors = lpsCont.DynamicDataContractValidate(ValidationCodes);
                    break;
            }
            return rvErrors;
        }
        
        /// <summary>
        /// Inserts a new policy (PolicyId -1) with status Incomplete and reads its new id back by
        /// name and farm, or updates name and description of an existing policy and returns its id.
        /// The connection is closed in finally on both paths.
        /// </summary>
        protected int UpdatePolicy(string PolicyName, int PolicyId, string TypeId)
        {
            Dictionary<string, object> dictValues = new Dictionary<string, object>();
            int rvPolicyId = -1;
            int userId = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(SPAccessC.GetUserName());

            if (PolicyId == -1)
            {                
                // new Guid(TypeId) requires CurrentTypeId to hold a valid Guid string.
                dictValues.Add("@xcGovernanceTypeID", new Guid(TypeId));                                
                dictValues.Add("@FarmGUID", SPAccessC.GetFarmId().ToString());
                dictValues.Add("@Name", PolicyName);
                dictValues.Add("@Description", PolicyName);
                dictValues.Add("@Status", xcAdminResources.Incomplete);
                dictValues.Add("@ChangedBy", userId);
                dictValues.Add("@CreatedBy", userId);
                WB oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(ConnectionString);
                try
                {
                    oDataManager.ExecuteSQL(ConnectionString, "SQL_Wizard", "INSERT_GOVERNANCE_POLICY", dictValues);
                    dictValues = new Dictionary<string, object>();
                    dictValues.Add("@Name", PolicyName);
                    dictValues.Add("@FarmGUID", SPAccessC.GetFarmId().ToString());
                    rvPolicyId = oDataManager.ExecuteSQL(ConnectionString, "SQL_Wizard", "GET_GOVERNANCEPOLICY_NEWID", dictValues, true);
                }
                finally
                {
                    oDataManager.CloseAll();
                }                
            }
            else
            {
                dictValues.Add("@Name", PolicyName);
                dictValues.Add("@Description", PolicyName);
                dictValues.Add("@xcGovernancePolicyId", PolicyId);
                dictValues.Add("@ChangedBy", userId);
                WB oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(ConnectionString);
                try
                {
                    oDataManager.ExecuteSQL(ConnectionString, "SQL_Wizard", "UPDATE_GOVERNANCE_POLICY1", dictValues);
                    rvPolicyId = PolicyId;
                }
                finally
                {
                    oDataManager.CloseAll();
                }
                
            }
            
            return rvPolicyId;
        }

        /// <summary>
        /// Stores one answer through the xcAddDynamicAnswer stored procedure. All six typed
        /// parameters start as DBNull and only the one matching DataType receives AnswerValue.
        /// Returns false when no rows are affected; the connection is still closed in finally.
        /// </summary>
        protected bool UpdateQuestionAnswers(QuestionAnswer qa, int PolicyId)
        {
            Dictionary<string, object> dictValues = new Dictionary<string, object>();

            WB oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(ConnectionString);

            dictValues.Add("@StringAnswer", System.DBNull.Value);
            dictValues.Add("@IntegerAnswer", System.DBNull.Value);
            dictValues.Add("@DoubleAnswer", System.DBNull.Value);
            dictValues.Add("@DateAnswer", System.DBNull.Value);
            dictValues.Add("@CurrencyAnswer", System.DBNull.Value);
            dictValues.Add("@BooleanAnswer", System.DBNull.Value);
            
            switch (qa.DataType)
            {                
                case xcDQDataTypes.String:
                    dictValues["@StringAnswer"] = qa.AnswerValue;
                    break;
                case xcDQDataTypes.Integer:
                    dictValues["@IntegerAnswer"] = qa.AnswerValue;
                    break;
                case xcDQDataTypes.Double:
                    dictValues["@DoubleAnswer"] = qa.AnswerValue;
                    break;
                case xcDQDataTypes.Date:
                    dictValues["@DateAnswer"] = qa.AnswerValue;
                    break;
                case xcDQDataTypes.Currency:
                    dictValues["@CurrencyAnswer"] = qa.AnswerValue;
                    break;
                case xcDQDataTypes.Boolean:
                    dictValues["@BooleanAnswer"] = qa.AnswerValue;
                    break;
            }
            dictValues.Add("@UserText", qa.AnswerText);
            dictValues.Add("@xcDynamicQuestionID", qa.QuestionId);
            dictValues.Add("@xcGovernancePolicyId", PolicyId);

            // Do with sp
            try
            {
                if (oDataManager.ExecuteSQLWParams(ConnectionString, "xcAddDynamicAnswer", dictValues, System.Data.CommandType.StoredProcedure) <= 0)
                    return false;
            }
            finally
            {
                oDataManager.CloseAll();
            }

            return true;
        }

        /// <summary>
        /// Writes every topic and child answer, then sets the policy status. The result depends
        /// only on SaveAsIncomplete: true means a complete save, which lets the caller write
        /// contracts.
        /// </summary>
        protected bool UpdatePolicyAnswers(int PolicyId, bool SaveAsIncomplete)
        {
            // Update the questions            
            foreach (Guid tguid in TopicQuestionGuids)
            {
                QuestionAnswer tqa = QuestionAndAnswers[tguid];
                this.UpdateQuestionAnswers(tqa, PolicyId);
                foreach (Guid guid in TopicChildHierarchy[tqa.QuestionId])
                {
                    QuestionAnswer cqa = QuestionAndAnswers[guid];
                    UpdateQuestionAnswers(cqa, PolicyId);
                }
            }
            BP2.GovernancePolicy.UpdatePolicyStatus(PolicyId, SaveAsIncomplete ? "Incomplete" : "Complete");                    
            return (!SaveAsIncomplete);
        }

        /// <summary>
        /// Saves the policy in a fixed order: create or update the policy row, which sets
        /// CurrentPolicyId, delete its stored contract XML, write all answers and status, then for
        /// a complete save insert each entry of ValidatedDataContracts. An incomplete save leaves
        /// the policy without contract XML.
        /// </summary>
        protected bool UpdatePolicyDataProcess(bool SaveAsIncomplete)
        {
            
            string polName = ChangedPolicyName == "" ? CurrentPolicyName : ChangedPolicyName;
            CurrentPolicyId = UpdatePolicy(polName, CurrentPolicyId, CurrentTypeId);                                    
            DeleteDataContractXML(CurrentPolicyId);

            if (UpdatePolicyAnswers(CurrentPolicyId, SaveAsIncomplete))
            {
                // Replace dynamic contracts of policy when not incomplete
                foreach (KeyValuePair<string, string> x in ValidatedDataContracts)
                {
                    string ContractCode = x.Key;
                    string ContractXML = x.Value;
                    CreateDynamicDataContractXML(CurrentPolicyId, CurrentTypeInfo.DataContract, ContractCode, ContractXML);
                }
            }
            // WizardCompleted reports the saved name with the cancel flag false.
            if (WizardCompleted != null)
            {
                WizardCompleted(this, new WizardCompleteArgs(false, polName));
            }
            return true;
        }

        /// <summary>
        /// Deletes all contract XML rows of the policy; exceptions are caught and dropped so the
        /// save continues with the answers.
        /// </summary>
        protected void DeleteDataContractXML(int xcGovernancePolicyId)
        {
            WB oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(ConnectionString);
            try
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues.Add("@xcGovernancePolicyId", xcGovernancePolicyId);
                oDataManager.ExecuteSQL(ConnectionString, "SQL_Wizard", "DELETE_DATACONTRACT_FOR_POLICY", dictValues);
            }
            catch (Exception)
            {
            }
            finally
            {
                oDataManager.CloseAll();
            }
        }

        /// <summary>
        /// Inserts one contract row holding the contract name, its code and the XML; exceptions are
        /// caught and dropped, so a failed insert still ends with WizardCompleted.
        /// </summary>
        protected void CreateDynamicDataContractXML(int xcGovernancePolicyId, string ContractName, string ContractCode, string ContractXML)
        {
            WB oDataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(ConnectionString);
            try
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues.Add("@xcGovernancePolicyId", xcGovernancePolicyId);
                dictValues.Add("@DataContract", ContractName);
                dictValues.Add("@ContractCode", ContractCode);
                dictValues.Add("@XmlDataContract", ContractXML);
                oDataManager.ExecuteSQL(ConnectionString, "SQL_Wizard", "INSERT_DATACONTRACT", dictValues);
            }
            catch (Exception)
            {
            }
            finally
            {
                oDataManager.CloseAll();
            }
        }

        #endregion

    }
}
