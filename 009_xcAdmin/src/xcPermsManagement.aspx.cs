/*
 * Backs a permissions-management wizard page: it declares the server controls of a multi-view
 * screen, keeps wizard state in lazily seeded entries of the page's Properties store (plus one
 * ViewState entry), and handles the Reset, Cancel and Schedule navigation buttons. During
 * initialization, OnInit first validates the form digest on qualifying postbacks, then base.OnInit
 * raises Init so Page_Init builds xcPermsMgrCtrlr with this page as its view. Cancel is routed to
 * the master page's controller, not to the page's own. Scheduling fills scheduleData, builds a
 * query-string URL from the session id and titles, and asks the browser to open the schedule
 * window through a startup script.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Belvovan.CommonCore;
using Belvovan.Lib;
using cpPresenter.IView;
using cpPresenter.Presenter;
using Telerik.Web.UI;

using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Belvovan.Core.OuterModel.CommonProcessing;
using cpLicensing;

#endregion

namespace xcAdmin
{
    /// <summary>
    /// Page class for xcPermsManagement.aspx
    /// </summary>
    public partial class xcPermsManagement : xcPage, IPermsMgrView, xcIView
    {
        #region Class Members

        /// <summary>
        /// Assigned in Page_Init with this page passed in as the view. ASP.NET builds a new page
        /// instance for every request, so this controller is rebuilt each time and can't carry
        /// state across postbacks by itself.
        /// </summary>
        private xcPermsMgrCtrlr ctrlr;
        private const String xcAdminConn = "xcAdmin";

        // Variables
        private IxcPeopleEditor objEditor = null;
        private IxcPeopleEditor objEditorFrom = null;
       
        private const String sometext = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum";
        #endregion

        #region Controls

        /// <summary>
        /// These protected fields are bound by ASP.NET to the markup controls whose IDs match the
        /// field names when the control tree is built, so renaming one here or in the markup
        /// without the other leaves the field null.
        /// </summary>
        protected RadSplitter RadSplitter1;
        protected RadPane RadPane2;
        protected xcLabel XcLabel6;
        protected xcLabel XcLabel7;
        protected RadPane RadMenuPane;
        protected UpdatePanel updWhatToDo;
        protected RadMenu rmWhatToDo;
        protected RadPane RadFooterPane;
        protected RadButton lnkHelp;
        protected RadButton lnkAboutPage;
        protected RadWindowManager RadWindowManager2;
        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updTabStrip;
        protected RadSplitter rsContainer;
        protected RadPane rpRadPane1;
        protected RadSplitter RadSplitter3;
        protected RadPane RadPane3;
        protected xcLabel lblTabInstructions;
        protected xcHyperLink lnkHelpInstructions;
        protected xcLabel lblNextInstructions;
        protected RadPane RadPane5;
        protected xcMultiView contentMultiPage;
        protected xcView DefaultView;
        protected xcLabel lblWhatdoYouWantToDo;
        protected xcHyperLink lnkHelpWhatToDo;
        protected xcLabel lblGrantPermChanges;
        protected xcLabel lblMakePermChanges;
        protected xcLabel rbRemovePerms;
        protected xcLabel lblRemovePerms;
        protected xcLabel rbReportOnPerms;
        protected xcLabel lblReportOnPerms;
        protected xcLabel rbMangeSitePerms;
        protected xcLabel lblManageSitePerms;
        protected xcLabel rbCreateReusableSelection;
        protected xcLabel lblCreateWorkSpace;
        protected xcView SelectScope;
        protected UpdatePanel updSelection;
        protected xcLabel lblSelection;
        protected xcHyperLink lnkHelpSelection;
        protected Selection1 Selection;
        protected UpdatePanel updSelectScope;
        protected xcRadioButton rbSelectScope1;
        protected xcPanel pnlChangeSelection;
        protected xcLabel XcLabel9;
        protected xcPanel pnlPicker;
        protected TreeBuilder ChangeSelection;
        protected xcButton btnApplyUp;
        protected xcButton btnCancelApplyUp;
        protected xcRadioButton rbSelectScope2;
        protected PlaceHolder phReusableSelection;
        protected xcLabel XcLabel10;
        protected xcGrid grdReusableSelections;
        protected xcButton btnApplySelection;
        protected xcButton btnCancelApplySelection;
        protected xcRadioButton rbSelectScope3;
        protected xcPanel pnlSaveCurrentSelection;
        protected xcLabel lblSelectName;
        protected xcTextBox txtSaveCurrentSelection;
        protected xcLabel lblSelectDescription;
        protected xcTextBox txtCurrentSelectionDescription;
        protected xcLabel lblSelectionScope;
        protected xcRadioButton rbPublic;
        protected xcRadioButton rbPrivate;
        protected xcButton btnSaveSelection2;
        protected xcButton btnCancelSaveSelection2;
        protected xcView SelectUsers;
        protected UpdatePanel updUserSelectCb;
        protected PlaceHolder phDupFromUser;
        protected xcLabel XcLabel1;
        protected UpdatePanel updPPL2;
        protected xcPeoplePickerControl ctrlPeopleEditor2;
        protected xcLabel lblUserSelectionHeading;
        protected xcHyperLink lnkHelpUsers;
        protected xcPanel pnlSelectAllUsers;
        protected xcCheckBox chkSelectUsersAll;
        protected xcCheckBox chkSelectUsers1;
        protected PlaceHolder phUserByName;
        protected xcLabel lblSelectUsers;
        protected UpdatePanel updPPL1;
        protected xcPeoplePickerControl ctrlPeopleEditor;
        protected xcCheckBox chkSelectUsers2;
        protected xcPanel pnlUserByProfileProperty;
        protected xcLabel lblPropertyName;
        protected xcDropDownList drpPropertyName;
        protected xcLabel lblPropertyValue;
        protected xcDropDownList drpPropertyValue;
        protected xcCheckBox chkSelectUsers3;
        protected xcPanel pnlUserByWildCard;
        protected xcLabel lblSelectUserWildCard;
        protected xcTextBox txtUserwc;
        protected xcView Options;
        protected UpdatePanel updHowTo;
        protected PlaceHolder phHelpOptions;
        protected xcHyperLink lnkHelpOptions;
        protected PlaceHolder phDupUserPerms;
        protected xcCheckBox chkBackupPermsBeforeOp;
        protected xcRadioButton rbAddToPerms;
        protected xcRadioButton rbReplacePerms;
        protected PlaceHolder phGrantDirectPerms;
        protected xcLabel lblddlPerms;
        protected xcDropDownList ddlDirectPerms;
        protected xcPanel pnlPropagate;
        protected xcCheckBox chkLists;
        protected UpdatePanel updLists;
        protected xcCheckBox chkItems;
        protected PlaceHolder phDeleteUserPerms;
        protected xcLabel XcLabel11;
        protected xcCheckBox chkDeleteProfile;
        protected xcCheckBox chkLeaveGroupPerms;
        protected xcCheckBox chkAlerts;
        protected xcCheckBox chkBackup;
        protected PlaceHolder phAddUsersToSpGroup;
        protected xcLabel lblGrpSelection;
        protected UpdatePanel updGrpPicker;
        protected xcPanel pnlGrpPicker;
        protected TreeBuilder GrpSelection;
        protected xcPanel pnlReusableSelection;
        protected xcGrid grdSavedSelections;
        protected xcPanel pnlDupSiteSecurity;
        protected PlaceHolder phSaveSelectionHeader;
        protected xcLabel lblSavedSelection;
        protected PlaceHolder phDupSiteChks;
        protected xcLabel lblDupSiteSecurity;
        protected xcCheckBox cbBackupFirst;
        protected xcCheckBox cbReplacePerms;
        protected xcCheckBox cbUniqueDupLists;
        protected xcLabel XcLabel2;
        protected xcRadioButton rbMergeMembers;
        protected xcRadioButton rbReplaceMembers;
        protected xcRadioButton rbDoNotCopy;
        protected xcPanel pnlDupSitePicker;
        protected TreeBuilder DupSiteSelection;
        protected PlaceHolder phSaveSelection;
        protected xcLabel XcLabel12;
        protected xcTextBox txtSelectionName;
        protected xcLabel XcLabel4;
        protected xcTextBox txtSelectionDescrp;
        protected xcLabel XcLabel14;
        protected xcRadioButton rbPublicSelection;
        protected xcRadioButton rbPrivateSelection;
        protected xcButton btnSaveSelection;
        protected xcButton btnCancelSaveSelection;
        protected PlaceHolder phDupSiteRadioButtons;
        protected xcRadioButton rbInheritNextLevel;
        protected xcRadioButton rbInheritAll;
        protected xcRadioButton rbUniqueDupLists;
        protected xcRadioButton rbLeaveUnique;
        protected xcView ReportParams;
        protected UpdatePanel updParameters;
        protected xcPanel pnlReportParams;
        protected xcHyperLink lnkHelpParams;
        protected PlaceHolder phSPGroupAnal;
        protected xcLabel lblGroupNameIncludes;
        protected xcTextBox txtSPGroupNameIncludes;
        protected xcLabel lblSPGroupToShow;
        protected xcListBox lstSPGroupsToShow;
        protected xcCheckBox chkIncludeListAndItems;
        protected xcPanel pnlLimitReportTo;
        protected xcLabel lblLimitReport;
        protected xcDropDownList drpLimitReport;
        protected PlaceHolder phPermReportTypes;
        protected xcLabel lblGroupBy;
        protected xcRadioButton rbBySites;
        protected xcRadioButton rbByUsers;
        protected PlaceHolder phPermChanges;
        protected xcLabel lblCompPermsFrom;
        protected xcDropDownList drpCompPermsFrom;
        protected xcLabel lblCompPermsTo;
        protected xcDropDownList drpCompPermsto;
        protected xcCheckBox chkShowOnlyChanges;
        protected PlaceHolder phReportParameters;
        protected PlaceHolder phIncludeListsAndItems;
        protected xcCheckBox chkIncludeList;
        protected xcCheckBox chkIncludeListItems;
        protected xcRadioButton rbUseCacheData;
        protected xcRadioButton rbUseRealTime;
        protected PlaceHolder phAdvancedSettings;
        protected xcLabel lblAdvancedSettings1;
        protected PlaceHolder phReportPermLevels;
        protected xcLabel lblRptPermLevels;
        protected xcListBox lstPermLevels;
        protected PlaceHolder phReportOtherPermLevels;
        protected xcLabel lblOtherLevels;
        protected xcTextBox txtOtherLevels;
        protected PlaceHolder phAdvancedCheckboxes;
        protected xcCheckBox chkCalcTotUsersWithPerms;
        protected xcCheckBox chkUniquePerms;
        protected xcCheckBox chkExpandResults;
        protected xcCheckBox chkIncludeUsersWithADGroup;
        protected xcCheckBox chkIncludeADGroupMembers;
        protected xcCheckBox chkIncludeDirectPermsOnly;
        protected xcCheckBox chkAnonymousOnly;
        protected xcView Associations;
        protected UpdatePanel updmastergroups;
        protected xcHyperLink lnkHelpMasterGroups;
        protected xcGrid xcGridAssociations;
        protected UpdatePanel updAssocButtons;
        protected xcButton btnNewLinkGroup;
        protected xcButton btnSyncNow;
        protected xcButton btnSyncSchedule;
        protected xcButton btnUnLinkGroups;
        protected xcView AssociationMembers;
        protected UpdatePanel updmembers;
        protected xcLabel lblLinkedNameTitle;
        protected xcLabel lblMasterNameTitle;
        protected xcLabel lblMasterUrlTitle;
        protected xcHyperLink lnkHelpMemberGroups;
        protected xcGrid xcGridMembers;
        protected UpdatePanel updMemberButtons;
        protected xcButton btnNewLinkMember;
        protected xcButton btnSyncNowMember;
        protected xcButton btnSyncScheduleMember;
        protected xcButton btnUnLinkMembers;
        protected xcView SelectGroups;
        protected UpdatePanel updSelectedGroups;
        protected xcPanel pnlGroups;
        protected xcLabel lblSelectedGroup;
        protected xcHyperLink lnkHelpGroups;
        protected xcPanel pnlDelGrpPicker;
        protected TreeBuilder DeleteGrpSelection;
        protected xcView Summary;
        protected UpdatePanel updSummary;
        protected xcLabel lblReview;
        protected xcHyperLink lnkHelpSummary;
        protected PlaceHolder phPreview;
        protected xcView Results;
        protected UpdatePanel updResultsFrame;
        protected xcPanel pnlReport;
        protected HiddenField hfReportUrl;
        protected RadSplitBar rsbTabPane;
        protected RadPane RadPane1;
        protected RadSplitter RadSplitter2;
        protected RadPane rpTabsMenu;
        protected RadMenu rmTabs;
        protected UpdatePanel updNavButtons;
        protected RadButton btnSchedule1;
        protected RadButton btnReset1;
        protected RadButton btnRunNow1;
        protected RadButton btnCancel1;

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the Master page.
        /// </summary>
        /// <value>The master.</value>
        public xcAdminTabs Master
        {
            get
            {
                // Hides the base Page.Master with a typed xcAdminTabs. The cast throws
                // InvalidCastException if the page runs under any other master type, and yields
                // null when no master page is set.
                return (xcAdminTabs)this.Page.Master;
            }
        }

        /// <summary>
        /// Gets the Parent X Page.
        /// </summary>
        public xcPage ParentPage
        {
            // On a page, Page refers to the page itself, and this class derives from xcPage, so
            // the cast succeeds and returns this same instance.
            get { return ((xcPage)Page); }
        }

        /// <summary>
        /// This accessor and the string accessors like it share one pattern: a read of a missing
        /// key first stores an empty string, so the getter has a side effect and returns null only
        /// if a caller explicitly stored null.
        /// </summary>
        private string SelectedParent
        {
            get
            {
                // ContainsKey guards only a missing key; a key that is present but holds null is
                // returned as null, not reset to the default.
                if (!this.Properties.ContainsKey("SelectedParent"))
                {
                    this.Properties["SelectedParent"] = "";
                }

                return (string)this.Properties["SelectedParent"];
            }
            set
            {
                this.Properties["SelectedParent"] = value;
            }
        }

        private string SelectedParentText
        {
            get
            {
                if (!this.Properties.ContainsKey("SelectedParentText"))
                {
                    this.Properties["SelectedParentText"] = "";
                }

                return (string)this.Properties["SelectedParentText"];
            }
            set
            {
                this.Properties["SelectedParentText"] = value;
            }
        }

        private string SelectedChild
        {
            get
            {
                if (!this.Properties.ContainsKey("SelectedChild"))
                {
                    this.Properties["SelectedChild"] = "";
                }

                return (string)this.Properties["SelectedChild"];
            }
            set
            {
                this.Properties["SelectedChild"] = value;
            }
        }

        private string SelectedChildText
        {
            get
            {
                if (!this.Properties.ContainsKey("SelectedChildText"))
                {
                    this.Properties["SelectedChildText"] = "";
                }

                return (string)this.Properties["SelectedChildText"];
            }
            set
            {
                this.Properties["SelectedChildText"] = value;
            }
        }

        private string SelectedView
        {
            get
            {
                if (!this.Properties.ContainsKey("SelectedView"))
                {
                    this.Properties["SelectedView"] = "";
                }

                return (string)this.Properties["SelectedView"];
            }
            set
            {
                this.Properties["SelectedView"] = value;
            }
        }

        private string SelectedUsers
        {
            get
            {
                if (!this.Properties.ContainsKey("SelectedUsers"))
                {
                    this.Properties["SelectedUsers"] = "";
                }

                return (string)this.Properties["SelectedUsers"];
            }
            set
            {
                this.Properties["SelectedUsers"] = value;
            }
        }
        
        private string SelectedModelGroupMgmtId
        {
            get
            {
                if (!this.Properties.ContainsKey("GroupMgmtId"))
                {
                    // The default is the string "-1" rather than empty, so an unset id still reads
                    // as a number, and "-1" can be told apart from any real id stored later.
                    this.Properties["GroupMgmtId"] = "-1";
                }

                return (string)this.Properties["GroupMgmtId"];
            }
            set
            {
                this.Properties["GroupMgmtId"] = value;
            }
        }

        public xcReportData rptObj
        {
            get
            {
                // A null test is used here instead of ContainsKey, so a stored null is also
                // replaced by a fresh xcReportData on the next read and the getter never hands
                // back null; the new instance is stored so later reads see the same object.
                if (this.Properties["rptObj"] == null)
                {
                    this.Properties["rptObj"] = new xcReportData();
                }
                return (xcReportData)this.Properties["rptObj"];
            }
            set
            {
                this.Properties["rptObj"] = value;
            }
        }

        public xcJobDataContract scheduleData
        {
            get
            {
                // The same null-then-create rule as rptObj; btnSchedule_Click reads sParmXml from
                // this object after PopulateJobDataContract has run.
                if (this.Properties["scheduleData"] == null)
                {
                    this.Properties["scheduleData"] = new xcJobDataContract();
                }
                return (xcJobDataContract)this.Properties["scheduleData"];
            }
            set
            {
                this.Properties["scheduleData"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the reusable selection list.
        /// </summary>
        /// <returns>List of PTTreeNodes for the currently selected reusable selecction</returns>
        public List<PTTreeNode> ReusableSelectionList
        {
            get
            {
                // Seeds an empty list on first read, so callers can add nodes without a null
                // check; the list stored is the one returned, so changes made through it persist
                // in Properties.
                if (this.Properties["ReusableSelectionList"] == null)
                {
                    this.Properties["ReusableSelectionList"] = new List<PTTreeNode>();
                }
                return (List<PTTreeNode>)this.Properties["ReusableSelectionList"];
            }
            set
            {
                this.Properties["ReusableSelectionList"] = value;
            }
        }

        /// <summary>
        /// Reusable Selection name
        /// </summary>
        public string ReusableSelectionName
        {
            get
            {
                if (!this.Properties.ContainsKey("ReusableSelectionName"))
                {
                    this.Properties["ReusableSelectionName"] = "";
                }

                return (string)this.Properties["ReusableSelectionName"];
            }
            set
            {
                this.Properties["ReusableSelectionName"] = value;
            }
        }

        /// <summary>
        /// Reusable Selection description
        /// </summary>
        public string ReusableSelectionDescr
        {
            get
            {
                if (!this.Properties.ContainsKey("ReusableSelectionDescr"))
                {
                    this.Properties["ReusableSelectionDescr"] = "";
                }

                return (string)this.Properties["ReusableSelectionDescr"];
            }
            set
            {
                this.Properties["ReusableSelectionDescr"] = value;
            }
        }

        /// <summary>
        /// Empty string until set, like the other reusable-selection strings; the name,
        /// description, screen, trim flag and key are each stored under their own key and are not
        /// cleared together by any code here.
        /// </summary>
        public string ReusableSelectionScreen
        {
            get
            {
                if (!this.Properties.ContainsKey("ReusableSelectionScreen"))
                {
                    this.Properties["ReusableSelectionScreen"] = "";
                }

                return (string)this.Properties["ReusableSelectionScreen"];
            }
            set
            {
                this.Properties["ReusableSelectionScreen"] = value;
            }
        }
        public Boolean ReusableSecurityTrim
        {
            get
            {
                // Seeds false on first read. The getter unboxes with a cast, so only bool values
                // may be stored under this key; a stored null or a value of another type makes the
                // cast throw.
                if (!this.Properties.ContainsKey("ReusableSecurityTrim"))
                {
                    this.Properties["ReusableSecurityTrim"] = false;
                }

                return (bool)this.Properties["ReusableSecurityTrim"];
            }
            set
            {
                this.Properties["ReusableSecurityTrim"] = value;
            }
        }

        /// <summary>
        /// Reusable Selecction Key
        /// </summary>
        public string ReusableSelectionKey
        {
            get
            {
                if (!this.Properties.ContainsKey("ReusableSelectionKey"))
                {
                    this.Properties["ReusableSelectionKey"] = "";
                }

                return (string)this.Properties["ReusableSelectionKey"];
            }
            set
            {
                this.Properties["ReusableSelectionKey"] = value;
            }
        }

        public string CancelButtonText
        {
            get
            {
                // Falls back to the localized xcAdminResources.Cancel text whenever the entry is
                // missing or null, so setting it to null restores the default on the next read.
                if (this.Properties["CancelButtonText"] == null)
                {
                    this.Properties["CancelButtonText"] = xcAdminResources.Cancel;
                }
                return (string)this.Properties["CancelButtonText"];
            }
            set
            {
                this.Properties["CancelButtonText"] = value;
            }
        }
        public bool isSiteAdminMode
        {
            get
            {
                // Defaults to false through a null test, so the page behaves as not in site-admin
                // mode until something sets this flag.
                if (this.Properties["isSiteAdminMode"] == null)
                {
                    this.Properties["isSiteAdminMode"] = false;
                }
                return (bool)this.Properties["isSiteAdminMode"];
            }
            set
            {
                this.Properties["isSiteAdminMode"] = value;
            }
        }
        public List<PTTreeNode> SiteAdminSelection
        {
            get
            {
                // Same lazy empty-list rule as ReusableSelectionList, kept under its own key so
                // the site-admin selection and the reusable selection never share a list.
                if (Properties["SiteAdminSelection"] == null)
                {
                    Properties["SiteAdminSelection"] = new List<PTTreeNode>();
                }
                return (List<PTTreeNode>)Properties["SiteAdminSelection"];
            }
            set
            {
                Properties["SiteAdminSelection"] = value;
            }
        }
        public Dictionary<String, UserProfileProperty> ProfileProp
        {
            get
            {
                // Unlike the other accessors this reads ViewState and seeds nothing, so it returns
                // null until a value has been set. Whatever is stored must be serializable for
                // view state, and it travels to the browser and back with every postback.
                return (Dictionary<String, UserProfileProperty>)this.ViewState["ProfileProp"]; ;
            }
            set
            {
                this.ViewState["ProfileProp"] = value;
            }
        }
        #endregion

        #region Interface Methods
        /// <summary>
        /// The title lives only in the master's breadcrumb header; GetTitle reads it back, and
        /// btnSchedule_Click splits that text on '&gt;' to get the header title for the schedule
        /// dialog.
        /// </summary>
        public void SetTitle(string title)
        {
            Master.BreadCrumHeader = title;
        }

        public string GetTitle()
        {
            return Master.BreadCrumHeader;
        }
        #endregion
        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            // The check runs before base.OnInit, and base.OnInit is what raises the Init event, so
            // the digest is validated before Page_Init or any control Init handler runs. It
            // applies only to postbacks and only while SNames.PureSP is true; first page loads
            // skip it.
            if (Page.IsPostBack && SNames.IsTrue(SNames.PureSP))
            {
                CPCommonA.ValidateFormDigest();
            }
            base.OnInit(e);
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // Runs before the controller is constructed, so whatever it sets up at request start
            // is in place when xcPermsMgrCtrlr receives the page.
            MenuCommon.InitializeApplicationOnBegin();

            ctrlr = new xcPermsMgrCtrlr(this);
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            CancelJob();
        }

        protected void CancelJob()
        {
            // Goes through the master page's controller rather than this page's ctrlr, so the
            // cancel behaviour is whatever xcAdminTabs' controller does, shared by pages under
            // that master.
            Master.ctrlr.CancelJob();
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            // SelectedUsers is cleared before ResetScreenControls(true) runs, so the reset works
            // from an empty user selection rather than the one chosen before.
            SelectedUsers = "";
            ResetScreenControls(true);
            // Forces the tab-strip update panel to refresh, so the reset controls are sent back to
            // the browser during a partial postback.
            updTabStrip.Update();
        }

        protected void btnSchedule_Click(object sender, EventArgs e)
        {
            // Clears any earlier status message first. If PopulateJobDataContract returns false
            // the handler stops there and no window opens; the status set along the way is what
            // the user sees.
            SetStatus("");
            if (PopulateJobDataContract() == false)
                return;

          // Even after a successful population, the window opens only when sParmXml has a value;
          // with a null parameter XML the click does nothing further.
          if (scheduleData.sParmXml != null)
            {
                // The breadcrumb is split on '>', and custom[1] is the second segment:
                // "Admin>Perms Management" gives ["Admin", "Perms Management"], so the header
                // title is "Perms Management"; "A>B>C" yields "B". The title must contain at least
                // one '>', otherwise custom[1] throws IndexOutOfRangeException.
                string[] custom = GetTitle().Split('>');
                string DialogTitle = Page.Title;
                // Both titles are URL-encoded so spaces and ampersands can't break the query
                // string: "Perms & Roles" becomes "Perms+%26+Roles". The session id comes from the
                // master page unencoded.
                String strUrl = string.Format("xcScheduleMaint.aspx?SessionId={0}&DialogTitle={1}&HeaderTitle={2}", this.Master.SessionId, HttpUtility.UrlEncode(DialogTitle), HttpUtility.UrlEncode(custom[1].ToString()));
                // PassObjectInURL takes scheduleData and the URL built so far, and its result
                // replaces strUrl, so the job data travels to the schedule page on that URL.
                strUrl = Logic.MenuCommon.PassObjectInURL(scheduleData, strUrl);

                // JavaScriptStringEncode escapes quotes and backslashes so the URL can sit inside
                // the single-quoted JavaScript literal, and the final true wraps the script in
                // script tags. Registering against btnSchedule1 under the fixed key "alertScript"
                // means a second registration with the same key and type in one request is
                // ignored.
                ScriptManager.RegisterStartupScript(btnSchedule1, typeof(xcButton),
                    "alertScript", "OpenScheduleWindow('" + HttpUtility.JavaScriptStringEncode(strUrl) + "');", true); ;
                // In a partial postback a startup script registered against a control is emitted
                // only when the update panel holding that control is refreshed, so updNavButtons
                // is updated explicitly to deliver the OpenScheduleWindow call along with the
                // navigation buttons.
                updNavButtons.Update();
            }
        }

         #endregion
    }
}
