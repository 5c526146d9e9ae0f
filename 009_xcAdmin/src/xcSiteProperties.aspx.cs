using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;

using Belvovan.SPObjects;

using Telerik.Web.UI;
using xcAdmin.Logic;
using xcAdmin.UserControls;
using galsaRio.Logic;
using System.Collections.Generic;
using System.Diagnostics;

namespace xcAdmin
{
    // 1 - This just handles the presentation layer. All processing is done by the task.

    public class xcSiteProperties : xcPage
    {
        #region Protected Members

        /// <summary>
        /// Reset and the theme list handler call Update on this panel explicitly, so their changes
        /// are sent during a partial postback.
        /// </summary>
        protected UpdatePanel UpdatePanel2;
        /// <summary>
        /// SetStatus calls Update on this panel right after writing lblStatus.
        /// </summary>
        protected UpdatePanel updStatus;
        /// <summary>
        /// LoadCustomProperties replaces this with a user control loaded at run time and adds it to
        /// CustomPropertiesPlaceHolder; every read of it in this class sits behind
        /// showCustomProperties.
        /// </summary>
        protected xcTaxonomyGrid taxonomyGrid;

        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        /// <summary>
        /// With txtSourceWebGuid, holds the source web's site and web ids in duplicate mode: Reset
        /// writes them, SetSiteData copies them into data, and a later Reset reads them back when
        /// data carries no ids.
        /// </summary>
        protected xcTextBox txtSourceSiteGuid;
        protected xcTextBox txtSourceWebGuid;
        protected xcLabel lblSelectProperties;
        protected xcLabel lblSourceName;
        protected xcLabel lblStatus;
        protected xcPlusButton XcPlusSiteTheme;
        protected xcLabel Label5;
        protected xcMultiView mvSiteTheme;
        protected xcView View3;
        protected xcCheckBox cbSiteTheme;
        protected xcLabel lblModifyTheme;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divThemeControls;
        protected xcLabel lblSP2010Theme;
        /// <summary>
        /// Visible theme list, kept index-aligned with lbThemeHidden because both are filled in one
        /// loop; SetSiteData and SetBelvovanDefaultValues_Theme look up the hidden list by this
        /// list's index.
        /// </summary>
        protected xcListBox lbxThemes;
        /// <summary>
        /// Holds, at the same index as lbxThemes, the second '|'-separated part of each theme text;
        /// SetSiteData stores that text as data.Theme and the item value as data.ThemeImageURL.
        /// </summary>
        protected ListBox lbThemeHidden;
        protected xcLabel lblPreview;
        protected System.Web.UI.WebControls.Image imgTheme;
        protected xcPlusButton XcPlusSiteIcon;
        protected xcLabel lblSiteIconHeader;
        protected xcMultiView mvSiteIcon;
        protected xcView View4;
        protected xcCheckBox XcCheckBoxSiteTitle;
        protected xcLabel XcLabel6;
        protected xcLabel XcLabelSiteTitle;
        protected xcTextBox XcTextBoxSiteTitle;
        protected xcCheckBox XcCheckBoxSiteDesc;
        protected xcLabel XcLabel77;
        protected xcLabel XcLabelSiteDesc;
        protected xcTextBox XcTextBoxSiteDesc;
        protected xcCheckBox cbModifyIcon;
        protected xcLabel lblAddSiteIcon;
        protected xcLabel lblAddSiteIconDesc1;
        protected xcLabel lblAddSiteIconDesc2;
        protected xcLabel lblIconURL;
        protected xcTextBox radTxtIconURL;
        protected CustomValidator CustomValidatorSiteLogoPath;
        protected xcLabel XcLabel1_1;
        protected xcLabel lblIconDesc1;
        protected xcLabel lblIconDesc2;
        protected xcTextBox radTxtIconDesc;
        /// <summary>
        /// Shown by SetBelvovanDefaultValues_SiteIcon only when the version equals SPV14; Reset
        /// finds it by its id string, so a renamed id makes Reset fail on a null placeholder.
        /// </summary>
        protected PlaceHolder plVisualUpgrade;
        protected xcCheckBox cbModifyVisualUpgrade;
        protected xcLabel lblChooseInterface;
        protected xcRadioButton rbUsePrevUI;
        protected xcRadioButton rbPrevUI;
        protected xcRadioButton rbUpdateUI;
        protected xcPlusButton XcPlusAccessSettings;
        protected xcLabel XcLabelAccess;
        protected xcMultiView mvMultiViewAccess;
        protected xcView vViewAccess;
        protected xcCheckBox XcCheckBoxAllowRequest;
        protected xcLabel XcLabelAllowRequest;
        protected xcLabel XcLabelAllowRequest2;
        protected xcTextBox XcTextBoxRequestEMail;
        protected xcCheckBox XcCheckBoxAlowAnnonymous;
        protected xcLabel XcLabelAA;
        protected xcRadioButton XcRadioButtonAA1;
        protected xcRadioButton XcRadioButtonAA2;
        protected xcRadioButton XcRadioButtonAA3;
        protected xcPlusButton XcPlusSiteNavigation;
        protected xcLabel lblSiteNavigationHeader;
        protected xcMultiView mvSiteNavigation;
        protected xcView vwNavigation;
        protected xcLabel lblSiteNavigationDesc;
        /// <summary>
        /// Reset locates this and the other navigation placeholders through FindControl by id; if
        /// an id no longer matches the markup, the cast yields null and reading its Controls
        /// throws.
        /// </summary>
        protected PlaceHolder plHolderNavMOSS;
        protected PlaceHolder plNavOffice14;
        protected CheckBox cbGlobalNav;
        protected Label Label1;
        protected RadioButton inheritTopNavRadioButton;
        protected RadioButton uniqueTopNavRadioButton;
        protected RadioButton rdShowSubsitesGlobal;
        protected RadioButton rdHideSubsitesGlobal;
        protected RadioButton rdShowPagesGlobal;
        protected RadioButton rdHidePagesGlobal;
        protected Label Label2;
        /// <summary>
        /// SetSiteData reads this with Convert.ToInt32 when it is not empty, so text that is not a
        /// whole number throws there; PutBackSiteData writes the stored number back as text.
        /// </summary>
        protected TextBox txtMaxDynamicItemsGlobal;
        protected RangeValidator RangeValidator3;
        protected CheckBox cbCurrentNav;
        protected Label Label3;
        protected RadioButton inheritLeftNavRadioButton;
        protected RadioButton showSiblingsLeftNavRadioButton;
        protected RadioButton uniqueLeftNavRadioButton;
        protected RadioButton rdShowSubsitesCurrent;
        protected RadioButton rdHideSubsitesCurrent;
        protected RadioButton rdShowPagesCurrent;
        protected RadioButton rdHidePagesCurrent;
        protected Label Label4;
        protected TextBox txtMaxDynamicItemsCurrent;
        protected RangeValidator RangeValidator2;
        protected PlaceHolder plNavOffice12;
        protected xcCheckBox cbModifySub;
        protected xcLabel lblModifySubsitesPages;
        protected xcLabel lblModifySubSitesPagesDesc;
        protected xcRadioButton rbShowSubSites;
        protected xcLabel lblShowSubsites;
        protected xcRadioButton rbHideSubSites;
        protected xcLabel lblHideSubSites;
        protected xcRadioButton rbShowPages;
        protected xcLabel lblShowPages;
        protected xcRadioButton rbHidePages;
        protected xcLabel lblHidePages;
        protected xcCheckBox cbModifiySorting;
        protected xcLabel lblSiteNavModifySort;
        protected xcLabel lblSiteNavSortDesc;
        protected xcRadioButton rbSortA;
        protected xcLabel lblSiteNavSortAto;
        protected xcRadioButton rbSortM;
        protected xcLabel lblSiteNavSortMnl;
        protected xcCheckBox cbSortStartPages;
        protected xcLabel lblSiteNavSortStrPg;
        protected PlaceHolder phSorting;
        protected xcLabel lblSortBy;
        /// <summary>
        /// SetBelvovanDefaultValues_SiteNavigation fills this with three items valued 0, 1 and 2;
        /// SetSiteData parses the selected value into data.SortBy.
        /// </summary>
        protected xcDropDownList xcDdlSortBy;
        protected xcRadioButton xcrbAsc;
        protected xcLabel xcLblbAsc;
        protected xcRadioButton xcrbDesc;
        protected xcLabel xclblDesc;
        protected PlaceHolder plRibbon;
        protected CheckBox cbMdfRibbon;
        protected xcLabel lblMdfRibbon;
        protected xcLabel lblModifyRibbon;
        protected RadioButton rdShowRibbon;
        protected RadioButton rdHideRibbon;
        protected PlaceHolder pnlNavigationLinks;
        protected xcCheckBox cbSiteNavDlt;
        protected xcLabel lblSiteNavDltLnkHeader;
        protected xcLabel lblTopLinkBarDesc;
        protected xcLabel lblContains;
        protected xcLabel lblSiteNavDltTtl;
        protected xcLabel lblSiteNavDltWebAdd;
        protected xcTextBox txtDeleteTtl;
        protected xcLabel lblSiteNavDltAnd;
        protected xcTextBox txtDeleteWebAddr;
        protected xcCheckBox cbAddLink;
        protected xcLabel lblSiteNavAddLink;
        protected xcLabel lblSiteNavAddLinkTtle;
        protected xcTextBox txtAddLinkTitle;
        protected xcLabel lblSiteNavAddLnkURL;
        protected xcTextBox txtAddLinkURL;
        protected xcPlusButton XcPlusTreeView;
        protected xcLabel lblTrVwHdr;
        protected xcMultiView mvTreeView;
        protected xcView View1;
        protected xcLabel lblTrVwDesc;
        protected xcCheckBox cbModifyQLunch;
        protected xcLabel lblTrVwMdfQck;
        protected xcRadioButton rbQuickLch;
        protected xcLabel lblTrVwMdfQckEnb;
        protected xcRadioButton rbQuickLchD;
        protected xcLabel XcLabel2;
        protected xcCheckBox cbModifyTreeVw;
        protected xcLabel lblTrVwMdfTrVw;
        protected xcRadioButton rbEnblTrVw;
        protected xcLabel lblTrVwMdfEnbTr;
        protected xcRadioButton rbDisTrVw;
        protected xcLabel XcLabel3;
        protected xcPlusButton XcPlusRegional;
        protected xcLabel lblRegSetHdr;
        protected xcMultiView mvRegionalSettings;
        protected xcView View2;
        protected xcCheckBox XcCheckBoxRegionalSettings;
        protected xcLabel lblRegionalSettings;
        protected xcCheckBox cbRegSetModfL;
        protected xcLabel lblRegSetMLcl;
        protected xcLabel lblRegSetMLclDesc;
        protected xcDropDownList ddlLocale;
        protected xcCheckBox cbSortOrdr;
        protected xcLabel lblRegSetMSrtOdr;
        protected xcDropDownList ddlSortOrder;
        protected xcCheckBox cbModifyZone;
        protected xcLabel lblRegSetMTZ;
        protected xcDropDownList ddlTimeZone;
        protected PlaceHolder PanelTimeFormat;
        protected xcCheckBox cbMoifyFmt;
        protected xcLabel lblRegSetMTF;
        protected xcRadioButton rb12;
        protected xcLabel lblRegSet12;
        protected xcRadioButton rb24;
        protected xcLabel lblRegSet24;
        protected xcCheckBox cbModifyCalender;
        protected xcLabel lblRegSetMCS;
        protected xcDropDownList DdlwebCalTypeWithROC;
        protected xcDropDownList DdlwebCalType;
        protected PlaceHolder PanelAdvanceHijri;
        protected xcLabel XcLabel1;
        protected DropDownList DdlwebHijriDays;
        protected xcCheckBox cbAlterCal;
        protected xcLabel lblRegSetMACS;
        protected xcDropDownList DdlwebAltCalTypeWithROC;
        protected xcDropDownList DdlwebAltCalType;
        protected xcCheckBox cbWorkWeek;
        protected xcLabel lblRegSetMWW;
        /// <summary>
        /// Each item is one bit of the work-week mask that SetSiteData builds; item order decides
        /// bit order, with the first item in the highest bit.
        /// </summary>
        protected CheckBoxList ChkListWeeklyMultiDays;
        protected xcLabel lblRegSetFDW;
        protected xcDropDownList DdlFirstDayOfWeek;
        protected xcLabel lblRegSetStrTm;
        protected xcDropDownList ddlStartTime;
        protected xcLabel lblRegSetFWY;
        protected xcDropDownList DdlFirstWeekOfYear;
        protected xcLabel lblRegSetET;
        protected xcDropDownList DdlEndTime;
        protected xcPlusButton XcPlusSearchVis;
        protected xcLabel xcSearchVisbHeader;
        protected xcMultiView mvSearchVisibility;
        protected xcView XcView1;
        protected xcCheckBox cbModifySiteCont;
        protected xcLabel lblModIdxSiteCont;
        protected xcLabel lblDescIdxSiteCont;
        protected xcRadioButton rbAllowIdxSiteCont;
        protected xcLabel lblModifyIdxSiteCont;
        protected xcRadioButton rbNotAllowIdxSiteCont;
        protected xcLabel XcLabel4;
        protected xcCheckBox cbModifyAPXPageCont;
        protected xcLabel lblModifyAPXPageCont;
        protected xcRadioButton rbNotIndxASPX;
        protected xcLabel lblNotIndxASPX;
        protected xcRadioButton rbAlwaysIndxASPX;
        protected xcLabel lblAlwaysIndxASPX;
        protected xcRadioButton rbNeverIndxASPX;
        protected xcLabel lblNeverIndxASPX;
        protected PlaceHolder plOfflineUser;
        protected xcCheckBox cbModifyOfflineClient;
        protected xcLabel lblModifyOfflineClientName;
        protected xcLabel lblModifyOfflineClient;
        protected xcRadioButton rbOfflineYes;
        protected xcRadioButton rbOfflineNo;
        protected PlaceHolder phRSS;
        protected xcPlusButton XcPlusRSS;
        protected xcLabel lblRSSHeader;
        protected xcMultiView mvRSS;
        protected xcView XcView2;
        protected xcCheckBox cbModifyRSSFeed;
        protected xcLabel lblModifyRSSFeed;
        protected xcRadioButton rbAllowRSSFeeds;
        protected xcLabel lblAllowRSSFeeds;
        protected xcRadioButton rbNotAllowRSSFeeds;
        protected xcLabel XcLabel5;
        protected xcCheckBox cbRSSAdv;
        protected xcLabel lblRSSAdv;
        protected xcLabel lblRSSAdvDesc;
        protected xcLabel lblRSSCopyright;
        protected xcTextBox txtRSSCopyright;
        protected xcLabel lblRSSManagingEditor;
        protected xcTextBox txtRSSManagingEdtr;
        protected xcLabel lblRSSWebMaster;
        protected xcTextBox txtRSSWebMaster;
        protected xcLabel lblRSSTTL;
        protected xcTextBox txtRSSTTL;
        protected RangeValidator RangeValidator1;
        protected xcPlusButton XcPlusCustomProperties;
        protected xcLabel XcLabel7;
        protected xcMultiView mvCustomProperties;
        protected xcView XcView3;
        protected xcCheckBox cbModifyCustomProperties;
        protected PlaceHolder CustomPropertiesPlaceHolder;

        #endregion

        #region constructors
        // The constructor on the object creates the data structure and sets default values.
        SiteData data = new SiteData();
        /// <summary>
        /// Backing field for Web: null until the first read, replaced by the source web during a
        /// duplicate-mode Reset, and disposed in Page_Unload.
        /// </summary>
        private IxcCPWeb m_Web = null;

        /// <summary>
        /// Validation messages that ValidateInput writes in order, later copied to the job schedule
        /// or shown through MenuCommon.DisplayMessages; ValidateInput writes at most six of the
        /// thirteen slots.
        /// </summary>
        private string[] sMessage = new string[13];

        #endregion constructors
        /// <summary>
        /// Cache for CustomProperties; null means the next read fetches the list again, which
        /// RebindCustomProperties forces.
        /// </summary>
        private List<CustomPropertiesData> m_CustomProperties = null;
        /// <summary>
        /// Null until IsDuplicate is first read or set; PutBackSiteData overwrites it with the
        /// value stored in loaded job parameters.
        /// </summary>
        private bool? _isDuplicate;

        /// <summary>
        /// Keeps a SiteData in ViewState under the key "data" and returns null when none is stored.
        /// The shared data field is not kept there: it starts as a new SiteData on every request.
        /// </summary>
        public SiteData ViewState_data
        {
            get
            {
                object data = ViewState["data"];
                if (data != null)
                    return (SiteData)data;

                return null;
            }
            set
            {
                ViewState["data"] = value;
            }
        }

        /// <summary>
        /// Asks the resolved Web, for its own LocaleID, whether the plain calendar lists (true) or
        /// the WithROC lists (false) apply; SetSiteData and SwapCalendars both branch on it, so the
        /// list that is shown is also the list that is read.
        /// </summary>
        private bool HideTaiwan
        {
            get
            {
                return Web.HideTaiwan(Web.LocaleID);
            }
        }
        #region overridden properties

        /// <summary>
        /// Typed view of the master page through which every master control is reached; the cast
        /// throws if the page runs under a master of another type.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get
            {
                return (xcAdminActions)this.Master;
            }
        }

        /// <summary>
        /// Control from master page
        /// </summary>
        protected xcButton btnCancel
        {
            get { return myMaster.btnCancel; }
        }

        /// <summary>
        /// Control from master page
        /// </summary>
        protected xcButton btnRun
        {
            get { return myMaster.btnRun; }
        }

        /// <summary>
        /// Control from master page
        /// </summary>
        protected xcButton btnReset
        {
            get { return myMaster.btnReset; }
        }

        /// <summary>
        /// Control from master page
        /// </summary>
        protected TreeBuilder TreeBuilder1
        {
            get { return myMaster.TreeBuilderMaster; }
        }

        /// <summary>
        /// ViewState-backed flag that is false until Page_Load sets it on first load; navigation
        /// defaults, SetSiteData and PutBackSiteData touch the publishing navigation and sorting
        /// controls only when it is true.
        /// </summary>
        public bool IsMoss
        {
            get
            {
                if (ViewState["IsMoss"] == null)
                    return false;

                return Convert.ToBoolean(ViewState["IsMoss"]);
            }
            set
            {
                ViewState["IsMoss"] = value;
            }
        }

        /// <summary>
        /// Recomputed on every read, not cached. It fetches the license stamp and is true only when
        /// the version is SPV14 or later, the stamp lists the "MetaData" feature, and
        /// IsFoundationOnly returns false.
        /// </summary>
        public bool showCustomProperties
        {
            get
            {
                xcStandardLib.BelvovanValue stamp = Belvovan.Core.Logic.Details.CPLicenseActivator.GetStamp(SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true);
                return Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14
                    && stamp.Features.IndexOf(xcStandardLib.BelvovanValue.getFeature("MetaData")) >= 0
                    && !galsaRio.Logic.SPAccess.IsFoundationOnly();
            }
        }

        /// <summary>
        /// ViewState-backed node id, Guid.Empty when never set.
        /// </summary>
        public Guid NodeGuid
        {
            get
            {
                object guid = ViewState["Guid"];
                if (guid != null)
                    return (Guid)guid;

                return Guid.Empty;
            }
            set
            {
                ViewState["Guid"] = value;
            }
        }

        /// <summary>
        /// ViewState-backed node type, an empty string when never set.
        /// </summary>
        public string NodeType
        {
            get
            {
                object type = ViewState["Type"];
                if (type != null)
                    return (string)type;

                return string.Empty;
            }
            set
            {
                ViewState["Type"] = value;
            }
        }

        /// <summary>
        /// The first read calls GetSPWeb and keeps the result in m_Web for the rest of the request;
        /// Reset may swap in the duplicate source web before any defaults are read from it.
        /// </summary>
        public IxcCPWeb Web
        {
            get
            {
                if (m_Web == null)
                {
                    m_Web = GetSPWeb();
                }

                return m_Web;
            }
            set
            {
                m_Web = value;
            }
        }

        /// <summary>
        /// Fetched on first read for the farm and for the resolved Web's web and site ids, so
        /// reading it also resolves Web; setting the backing field to null forces a new fetch.
        /// </summary>
        public List<CustomPropertiesData> CustomProperties
        {
            get
            {
                if (m_CustomProperties == null)
                {
                    Guid farmGuid = galsaRio.Logic.SPAccess.getFarmGuid();
                    m_CustomProperties = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetCustomProperties(farmGuid, Web.ID, Web.GetSiteId());
                }

                return m_CustomProperties;
            }
            set
            {
                m_CustomProperties = value;
            }
        }

        /// <summary>
        /// On first read, true only when the query string value Action is exactly "2". A value
        /// assigned later, such as the one PutBackSiteData restores, replaces it for the rest of
        /// the request.
        /// </summary>
        public bool IsDuplicate
        {
            get
            {
                if (!_isDuplicate.HasValue)
                {
                    _isDuplicate = Request.QueryString["Action"] == "2";
                }

                return _isDuplicate.Value;
            }

            set
            {
                _isDuplicate = value;
            }
        }

        #endregion overridden properties

        #region Page events

        protected void Page_Init(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on every request, and order matters: InitializePlusButtons assigns the MultiViews
        /// that Reset walks, and the taxonomy grid is loaded before anything reads it. The master
        /// buttons and schedule events are subscribed again each time, because event subscriptions
        /// do not survive across requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                 // The publishing assembly loading is the test for IsMoss, and any exception
                 // leaves the flag false. It runs only on first load because ViewState carries the
                 // result to postbacks.
                 try
                 {
                     System.Reflection.Assembly.LoadFile(galsaRio.Logic.CoreCommon.GetDLLFullPath("Microsoft.SharePoint.Publishing.dll"));
                     IsMoss = true;
                 }
                     catch
                     {
                         IsMoss = false;
                     }
            }
            // RSS visibility is decided on every request from the current selection, under
            // elevated privileges.
            xcSecurity.RunWithElevatedPrivileges(InitialRssSettings);
            MenuCommon.PageLoad(this, false);
            // Dynamically loaded controls must be re-created on every request, postbacks included,
            // so that their view state and events are restored; this call does that for the
            // taxonomy grid.
            LoadCustomProperties();
            Page.Title = IsDuplicate ? xcAdminResources.DuplicateSiteProperties : xcAdminResources.TaskTypeSetSiteProperties;

            InitializePlusButtons();

            if (!IsPostBack)
            {
                myMaster.enforcePolicy = true;
                myMaster.isSchedulingAvailable = true;
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = IsDuplicate ? "DuplicateSite" : "SetSite";

                // Fills every section from the resolved web; in duplicate mode it first opens the
                // source web.
                Reset();

                if (IsDuplicate)
                {
                    RebindCustomProperties();
                }

                myMaster.pnlPicker.Visible = false;

                // In save-parameters mode only Cancel is shown, otherwise only Run.
                btnCancel.Visible = myMaster.isInSaveParametersMode;
                btnRun.Visible = !myMaster.isInSaveParametersMode;

                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";
                myMaster.runTimer = true;
                myMaster.canCancel = myMaster.canRunAsync;
            }

            // In duplicate mode the section checkboxes no longer post back on each click. Most of
            // their handlers skip their work in this mode anyway, and the theme controls are
            // hidden.
            if (IsDuplicate)
            {
                myMaster.SetTitle(xcAdminResources.DuplicateSiteProperties);

                // Postback should be disabled on the controls on the master page used on this page 
                cbSiteTheme.AutoPostBack = false;
                XcCheckBoxSiteTitle.AutoPostBack = false;
                XcCheckBoxSiteDesc.AutoPostBack = false;
                cbModifyIcon.AutoPostBack = false;
                cbModifyVisualUpgrade.AutoPostBack = false;
                XcCheckBoxAllowRequest.AutoPostBack = false;
                XcCheckBoxAlowAnnonymous.AutoPostBack = false;
                cbGlobalNav.AutoPostBack = false;
                cbCurrentNav.AutoPostBack = false;
                cbModifiySorting.AutoPostBack = false;
                cbMdfRibbon.AutoPostBack = false;
                cbSiteNavDlt.AutoPostBack = false;
                cbAddLink.AutoPostBack = false;
                cbModifyQLunch.AutoPostBack = false;
                cbModifyTreeVw.AutoPostBack = false;
                XcCheckBoxRegionalSettings.AutoPostBack = false;
                cbModifySiteCont.AutoPostBack = false;
                cbModifyAPXPageCont.AutoPostBack = false;
                cbModifyOfflineClient.AutoPostBack = false;
                cbModifyRSSFeed.AutoPostBack = false;
                cbRSSAdv.AutoPostBack = false;
                cbModifyCustomProperties.AutoPostBack = false;
                // Disable some of the controls on the master page used on this page 

                this.divThemeControls.Visible = false;                
            }
            else
            {
                myMaster.SetTitle(xcAdminResources.SetSiteProperties);
            }

            // Set post back attributes on page controls 
            btnReset.Click += btnReset_Click;
            btnRun.Click += new EventHandler(btnRun_Click);
            // Reset must not be held back by the page validators.
            btnReset.CausesValidation = false;
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);

            if (!IsPostBack)
            {                
                // Runs after the schedule events are wired, greying the section inputs until their
                // checkbox is ticked; Reset has already called it once on this load.
                SetDefaultValues();
            }
        }

        #region handling schedule/parm events

        /// <summary>
        /// Called by the job scheduler to collect parameters. A validation failure copies the
        /// messages into the schedule and reports isGood false. Otherwise the form is copied into
        /// data and serialized to XML, the current selection is serialized too, and isGood is set
        /// to true.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (!ValidateInput())
            {
                sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }

            SetSiteData(false, "");
            string parm = galsaRio.Logic.CoreCommon.SerializeObjectToXML(data, typeof(SiteData));

            // When the serialized text does not begin with '<', exactly one leading character is
            // removed so that the stored parameter starts with the XML markup.
            if (parm[0] != '<')
            {
                parm = parm.Remove(0, 1);
            }

            myMaster.jobSchedule.parmXML = parm;
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());

            e.isGood = true;
        }

        /// <summary>
        /// On first load, when a schedule is opened for update or the master is in save-parameters
        /// mode, rebuilds the page from the stored parameter XML. data is assigned before Reset so
        /// duplicate mode finds the source ids in it. PutBackSiteData runs after Reset so the
        /// stored choices overwrite the web's current values. Empty XML leaves the page as Reset
        /// left it.
        /// </summary>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if ((myMaster.jobSchedule.FormMaintMode == "Update") || (true == myMaster.isInSaveParametersMode))
                {
                    string parmXML = myMaster.jobSchedule.parmXML;
                    if (!string.IsNullOrEmpty(parmXML)) {
                        data = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<SiteData>(parmXML);

                        Reset();
                        PutBackSiteData(false, "");
                    } 
                }
            }
        }

        #endregion

        /// <summary>
        /// On first load outside update mode, sets the selection panel image and text and the help
        /// link. In duplicate mode it also points the quick search at the farm and calls the
        /// selection's picker handler directly. Any exception is written to the status label rather
        /// than thrown.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    if (myMaster.jobSchedule.FormMaintMode != "Update")
                    {
                        if (IsDuplicate)
                        {
                            // The single farm value from Actions.GetFarm is used as both TopFarm
                            // and TopGuid for the quick search.
                            string mtdVal = xcAdmin.Logic.Actions.GetFarm(this);

                            // this sets data in the Quicksearch, but also sets TreeBuilder javascript to ensure QS results are shown on tree
                            myMaster.Selection.TreeBuilder.QuickSearch.TopFarm = mtdVal;
                            myMaster.Selection.TreeBuilder.QuickSearch.TopType = "FARM";
                            myMaster.Selection.TreeBuilder.QuickSearch.TopGuid = mtdVal;
                            myMaster.Selection.TreeBuilder.QuickSearch.ShowResults(false);

                            myMaster.Selection.btnPicker_Click(false, null);
                        
                            myMaster.Selection.TreeBuilder.ClearTargetMenu();
                        }
                        
                        myMaster.setPanelImageAndText("itemSelection", "../Images/info-panel.png", Belvovan.CommonCore.xcAdminResources.TargetSelection);
                        myMaster.HelpLink = IsDuplicate ? Resources.Help.DuplicateSiteProperties : Resources.Help.SetSiteProperties;
                    }
                    myMaster.isSchedulingAvailable = true;
                }
            }
            catch (Exception ex)
            {
                SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }
        }
        #endregion page events
        
        /// <summary>
        /// When custom properties are available, emits a startup script that shows or hides the
        /// taxonomy grid depending on whether view 0 of the custom properties MultiView is active.
        /// Example: with view 0 active the script reads ShowControl('&lt;grid client id&gt;',
        /// true);.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Flip GridView/Taxonomy Picker visibility on load if GridView is active
            if (showCustomProperties)
            {
                string scriptkey = "ToggleGrid";
                bool gridActive = mvCustomProperties.ActiveViewIndex == 0;
                string script = string.Format("ShowControl('{0}', {1});",
                                              taxonomyGrid.Grid.ClientID,
                                              gridActive.ToString().ToLower());


                // During an async postback the script has to go through ScriptManager to reach the
                // browser; a full page load uses ClientScript.
                if (ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), scriptkey, script, true);
                }
                else
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), scriptkey, script, true);
                }
            }
        }

        #region sets default values

        /// <summary>
        /// Greys and disables the detail inputs of every section so that nothing can be edited
        /// until its checkbox is ticked. The OnCheckedChanged handlers undo this one section at a
        /// time. Checked values are not touched, so the values Reset filled in stay visible.
        /// </summary>
        protected void SetDefaultValues()
        {
            // Set initial values
            lbxThemes.Enabled = false;
            XcTextBoxSiteTitle.Enabled = false;
            XcTextBoxSiteTitle.BackColor = Color.LightGray;
            XcTextBoxSiteDesc.Enabled = false;
            XcTextBoxSiteDesc.BackColor = Color.LightGray;
            radTxtIconURL.Enabled = false;
            radTxtIconURL.BackColor = Color.LightGray;
            XcLabel1_1.Enabled = false;
            radTxtIconDesc.Enabled = false;
            radTxtIconDesc.BackColor = Color.LightGray;

            XcLabelAllowRequest2.Enabled = false;
            XcTextBoxRequestEMail.Enabled = false;
            XcTextBoxRequestEMail.BackColor = Color.LightGray;
            XcRadioButtonAA1.Enabled = false;
            XcRadioButtonAA2.Enabled = false;
            XcRadioButtonAA3.Enabled = false;
            rbUsePrevUI.Enabled = false;
            rbPrevUI.Enabled = false;
            rbUpdateUI.Enabled = false;

            inheritTopNavRadioButton.Enabled = false;
            uniqueTopNavRadioButton.Enabled = false;
            rdShowSubsitesGlobal.Enabled = false;
            rdHideSubsitesGlobal.Enabled = false;
            rdShowPagesGlobal.Enabled = false;
            rdHidePagesGlobal.Enabled = false;
            txtMaxDynamicItemsGlobal.Enabled = false;

            inheritLeftNavRadioButton.Enabled = false;
            showSiblingsLeftNavRadioButton.Enabled = false;
            uniqueLeftNavRadioButton.Enabled = false;
            rdShowSubsitesCurrent.Enabled = false;
            rdHideSubsitesCurrent.Enabled = false;
            rdShowPagesCurrent.Enabled = false;
            rdHidePagesCurrent.Enabled = false;
            txtMaxDynamicItemsCurrent.Enabled = false;

            rbShowSubSites.Enabled = false;
            rbHideSubSites.Enabled = false;
            rbShowPages.Enabled = false;
            rbHidePages.Enabled = false;

            rbSortA.Enabled = false;
            rbSortM.Enabled = false;

            xcDdlSortBy.Enabled = false;
            xcrbAsc.Enabled = false;
            xcrbDesc.Enabled = false;
            // Recomputes the start-pages checkbox and the sort-by panel from the current radio
            // state.
            AjustSortingControls();
            rdShowRibbon.Enabled = false;
            rdHideRibbon.Enabled = false;

            txtDeleteTtl.Enabled = false;
            txtDeleteTtl.BackColor = Color.LightGray;
            txtDeleteWebAddr.Enabled = false;
            txtDeleteWebAddr.BackColor = Color.LightGray;
            // The navigation links placeholder is hidden entirely in duplicate mode.
            if(IsDuplicate)
            {
                pnlNavigationLinks.Visible = false;
            }
            txtAddLinkTitle.Enabled = false;
            txtAddLinkTitle.BackColor = Color.LightGray;
            txtAddLinkURL.Enabled = false;
            txtAddLinkURL.BackColor = Color.LightGray;

            rbQuickLch.Enabled = false;
            rbQuickLchD.Enabled = false;

            rbEnblTrVw.Enabled = false;
            rbDisTrVw.Enabled = false;

            cbRegSetModfL.Enabled = false;
            ddlLocale.Enabled = false;
            cbSortOrdr.Enabled = false;
            ddlSortOrder.Enabled = false;
            cbModifyZone.Enabled = false;
            ddlTimeZone.Enabled = false;
            cbMoifyFmt.Enabled = false;
            rb12.Enabled = false;
            rb24.Enabled = false;
            cbModifyCalender.Enabled = false;
            DdlwebCalTypeWithROC.Enabled = false;
            DdlwebCalType.Enabled = false;
            DdlwebHijriDays.Enabled = false;
            cbAlterCal.Enabled = false;
            DdlwebAltCalTypeWithROC.Enabled = false;
            DdlwebAltCalType.Enabled = false;
            cbWorkWeek.Enabled = false;
            ChkListWeeklyMultiDays.Enabled = false;
            DdlFirstDayOfWeek.Enabled = false;
            ddlStartTime.Enabled = false;
            DdlFirstWeekOfYear.Enabled = false;
            DdlEndTime.Enabled = false;

            rbAllowIdxSiteCont.Enabled = false;
            rbNotAllowIdxSiteCont.Enabled = false;

            rbNotIndxASPX.Enabled = false;
            rbAlwaysIndxASPX.Enabled = false;
            rbNeverIndxASPX.Enabled = false;

            rbOfflineYes.Enabled = false;
            rbOfflineNo.Enabled = false;

            rbAllowRSSFeeds.Enabled = false;
            rbNotAllowRSSFeeds.Enabled = false;

            txtRSSCopyright.Enabled = false;
            txtRSSCopyright.BackColor = Color.LightGray;
            txtRSSManagingEdtr.Enabled = false;
            txtRSSManagingEdtr.BackColor = Color.LightGray;
            txtRSSWebMaster.Enabled = false;
            txtRSSWebMaster.BackColor = Color.LightGray;
            txtRSSTTL.Enabled = false;
            txtRSSTTL.BackColor = Color.LightGray;

            // Grid enablement follows cbModifyCustomProperties, and is always off in duplicate
            // mode.
            if (showCustomProperties)
            {
                RefreshTaxonomyGrid();
            }

        }

        #endregion

        #region sets site Data

        /// <summary>
        /// Copies every section's controls into the shared data field, which callers then cache or
        /// serialize. Values are copied whether or not their section is ticked; the section
        /// checkboxes go into the blnMdf flags. Parsing steps throw when a list has no selection or
        /// a number is malformed.
        /// </summary>
        protected bool SetSiteData(bool blnRun, string taskID)
        {
            data.blnMdfTheme = cbSiteTheme.Checked;
            // we don't need themes for 2010
            if (IsDuplicate && Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                // In duplicate mode from SPV14 on, the theme name is taken straight from the
                // source web. Otherwise it comes from the lists, which needs a selected theme: a
                // SelectedIndex of -1 makes the hidden-list lookup throw.
                data.Themestr = Web.Theme;
            }
            else
            {
                data.Theme = lbThemeHidden.Items[lbxThemes.SelectedIndex].Text;
                data.Themestr = lbxThemes.SelectedItem.Text;
                data.ThemeImageURL = lbThemeHidden.Items[lbxThemes.SelectedIndex].Value;
                data.ThemeIndex = lbxThemes.SelectedIndex;
            }
            data.blnSetSiteTitle = XcCheckBoxSiteTitle.Checked;
            data.blnSetSiteDesc = XcCheckBoxSiteDesc.Checked;
            data.SiteTitle = XcTextBoxSiteTitle.Text;
            data.SiteDesc = XcTextBoxSiteDesc.Text;

            // This should be modify ICON
            data.blnMdfIcon = cbModifyIcon.Checked;        // Use grey values
            data.IconURL = radTxtIconURL.Text;
            data.IconDesc = radTxtIconDesc.Text;

            // New data for 2010 Visual Upgrade
            data.blnMdfVisualUpdate = cbModifyVisualUpgrade.Checked;
            // The visual upgrade choice is coded as 1, 2 or 3 for the three radio buttons, or 0
            // when none is checked. PutBackSiteData and SetBelvovanDefaultValues_SiteIcon decode
            // the same numbers.
            int nsel = 0;
            if (rbUsePrevUI.Checked)
            {
                nsel = 1;
            }
            else if (rbPrevUI.Checked)
            {
                nsel = 2;
            }
            else if (rbUpdateUI.Checked)
            {
                nsel = 3;
            }

            data.intVisualUpdate = nsel;
            
            data.blnAllowAccessRequest = XcCheckBoxAllowRequest.Checked;              // Use grey values
            data.RequestEMail = XcTextBoxRequestEMail.Text;
            data.blnAllowAnnonymous = XcCheckBoxAlowAnnonymous.Checked;
            data.blnAAEntireWeb = XcRadioButtonAA1.Checked;
            data.blnAAListsLibraries = XcRadioButtonAA2.Checked;
            data.blnAANothing = XcRadioButtonAA3.Checked;

            // Navigation
            // Modify Subsite
            int value;
            // Publishing navigation and sorting are read only when IsMoss is true. Before SPV14
            // the combined subsite and pages settings are used; from SPV14 on, the separate
            // global, current and ribbon settings are used.
            if (IsMoss)
            {
                data.PubhAssmPath = galsaRio.Logic.CoreCommon.GetDLLFullPath("Microsoft.SharePoint.Publishing.dll");
                if (SPACompatible.VersionNumber() < Belvovan.SPAccessCore.SPVersion.SPV14)
                {
                    data.blnMdfNaviSubSitePages = cbModifySub.Checked;         // Use grey values
                    data.blnShowSubSites = rbShowSubSites.Checked;
                    data.blnShowPages = rbShowPages.Checked;
                }
                else
                {
                    data.blnMdfGlobalNav = cbGlobalNav.Checked;
                    data.blnInheritTopNavGlobal = inheritTopNavRadioButton.Checked;
                    data.blnShowSubsitesGlobal = rdShowSubsitesGlobal.Checked;
                    data.blnShowPagesGlobal = rdShowPagesGlobal.Checked;
                    // Empty text leaves the limit in data at its earlier value; any other text
                    // must be an integer after trimming, or Convert.ToInt32 throws.
                    if (!string.IsNullOrEmpty(txtMaxDynamicItemsGlobal.Text))
                    {
                        data.intChildLimitGlobal = Convert.ToInt32(txtMaxDynamicItemsGlobal.Text.Trim());
                    }

                    data.blnMdfCurrentNav = cbCurrentNav.Checked;
                    data.blnInheritLeftNavCurrent = inheritLeftNavRadioButton.Checked;
                    data.blnSiblingLeftNavCurrent = showSiblingsLeftNavRadioButton.Checked;
                    data.blnShowSubsitesCurrent = rdShowSubsitesCurrent.Checked;
                    data.blnShowPagesCurrent = rdShowPagesCurrent.Checked;
                    if (!string.IsNullOrEmpty(txtMaxDynamicItemsCurrent.Text))
                    {
                        data.intChildLimitCurrent = Convert.ToInt32(txtMaxDynamicItemsCurrent.Text.Trim());
                    }

                    data.blnMdfRibbon = cbMdfRibbon.Checked;
                    data.blnShowRibbon = rdShowRibbon.Checked;
                }

                // Modify Sorting                
                data.blnMdfNaviSorting = cbModifiySorting.Checked;        // Use grey values
                data.blnSortAuto = rbSortA.Checked;
                data.blnSortMnl = rbSortM.Checked;

                if (xcrbAsc.Checked)
                {
                    data.blnSortOrderAsc = true;
                }
                else
                {
                    data.blnSortOrderAsc = false;
                }

                // The sort-by value is 0, 1 or 2 as set up when the list items were built; a value
                // that is not a number parses to 0.
                int.TryParse(xcDdlSortBy.SelectedItem.Value, out value);
                data.SortBy = value;
                data.SortBystr = xcDdlSortBy.SelectedItem.Text;

                data.blnSortStrPages = cbSortStartPages.Checked;

              // Records whether AjustSortingControls left the sort-by panel showing;
              // PutBackSiteData restores the panel's visibility from this flag.
              data.UpdateNavSort = phSorting.Visible;
            }
            // Site Delete Navigation
            data.blnMdfNaviDelTopLinkBar = cbSiteNavDlt.Checked;
            data.DeleteTopLinkBarTitle = txtDeleteTtl.Text;
            data.DeleteTopLinkBarURL = txtDeleteWebAddr.Text;

            // Site Add Navigation
            data.blnMdfNaviAddTopLinkBar = cbAddLink.Checked;
            data.AddTopLinkBarTitle = txtAddLinkTitle.Text;
            data.AddTopLinkBarURL = txtAddLinkURL.Text;

            // Site QuickLunch
            data.blnMdfTreeQuickLunch = cbModifyQLunch.Checked;        // Use grey values
            data.blnEnableQuickLunch = rbQuickLch.Checked;

            // Site TreeView
            data.blnMdfTreeView = cbModifyTreeVw.Checked;        // Use grey values
            data.blnEnableTreeView = rbEnblTrVw.Checked;

            // Site Regional Settings
            data.blnMdfLocale = cbRegSetModfL.Checked;        // Use grey values                        
            data.blnMdfSortOrder = cbSortOrdr.Checked;
            data.blnMdfTimeZone = cbModifyZone.Checked;
            data.blnMdfTimeFormat = cbMoifyFmt.Checked;
            data.blnMdfCalendar = cbModifyCalender.Checked;
            data.blnMdfAlternateCalendar = cbAlterCal.Checked;
            data.blnMdfWorkWeeks = cbWorkWeek.Checked;

            // Each regional value is stored twice, as a parsed number and as its display text; the
            // text is what PutBackSiteData puts back on the restored selection.
            data.regionalLocalId = int.Parse(ddlLocale.SelectedItem.Value);
            data.regionalLocalIdstr = ddlLocale.SelectedItem.Text;

            data.regionalSortOderId = int.Parse(ddlSortOrder.SelectedItem.Value);
            data.regionalSortOderIdstr = ddlSortOrder.SelectedItem.Text;

            data.regionalTimeZone = ushort.Parse(ddlTimeZone.SelectedItem.Value);
            data.regionalTimeZonestr = ddlTimeZone.SelectedItem.Text;

            if (rb24.Checked)
            {
                data.regionalTime24 = true;
                data.regionalTime24str = "24";
            }
            else
            {
                data.regionalTime24 = false;
                data.regionalTime24str = "12";
            }

            // The Hijri day adjustment is read only while the advanced Hijri panel is visible;
            // otherwise 0 is stored.
            if (PanelAdvanceHijri.Visible == true)
            {
                data.regionalHijriDays = short.Parse(DdlwebHijriDays.SelectedItem.Value);
                data.regionalHijriDaysstr = DdlwebHijriDays.SelectedItem.Text;
            }
            else
            {
                data.regionalHijriDays = 0;
            }

            // Reads whichever calendar pair SwapCalendars made visible: the WithROC pair when
            // HideTaiwan is false, the plain pair when it is true.
            if (!HideTaiwan)
            {
                data.regionalCalendarType = short.Parse(DdlwebCalTypeWithROC.SelectedItem.Value);
                data.regionalCalendarTypestr = DdlwebCalTypeWithROC.SelectedItem.Text;

                data.regionalAlternateCalendarType = short.Parse(DdlwebAltCalTypeWithROC.SelectedItem.Value);
                data.regionalAlternateCalendarTypestr = DdlwebAltCalTypeWithROC.SelectedItem.Text;
            }
            else
            {
                data.regionalCalendarType = short.Parse(DdlwebCalType.SelectedItem.Value);
                data.regionalCalendarTypestr = DdlwebCalType.SelectedItem.Text;

                data.regionalAlternateCalendarType = short.Parse(DdlwebAltCalType.SelectedItem.Value);
                data.regionalAlternateCalendarTypestr = DdlwebAltCalType.SelectedItem.Text;
            }

            // Builds the work-week mask. Each selected day ORs in a 1, and the value shifts left
            // after each of the first six items, so the first item ends in the highest of seven
            // bits. Example: only the first and last items selected gives 1, shifted through six
            // steps to 64, plus 1 = 65 (binary 1000001), which BitsToString and PopWorkWeek turn
            // back into the same selection. The text form starts with a comma, such as ",A,B".
            value = 0;
            int check = 0;

            data.regionalWorkDaysstr = "";
            foreach (ListItem i in ChkListWeeklyMultiDays.Items)
            {
                if (i.Selected)
                {
                    data.regionalWorkDaysstr = data.regionalWorkDaysstr + "," + i.Text;
                    value = value | 1;
                    if (check < 6)
                    {
                        value = value << 1;
                    }
                }
                else
                {
                    if (check < 6)
                    {
                        value = value << 1;
                    }
                }

                check += 1;
            }

            data.regionalWorkDays = (short)value;

            data.regionalFirstDayOfWeek = uint.Parse(DdlFirstDayOfWeek.SelectedItem.Value);
            data.regionalFirstDayOfWeekstr = DdlFirstDayOfWeek.SelectedItem.Text;
            data.regionalFirstWeekOfYear = short.Parse(DdlFirstWeekOfYear.SelectedItem.Value);
            data.regionalFirstWeekOfYearstr = DdlFirstWeekOfYear.SelectedItem.Text;
            // Work hours are stored as the list index times 60 and divided by 60 again on restore;
            // for example, index 9 is stored as 540.
            data.regionalStartTime = (short)(ddlStartTime.SelectedIndex * 60);
            data.regionalStartTimestr = ddlStartTime.SelectedItem.Text;
            data.regionalEndTime = (short)(DdlEndTime.SelectedIndex * 60);
            data.regionalEndTimestr = DdlEndTime.SelectedItem.Text;

            // Site Visibility in Search
            data.blnMdfVisibSiteContent = cbModifySiteCont.Checked;        // Use grey values
            // The stored flag is the inverse of the allow radio: choosing allow stores false and
            // the other choice stores true. PutBackSiteData applies the same inversion, so both
            // places must change together.
            if (rbAllowIdxSiteCont.Checked)
            {
                data.blnVisSiteContentAllow = false;
            }
            else
            {
                data.blnVisSiteContentAllow = true;
            }

            data.blnMdfVisibPageContent = cbModifyAPXPageCont.Checked;
            // Any state other than the always or do-not options, including none checked, is stored
            // as NeverIndex.
            if (rbAlwaysIndxASPX.Checked)
            {
                data.VisSiteAspxPageContent = SiteData.ASPXPageContent.AlwaysIndex;
            }
            else if (rbNotIndxASPX.Checked)
            {
                data.VisSiteAspxPageContent = SiteData.ASPXPageContent.DoNotIndex;
            }
            else
            {
                data.VisSiteAspxPageContent = SiteData.ASPXPageContent.NeverIndex;
            }

            // The offline flags are written only from SPV14 on and only when their checkbox is
            // ticked; otherwise data keeps whatever those fields already held.
            if (SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                if (cbModifyOfflineClient.Checked)
                {
                    data.blnMdfOfflineClientAval = true;
                    data.blnOfflineClientAval = rbOfflineYes.Checked; ;

                }
            }

            // Site RSS
            data.blnMdfRSS = cbModifyRSSFeed.Checked;        // Use grey values
            data.blnAllowRSS = rbAllowRSSFeeds.Checked;
            data.blnMdfRSSAdv = cbRSSAdv.Checked;        // Use grey values        

            data.RSSCopyright = txtRSSCopyright.Text;
            data.RSSMngEditor = txtRSSManagingEdtr.Text;
            data.RSSWebmaster = txtRSSWebMaster.Text;
            // An empty TTL leaves the stored value alone; any other text must parse as an int or
            // this line throws.
            if (txtRSSTTL.Text != "")
            {
                data.RSSTimeToLive = int.Parse(txtRSSTTL.Text);
            }

            // Custom Properties
            if (showCustomProperties && cbModifyCustomProperties.Checked)
            {
                // Builds the custom property list only when the section is available and ticked.
                // Each grid row is matched to a CustomProperties entry by column internal name,
                // term store id and term set id, taken from the row's cell text.
                List<CustomPropertiesData> customPropertiesList = new List<CustomPropertiesData>();
                List <string> resultsList = new List<string>();

                foreach (GridItem item in taxonomyGrid.Grid.Items)
                 {
                    GridDataItem GridItem = (GridDataItem)item;

                    CustomPropertiesData cpData = CustomProperties.Where(p =>
                        ((p.ColumnInternalName.ToString() == ((GridEditableItem)GridItem)["ColumnInternalName"].Text)
                        && (p.TermStoreGuid.ToString() == ((GridEditableItem)GridItem)["TermStoreGuid"].Text)
                        && (p.TermSetGuid.ToString() == ((GridEditableItem)GridItem)["TermSetGuid"].Text)))
                    .FirstOrDefault();

                    // When the cell text gives no match, the same three keys are read from the
                    // grid's data source at the row's index, provided the data source is a List of
                    // CustomPropertiesData in this request.
                    if (cpData == null)
                    {
                        if (taxonomyGrid.Grid.DataSource is List<CustomPropertiesData>)
                        {
                            List<CustomPropertiesData> sourceDataList = taxonomyGrid.Grid.DataSource as List<CustomPropertiesData>;

                            cpData = CustomProperties.Where(p =>
                                ((p.ColumnInternalName.ToString() == sourceDataList[item.ItemIndex].ColumnInternalName)
                                && (p.TermStoreGuid.ToString() == sourceDataList[item.ItemIndex].TermStoreGuid.ToString())
                                && (p.TermSetGuid.ToString() == sourceDataList[item.ItemIndex].TermSetGuid.ToString())))
                            .FirstOrDefault();
                        }
                    }

                    if (cpData != null)
                    {
                        xcCheckBox cbDelete = (xcCheckBox)GridItem.FindControl("cbDelete");
                        // A ticked delete box sends the property with an empty value list and
                        // records "Name=" in the results.
                        if (cbDelete.Checked)
                        {
                            cpData.SelectedValues = new List<Guid>();
                            customPropertiesList.Add(cpData);
                            resultsList.Add(string.Format("{0}={1}", cpData.PropertyName, string.Empty));
                        }
                        else
                        {
                            xcTaxonomyPicker txmPicker = (xcTaxonomyPicker)GridItem.FindControl("TaxonomyPicker");
                            // Otherwise a row counts only when its picker has at least one
                            // selected guid; rows with nothing picked and no delete tick are left
                            // out of both lists.
                            if ((txmPicker != null) && (txmPicker.SelectedGuids.Count > 0))
                            {
                                cpData.SelectedValues = txmPicker.SelectedGuids;
                                customPropertiesList.Add(cpData);

                                // Only the picker text before the first '|' is recorded; for
                                // example, picker text "Red|Blue" on property Color records
                                // "Color=Red".
                                string[] textParts = txmPicker.Text.Split('|');
                                if (textParts.Count() > 0)
                                {
                                    resultsList.Add(string.Format("{0}={1}", cpData.PropertyName, textParts[0]));
                                }
                                else
                                {
                                    resultsList.Add(xcAdminResources.NoCustomPropertiesFound);
                                }
                            }
                        }
                    }
                }
                // The results are joined with ';', giving for example "Color=Red;Size=" for one
                // picked row and one deleted row, and the modify flag is set to true.
                data.CustomProperties = customPropertiesList;
                data.CustomPropertiesResults = string.Join(";", resultsList.ToArray());
                data.blnMdfCustomProperties = true;
            }

            //Duplicate Settings
            data.IsDuplicate = IsDuplicate;
            // Source web ids and display name, which Reset fills in duplicate mode.
            data.SourceSiteGuid = txtSourceSiteGuid.Text;
            data.SourceWebGuid = txtSourceWebGuid.Text;
            data.SourceName = lblSourceName.Text;

            // other properties
            data.selection = myMaster.getSelection();

            // Always returns true; parse problems surface as exceptions instead.
            return true;
        }
        
        /// <summary>
        /// Reverse of SetSiteData: pushes a loaded SiteData back into the controls after Reset has
        /// built the lists. Radio pairs are set from one stored flag and its negation.
        /// </summary>
        protected bool PutBackSiteData(bool blnRun, string taskID)
        {
            cbSiteTheme.Checked = data.blnMdfTheme;
            // The theme is restored except in duplicate mode from SPV14 on, matching the branch in
            // SetSiteData; the stored index must fall within the theme list that was just rebuilt.
            if (!IsDuplicate || Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber < Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                imgTheme.ImageUrl = data.ThemeImageURL;
                lbxThemes.SelectedIndex = data.ThemeIndex;
                lbxThemes.SelectedItem.Text = data.Themestr;
            }

            XcCheckBoxSiteTitle.Checked = data.blnSetSiteTitle;
            XcCheckBoxSiteDesc.Checked = data.blnSetSiteDesc;
            XcTextBoxSiteTitle.Text = data.SiteTitle;
            XcTextBoxSiteDesc.Text = data.SiteDesc;
            cbModifyIcon.Checked = data.blnMdfIcon;
            radTxtIconURL.Text = data.IconURL;
            radTxtIconDesc.Text = data.IconDesc;

            // Visual upgrade values are restored only from SPV14 on; a stored code outside 1 to 3
            // leaves the radios as Reset set them.
            if (SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                cbModifyVisualUpgrade.Checked = data.blnMdfVisualUpdate;
                switch (data.intVisualUpdate)
                {
                    case 1:
                        rbUsePrevUI.Checked = true;
                        break;
                    case 2:
                        rbPrevUI.Checked = true;
                        break;
                    case 3:
                        rbUpdateUI.Checked = true;
                        break;
                    default:
                        break;
                }
            }

            XcCheckBoxAllowRequest.Checked = data.blnAllowAccessRequest;
            XcTextBoxRequestEMail.Text = data.RequestEMail;
            XcCheckBoxAlowAnnonymous.Checked = data.blnAllowAnnonymous;
            XcRadioButtonAA1.Checked = data.blnAAEntireWeb;
            XcRadioButtonAA2.Checked = data.blnAAListsLibraries;
            XcRadioButtonAA3.Checked = data.blnAANothing;

            if (IsMoss)
            {
                if (SPACompatible.VersionNumber() < Belvovan.SPAccessCore.SPVersion.SPV14)
                {
                    cbModifySub.Checked = data.blnMdfNaviSubSitePages;
                    rbShowSubSites.Checked = data.blnShowSubSites;
                    rbHideSubSites.Checked = !data.blnShowSubSites;
                    rbShowPages.Checked = data.blnShowPages;
                    rbHidePages.Checked = !data.blnShowPages;
                }
                else
                {
                    cbGlobalNav.Checked = data.blnMdfGlobalNav;
                    inheritTopNavRadioButton.Checked = data.blnInheritTopNavGlobal;
                    uniqueTopNavRadioButton.Checked = !data.blnInheritTopNavGlobal;
                    rdShowSubsitesGlobal.Checked = data.blnShowSubsitesGlobal;
                    rdHideSubsitesGlobal.Checked = !data.blnShowSubsitesGlobal;
                    rdShowPagesGlobal.Checked = data.blnShowPagesGlobal;
                    rdHidePagesGlobal.Checked = !data.blnShowPagesGlobal;
                    
                    txtMaxDynamicItemsGlobal.Text = data.intChildLimitGlobal.ToString();

                    cbCurrentNav.Checked = data.blnMdfCurrentNav;
                    inheritLeftNavRadioButton.Checked = data.blnInheritLeftNavCurrent;
                    showSiblingsLeftNavRadioButton.Checked = data.blnSiblingLeftNavCurrent;
                    // The unique left-navigation radio is checked only when neither inherit nor
                    // siblings was stored.
                    uniqueLeftNavRadioButton.Checked = !data.blnInheritLeftNavCurrent && !data.blnSiblingLeftNavCurrent;
                    rdShowSubsitesCurrent.Checked = data.blnShowSubsitesCurrent;
                    rdHideSubsitesCurrent.Checked = !data.blnShowSubsitesCurrent;
                    rdShowPagesCurrent.Checked = data.blnShowPagesCurrent;
                    rdHidePagesCurrent.Checked = !data.blnShowPagesCurrent;

                    txtMaxDynamicItemsCurrent.Text = data.intChildLimitCurrent.ToString();

                    cbMdfRibbon.Checked = data.blnMdfRibbon;
                    rdShowRibbon.Checked = data.blnShowRibbon;
                    rdHideRibbon.Checked = !data.blnShowRibbon;
                }

                cbModifiySorting.Checked = data.blnMdfNaviSorting;
                rbSortA.Checked = data.blnSortAuto;
                rbSortM.Checked = data.blnSortMnl;

                if (data.blnSortOrderAsc)
                {
                    data.blnSortOrderAsc = true;
                }
                else
                {
                    data.blnSortOrderAsc = false;
                }

                if (data.blnSortOrderAsc)
                {
                    xcrbAsc.Checked = true;
                    xcrbDesc.Checked = false;
                }
                else
                {
                    xcrbAsc.Checked = false;
                    xcrbDesc.Checked = true;
                }

                xcDdlSortBy.SelectedValue = data.SortBy.ToString();

                cbSortStartPages.Checked = data.blnSortStrPages;

                phSorting.Visible = data.UpdateNavSort;
            }

            // Site Delete Navigation
            cbSiteNavDlt.Checked = data.blnMdfNaviDelTopLinkBar;
            txtDeleteTtl.Text = data.DeleteTopLinkBarTitle;
            txtDeleteWebAddr.Text = data.DeleteTopLinkBarURL;

            // Site Add Navigation
            cbAddLink.Checked = data.blnMdfNaviAddTopLinkBar;
            txtAddLinkTitle.Text = data.AddTopLinkBarTitle;
            txtAddLinkURL.Text = data.AddTopLinkBarURL;

            // Site QuickLunch
            cbModifyQLunch.Checked = data.blnMdfTreeQuickLunch;
            rbQuickLch.Checked = data.blnEnableQuickLunch;

            // Site TreeView
            cbModifyTreeVw.Checked = data.blnMdfTreeView;
            rbEnblTrVw.Checked = data.blnEnableTreeView;

            // Site Regional Settings           
            cbRegSetModfL.Checked = data.blnMdfLocale;            
            cbSortOrdr.Checked = data.blnMdfSortOrder;
            cbModifyZone.Checked = data.blnMdfTimeZone;
            cbMoifyFmt.Checked = data.blnMdfTimeFormat;
            cbModifyCalender.Checked = data.blnMdfCalendar;
            cbAlterCal.Checked = data.blnMdfAlternateCalendar;
            cbWorkWeek.Checked = data.blnMdfWorkWeeks;

            ddlLocale.SelectedItem.Value = data.regionalLocalId.ToString();
            ddlLocale.SelectedItem.Text = data.regionalLocalIdstr;
            ddlSortOrder.SelectedItem.Value = data.regionalSortOderId.ToString();
            ddlSortOrder.SelectedItem.Text = data.regionalSortOderIdstr;
            ddlTimeZone.SelectedItem.Value = data.regionalTimeZone.ToString();
            ddlTimeZone.SelectedItem.Text = data.regionalTimeZonestr;

            if (data.regionalTime24)
            {
                rb24.Checked = true;
                rb12.Checked = false;
            }
            else
            {
                rb24.Checked = false;
                rb12.Checked = true;
            }

            DdlwebHijriDays.SelectedItem.Value = data.regionalHijriDays.ToString();
            DdlwebHijriDays.SelectedItem.Text = data.regionalHijriDaysstr;

            // Selects the stored calendar types in whichever list pair HideTaiwan makes visible.
            SwapCalendars(DdlwebCalType, DdlwebCalTypeWithROC, data.regionalCalendarType);

            SwapCalendars(DdlwebAltCalType, DdlwebAltCalTypeWithROC, data.regionalAlternateCalendarType);

            // Rebuilds the work days, the first day and week lists and the hour lists from the
            // stored values before the lines below overwrite the texts of the selected items.
            string bitstr = BitsToString((short)data.regionalWorkDays, 7);
            PopWorkWeek(bitstr, data.regionalFirstDayOfWeek, data.regionalFirstWeekOfYear);
            // Stored start and end values are divided by 60 to get list indexes, the reverse of
            // SetSiteData.
            PopWDayHours(data.regionalLocalId, data.regionalCalendarType, data.regionalTime24, (data.regionalStartTime) / 60, (data.regionalEndTime) / 60);

            DdlFirstDayOfWeek.SelectedItem.Value = data.regionalFirstDayOfWeek.ToString();
            DdlFirstDayOfWeek.SelectedItem.Text = data.regionalFirstDayOfWeekstr;
            DdlFirstWeekOfYear.SelectedItem.Value = data.regionalFirstWeekOfYear.ToString();
            DdlFirstWeekOfYear.SelectedItem.Text = data.regionalFirstWeekOfYearstr;

            ddlStartTime.SelectedIndex = (data.regionalStartTime) / 60;
            ddlStartTime.SelectedItem.Text = data.regionalStartTimestr;

            DdlEndTime.SelectedIndex = (data.regionalEndTime) / 60;
            DdlEndTime.SelectedItem.Text = data.regionalEndTimestr;

            // Site Visibility in Search 
            cbModifySiteCont.Checked = data.blnMdfVisibSiteContent;
            // Mirrors the inversion in SetSiteData: a stored true checks the not-allow option.
            if (data.blnVisSiteContentAllow)
            {
                rbAllowIdxSiteCont.Checked = false;
                rbNotAllowIdxSiteCont.Checked = true;
            }
            else
            {
                rbAllowIdxSiteCont.Checked = true;
                rbNotAllowIdxSiteCont.Checked = false;
            }

            cbModifyAPXPageCont.Checked = data.blnMdfVisibPageContent;
            if (data.VisSiteAspxPageContent == SiteData.ASPXPageContent.AlwaysIndex)
            {
                rbAlwaysIndxASPX.Checked = true;
                rbNotIndxASPX.Checked = false;
                rbNeverIndxASPX.Checked = false;
            }
            else if (data.VisSiteAspxPageContent == SiteData.ASPXPageContent.DoNotIndex)
            {
                rbAlwaysIndxASPX.Checked = false;
                rbNotIndxASPX.Checked = true;
                rbNeverIndxASPX.Checked = false;
            }
            else
            {
                rbAlwaysIndxASPX.Checked = false;
                rbNotIndxASPX.Checked = false;
                rbNeverIndxASPX.Checked = true;
            }

            // Site RSS
            cbModifyRSSFeed.Checked = data.blnMdfRSS;
            rbAllowRSSFeeds.Checked = data.blnAllowRSS;
            cbRSSAdv.Checked = data.blnMdfRSSAdv;
            txtRSSCopyright.Text = data.RSSCopyright;
            txtRSSManagingEdtr.Text = data.RSSMngEditor;
            txtRSSWebMaster.Text = data.RSSWebmaster;
            // A stored TTL of 0 or below leaves the box as Reset filled it.
            if (data.RSSTimeToLive > 0)
            {
                txtRSSTTL.Text = data.RSSTimeToLive.ToString();
            }

            // Custom Properties
            if (showCustomProperties)
            {
                // Only the modify checkbox is restored here; the grid pickers are not.
                cbModifyCustomProperties.Checked = data.blnMdfCustomProperties;
            }

            //Duplicate Properties
            IsDuplicate = data.IsDuplicate;
            txtSourceSiteGuid.Text = data.SourceSiteGuid;
            txtSourceWebGuid.Text = data.SourceWebGuid;
            lblSourceName.Text = data.SourceName;

            return true;
        }

        #endregion sets site Data

        #region button clicks

        // The user has clicked the Run button.

        // 3. Generate the data structure and push to cache
        // 4. Launch the UI that confirms the selection and provides a modal wait control.
        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Stops when the master's generic checks failed. Then it validates, gets a new task
            // id, copies the form into data, caches data under a task-specific key and opens the
            // verify page through a client-side Confirm call.
            if (!myMaster.GenericallyValidated)
                return;

            // On failure the collected messages are shown next to the Run button and nothing is
            // cached.
            if (!ValidateInput())
            {
                MenuCommon.DisplayMessages(sMessage, btnRun, this.myMaster.updButtons, null);
                return;
            }

            // Get taskID
            myMaster.GetNewTaskID();

            btnCancel.Visible = true;

            // Task id and session id are kept in ViewState for later postbacks of this page.
            ViewState["TaskID"] = myMaster.TaskID;
            ViewState["mySession"] = SessionId;

            // Method sets fields in object data from UI
            if (!SetSiteData(true, myMaster.TaskID))
                return;

            xcAdmin.Logic.Actions oAction = new Actions(Context);

            try
            {
                // Example: task id 42 gives the cache key ActionData_42, stored with the expiry
                // from GetUIChacheExpiration.
                Belvovan.CommonCore.xcCache.StoreCacheObject(data, "ActionData_" + myMaster.TaskID, galsaRio.Logic.CoreCommon.GetUIChacheExpiration());

                // The script is registered on the master's updButtonsMaster control and opens
                // xcSitePropertiesVerify.aspx with the same task id in its query string; errors
                // while caching or registering go to the status label.
                ScriptManager.RegisterStartupScript(this.Master.FindControl("updButtonsMaster"), typeof(string), "alertScript",
                    "Confirm('xcSitePropertiesVerify.aspx?TaskID=" + myMaster.TaskID + "');", true);
            }
            catch (Exception ex)
            {
                SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }
        }

        /// <summary>
        /// Validates User Input
        /// </summary>
        /// <returns></returns>
        bool ValidateInput()
        {
            // Returns false and fills sMessage when nothing is chosen to change, when a ticked
            // link section lacks required text, when anonymous access is ticked without a choice,
            // or when custom properties target a selection outside the home farm.
            bool valid = true;

            // Parallel arrays read by index k: checkbox A[k] requires text box D[k], and a miss
            // reports header B[k] and field label C[k]. The rows are add-link URL, add-link title
            // and delete-link title. Example: add link ticked with an empty URL gives "<add-link
            // header> - <URL label>: " followed by the MustEnter text.
            xcCheckBox[] A = new xcCheckBox[3] { cbAddLink, cbAddLink, cbSiteNavDlt };
            xcLabel[] B = new xcLabel[3] { lblSiteNavAddLink, lblSiteNavAddLink, lblSiteNavDltLnkHeader };
            xcLabel[] C = new xcLabel[3] { lblSiteNavAddLnkURL, lblSiteNavAddLinkTtle, lblSiteNavDltTtl };
            xcTextBox[] D = new xcTextBox[3] { txtAddLinkURL, txtAddLinkTitle, txtDeleteTtl };
            // Clears the slots this method writes before new messages are added from index 0.
            Array.Clear(sMessage, 0, 12);

            // Next free slot in sMessage, advanced after each message.
            int i = 0;

            // Check at least one is checked
            if (!cbSiteTheme.Checked && !cbModifyIcon.Checked
                && (SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14 ? !cbGlobalNav.Checked : !cbModifySub.Checked)
                && !XcCheckBoxSiteTitle.Checked && !XcCheckBoxAlowAnnonymous.Checked && !XcCheckBoxAllowRequest.Checked
                && !cbModifyQLunch.Checked
                && !cbModifyVisualUpgrade.Checked
                && !XcCheckBoxRegionalSettings.Checked && !cbModifySiteCont.Checked && !XcCheckBoxSiteDesc.Checked
                && !cbModifyAPXPageCont.Checked && !cbModifyRSSFeed.Checked && !cbRSSAdv.Checked
                && !cbAddLink.Checked && !cbSiteNavDlt.Checked && !cbModifiySorting.Checked && !cbModifyTreeVw.Checked
                && !cbModifyOfflineClient.Checked
                && !cbModifyCustomProperties.Checked
                )
            {
               // Reached when every checkbox in the condition above is clear; that condition tests
               // cbGlobalNav from SPV14 on and cbModifySub before. From SPV14 on, a ticked
               // current-navigation or ribbon checkbox still counts as a change, so the
               // at-least-one message is added only when both are clear. Below SPV14 there is no
               // such exception.
               bool currNavSelected = false;
               if (SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
               {
                  currNavSelected = cbCurrentNav.Checked;
                  currNavSelected = currNavSelected || cbMdfRibbon.Checked;
               }

               if( !currNavSelected)
               {
                  // we expect one of these to be true
                  sMessage[i] = xcAdminResources.AtLeastOneChange; ++i;
                  valid = false;
               }
            }

            // Check that entry fields have had text supplied when checked
            for (int k = 0; k < D.Length; k++)
            {
                // Example: the delete-link checkbox ticked with an empty title adds a message for
                // row 2; the delete web address is never required.
                if (A[k].Checked && D[k].Text == "")
                {
                    sMessage[i++] = B[k].Text + " - " + C[k].Text + ": " + xcAdminResources.MustEnter;
                    valid = false;
                }
            }
            // Anonymous access needs one of its three radio buttons checked.
            if(XcCheckBoxAlowAnnonymous.Checked && XcRadioButtonAA1.Checked== false
                && XcRadioButtonAA2.Checked== false && XcRadioButtonAA3.Checked== false)
            {
                sMessage[i++] = xcAdminResources.MustEnterAnonymous;
                valid = false;
            }

            // Custom properties can target only the home farm: any selected node whose farm id
            // differs from the local farm's id adds a message.
            if (showCustomProperties && cbModifyCustomProperties.Checked)
            {
                IxcCPFarm homeFarm = SPAccessA.GetFarm();
                List<PTTreeNode> foreignSelection = myMaster.Selection.SelectionList.Where(s => s.FARMGUID != homeFarm.Id).ToList<PTTreeNode>();
                if (foreignSelection.Count > 0)
                {
                    sMessage[i++] = xcAdminResources.AvailableForHomeFarmOnly;
                    valid = false;
                }
            }

            return valid;            
        }

        public void SetStatus(string msg)
        {
            lblStatus.Text = msg;
            updStatus.Update();
        }

        /// <summary>
        /// Rebuilds the form from the web's current values, resets each plus button together with
        /// its MultiView, hides the report viewer, and shows Run instead of Cancel.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            Reset();
            XcPlusSiteTheme.Reset(XcPlusSiteTheme, XcPlusSiteTheme.MultiView);
            XcPlusSiteIcon.Reset(XcPlusSiteIcon, XcPlusSiteIcon.MultiView);
            XcPlusAccessSettings.Reset(XcPlusAccessSettings, XcPlusAccessSettings.MultiView);
            XcPlusSiteNavigation.Reset(XcPlusSiteNavigation, XcPlusSiteNavigation.MultiView);
            XcPlusTreeView.Reset(XcPlusTreeView, XcPlusTreeView.MultiView);
            XcPlusRegional.Reset(XcPlusRegional, XcPlusRegional.MultiView);
            XcPlusSearchVis.Reset(XcPlusSearchVis, XcPlusSearchVis.MultiView);
            XcPlusRSS.Reset(XcPlusRSS, XcPlusRSS.MultiView);
            if (showCustomProperties)
            {
                XcPlusCustomProperties.Reset(XcPlusCustomProperties, XcPlusCustomProperties.MultiView); 
            }

            string vwrURL = galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcReportVwr.aspx";
            myMaster.ToggleReport(vwrURL, false);


            btnRun.Visible = true;
            btnCancel.Visible = false;

        }

        /// <summary>
        /// Clears only CheckBox controls that are direct children of the collection; nested
        /// containers are not searched, which is why Reset passes the inner placeholders
        /// separately. An ASP.NET RadioButton derives from CheckBox, so radio buttons that are
        /// direct children are cleared too.
        /// </summary>
        protected void UncheckCheckboxes(ControlCollection cntrlCol)
        {
            foreach (Control c in cntrlCol)
            {
                CheckBox cb = c as CheckBox;
                if (cb != null) cb.Checked = false;
            }
        }

        /// <summary>
        /// Drops the cached custom property list so that CustomProperties fetches it again for the
        /// current Web, then rebinds the grid.
        /// </summary>
        protected void RebindCustomProperties()
        {
            if (showCustomProperties)
            {
                m_CustomProperties = null;
                
                taxonomyGrid.Grid.DataSource = CustomProperties;
                taxonomyGrid.Grid.Rebind();
            }
        }

        /// <summary>
        /// Rebuilds the whole form from a web. In duplicate mode the source web is resolved first
        /// so that every later default reads from it. Then each section's checkboxes are cleared,
        /// the lists and values are filled, and SetDefaultValues greys the inputs last.
        /// </summary>
        protected void Reset()
        {
            if (IsDuplicate)
            {
                try
                {
                    Guid siteID = Guid.Empty;
                    Guid webID = Guid.Empty;

                    // Source ids come from data first, as loaded by jobSchedule_AfterLoad, and
                    // then from the hidden text boxes written on an earlier request. With neither,
                    // Web stays whatever it already resolves to.
                    if (!string.IsNullOrEmpty(data.SourceSiteGuid) && !string.IsNullOrEmpty(data.SourceWebGuid))
                    {
                        siteID = new Guid(data.SourceSiteGuid);
                        webID = new Guid(data.SourceWebGuid);
                    }
                    else if (!string.IsNullOrEmpty(txtSourceSiteGuid.Text) && !string.IsNullOrEmpty(txtSourceWebGuid.Text))
                    {
                        siteID = new Guid(txtSourceSiteGuid.Text);
                        webID = new Guid(txtSourceWebGuid.Text);
                    }

                    if ((siteID != Guid.Empty) && (webID != Guid.Empty))
                    {
                        IxcCPWeb spWeb = SPAccessA.GetWeb(siteID, webID);
                        if (spWeb == null)
                        {
                            // A source web that cannot be opened stops the reset with an
                            // exception.
                            throw new InvalidDataException("Source SPWeb for Duplicate Site Properties operation is not found");
                        }
                        this.m_Web = spWeb;
                    }

                    // The source label reads "Title (Url)" of the web in use, and its ids go into
                    // the hidden boxes for the next postback.
                    lblSelectProperties.Text = xcAdminResources.SelectPropertiesToDuplicateFrom;
                    lblSourceName.Text = string.Format("{0} ({1})", Web.Title, Web.Url);
                    txtSourceSiteGuid.Text = Web.GetSiteId().ToString();
                    txtSourceWebGuid.Text = Web.ID.ToString();
                }
                catch (Exception ex)
                {
                    // Failures are traced with their message and then thrown on to the caller.
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error getting source web for Duplicate Site Properties operation: {0}", ex.Message), galsaRio.Logic.CoreCommon.NavigationSwitch);
                    throw ex;
                }
            }

            // Each section's first view is cleared first, then the placeholders nested inside it,
            // because UncheckCheckboxes looks only at direct children.
            UncheckCheckboxes(XcPlusSiteTheme.MultiView.Views[0].Controls);

            UncheckCheckboxes(XcPlusSiteIcon.MultiView.Views[0].Controls);
            UncheckCheckboxes(((PlaceHolder)XcPlusSiteIcon.MultiView.Views[0].FindControl("plVisualUpgrade")).Controls);

            UncheckCheckboxes(XcPlusAccessSettings.MultiView.Views[0].Controls);

            UncheckCheckboxes(XcPlusSiteNavigation.MultiView.Views[0].Controls);
            UncheckCheckboxes((((PlaceHolder)XcPlusSiteNavigation.MultiView.Views[0].FindControl("plNavOffice14"))).Controls);
            UncheckCheckboxes((((PlaceHolder)XcPlusSiteNavigation.MultiView.Views[0].FindControl("plNavOffice12"))).Controls);
            UncheckCheckboxes((((PlaceHolder)XcPlusSiteNavigation.MultiView.Views[0].FindControl("plHolderNavMOSS"))).Controls);
            UncheckCheckboxes((((PlaceHolder)XcPlusSiteNavigation.MultiView.Views[0].FindControl("plRibbon"))).Controls);
            UncheckCheckboxes((((PlaceHolder)XcPlusSiteNavigation.MultiView.Views[0].FindControl("plOfflineUser"))).Controls);

            UncheckCheckboxes(XcPlusTreeView.MultiView.Views[0].Controls);

            UncheckCheckboxes(XcPlusRegional.MultiView.Views[0].Controls);
            UncheckCheckboxes((((PlaceHolder)XcPlusRegional.MultiView.Views[0].FindControl("PanelTimeFormat"))).Controls);

            UncheckCheckboxes(XcPlusSearchVis.MultiView.Views[0].Controls);
            UncheckCheckboxes(XcPlusRSS.MultiView.Views[0].Controls);

            if (showCustomProperties)
            {
                UncheckCheckboxes(XcPlusCustomProperties.MultiView.Views[0].Controls);
                RebindCustomProperties();
            }

            // The themes list is filled before SetBelvovanDefaultValues_Theme, because that method
            // selects an item by searching the filled lists.
            List<ListItem> g_ThmList = GetThemeList();
            PopulateThemesListBox(g_ThmList);
            SetBelvovanDefaultValues_Theme();
            SetBelvovanDefaultValues_SiteIcon();
            SetBelvovanDefaultValues_SiteAccess();
            SetBelvovanDefaultValues_SiteNavigation();
            SetBelvovanDefaultValues_TreeView();
            // Fills the regional lists and selects the web's current regional values.
            btnRegional_Click();
            SetBelvovanDefaultValues_SearchVisibility();
            SetBelvovanDefaultValues_RSS();
            
            // Must run after the SetBelvovanDefaultValues calls, because some of them enable
            // controls (the anonymous access radios, for example) and this call disables them
            // again.
            SetDefaultValues();
            UpdatePanel2.Update();
        }
        #endregion button clicks

        #region sites Themes
        /// <summary>
        /// Shows the preview for the chosen theme; the item value serves as the preview image URL.
        /// </summary>
        protected void lbxThemes_SelectedIndexChanged(object sender, EventArgs e)
        {
            imgTheme.ImageUrl = lbxThemes.SelectedValue;
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Need tp skip the reserved theme
        /// </summary>
        /// <param name="ThemeList"></param>
        protected void PopulateThemesListBox(List<ListItem> ThemeList)
        {
            // Splits each theme text on '|': the first part is shown in lbxThemes and the second
            // goes to lbThemeHidden at the same index, with the same value in both. A text with no
            // '|' makes the [1] lookup throw.
            char[] cSplit = new char[1] { '|' };
            lbxThemes.Items.Clear();
            lbThemeHidden.Items.Clear();
            foreach (ListItem l in ThemeList)
            {
                RadListBoxItem rCtl = new RadListBoxItem();
                ListItem sCtl = new ListItem();
                rCtl.Value = l.Value;
                sCtl.Value = l.Value;
                rCtl.Text = l.Text.Split(cSplit)[0];
                sCtl.Text = l.Text.Split(cSplit)[1];
                lbxThemes.Items.Add(rCtl);
                lbThemeHidden.Items.Add(sCtl);
            }            
        }

        ///<summary>
        /// Gets the available themes from SharePoint as a string. 
        ///</summary>        
        /// <returns></returns>
        protected List<ListItem> GetThemeList()
        {
            // The SPV14 notice label is shown only from SPV14 on and outside duplicate mode.
            if (SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14 && !IsDuplicate)    // This version doesnt include powerthemes
            {
                lblSP2010Theme.Visible = true;
            }
            else
            {
                lblSP2010Theme.Visible = false;
            }

            List<ListItem> rlst = SPActions.GetThemeList();
            // Sorts by display text, ignoring case, before the list boxes are filled, so list
            // indexes follow this order.
            rlst.Sort(delegate(ListItem x, ListItem y)
            {
                return string.Compare(x.Text, y.Text, true);
            });

            return rlst;
        }
        /// <summary>
        /// Case-insensitive comparison by Text, the same rule the sort delegate in GetThemeList
        /// uses.
        /// </summary>
        protected int Compare(ListItem x, ListItem y)
        {
            return string.Compare(x.Text, y.Text, true);
        }

        /// <summary>
        /// Selects the web's current theme, except in duplicate mode from SPV14 on. The preview
        /// image follows the selection.
        /// </summary>
        protected void SetBelvovanDefaultValues_Theme()
        {
            if (!(IsDuplicate && (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14)))
            {
                int index = 0;
                int selectindex = 0;

                if (lbxThemes.Items.Count > 0)
                {
                    // An empty theme is searched for as "none"; when no hidden entry matches under
                    // CompareTo, index 0 stays selected.
                    string Themestr = "none";
                    if (Web.Theme != "")
                    {
                        Themestr = Web.Theme;
                    }
                    foreach (ListItem l in lbThemeHidden.Items)
                    {
                        if (l.Text.CompareTo(Themestr) == 0)
                            selectindex = index;
                        else
                            index++;
                    }
                    lbxThemes.SelectedIndex = selectindex;
                    lbThemeHidden.SelectedIndex = selectindex;

                    imgTheme.ImageUrl = lbxThemes.SelectedItem.Value;
                }
            }
        }

        #endregion sites Themes

        #region site icon

        /// <summary>
        /// Fills the title, description, logo and visual upgrade controls from the web.
        /// </summary>
        protected void SetBelvovanDefaultValues_SiteIcon()
        {

            XcTextBoxSiteTitle.Text = Web.Title;
            XcTextBoxSiteDesc.Text = Web.Description;

            // For a web other than the current one, the logo URL and description are used as
            // stored. For the current web, a logo URL that does not contain the web URL (ignoring
            // case) gets the web URL put in front. A null logo leaves both boxes unchanged.
            if (!Web.IsCurrentWeb)
            { 
                radTxtIconURL.Text = Web.SiteLogoUrl;
                radTxtIconDesc.Text = Web.SiteLogoDescription;
            }
            else
            {
                if (Web.SiteLogoUrl != null)
                { 
                       if (!Web.SiteLogoUrl.ToLower().Contains(Web.Url.ToLower()) ) 
                       {
                           radTxtIconURL.Text = Web.Url + Web.SiteLogoUrl;                              
                       } else
                       {
                            radTxtIconURL.Text = Web.SiteLogoUrl;                              
                       } 
                    radTxtIconDesc.Text = Web.SiteLogoDescription;
                }
             }

            // The visual upgrade block shows only when the version is exactly SPV14, and the radio
            // matching the web's code 1, 2 or 3 is checked.
            if (SPACompatible.VersionNumber() == Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                plVisualUpgrade.Visible = true;
                switch (Web.GetWebVisualUpdateSettings())
                {
                    case 1:
                        rbUsePrevUI.Checked = true;
                        break;
                    case 2:
                        rbPrevUI.Checked = true;
                        break;
                    case 3:
                        rbUpdateUI.Checked = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                plVisualUpgrade.Visible = false;
            }
        }

        /// <summary>
        /// An empty logo URL fails validation; otherwise SPActions.IsProtocolAllowed decides.
        /// </summary>
        protected void CustomValidatorSiteLogoPath_ServerValidate(object sender, ServerValidateEventArgs e)
        {
            if (!String.IsNullOrEmpty(this.radTxtIconURL.Text))
            {
               e.IsValid = SPActions.IsProtocolAllowed(this.radTxtIconURL.Text);
            }
            else
            {
               e.IsValid = false;
            }
         }

        #endregion site icon

        #region site access

        /// <summary>
        /// The request e-mail is read only when access requests are enabled. It comes from a second
        /// web object opened for the same site and web ids under elevated privileges, and the using
        /// block disposes that object.
        /// </summary>
        protected void SetBelvovanDefaultValues_SiteAccess()
        {
            if (Web.RequestAccessEnabled)
            {
                Guid webId = Web.ID;
                Guid siteId = Web.GetSiteId();
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (IxcCPWeb s = SPAccessA.GetWeb(siteId, webId))
                    {
                        XcTextBoxRequestEMail.Text = s.RequestAccessEmail;
                    }
                });
            }

            // These radios are enabled here, but SetDefaultValues at the end of Reset disables
            // them again until the anonymous checkbox is ticked.
            XcRadioButtonAA1.Enabled = true;
            XcRadioButtonAA2.Enabled = true;
            XcRadioButtonAA3.Enabled = true;

            // State "On" checks AA1, "Enabled" checks AA2 and "Disabled" checks AA3; any other
            // value checks none of them, which ValidateInput then rejects if the section is
            // ticked.
            if (Web.AnonymousState == "On")
            {
                XcRadioButtonAA1.Checked = true;
            }
            else if (Web.AnonymousState == "Enabled")
            {
                XcRadioButtonAA2.Checked = true;
            }
            else if (Web.AnonymousState == "Disabled")
            {
                XcRadioButtonAA3.Checked = true;
            }
        }

        #endregion site access

        #region site navigation

        /// <summary>
        /// Reads a bool from the navigation state dictionary by key, through
        /// SetSitePropertiesOperation.GetValueFromNavigationSettings.
        /// </summary>
        private bool GetValueFromNavigationSettings(Dictionary<string, object> dict, string key)
        {
            return Belvovan.Core.Logic.Operations.SetSitePropertiesOperation.GetValueFromNavigationSettings(dict, key);
        }

        /// <summary>
        /// Without IsMoss it hides the publishing navigation placeholder and stops. Otherwise it
        /// sets placeholder visibility and radio states from the dictionary that
        /// CPSetSiteProperties.GetNavigState returns, keyed mostly by control id, then rebuilds the
        /// sort-by list.
        /// </summary>
        protected void SetBelvovanDefaultValues_SiteNavigation()
        {
            if (!IsMoss)
            {
                plHolderNavMOSS.Visible = false;
                return;
            }

            Dictionary<string, object> navigState = CPSetSiteProperties.GetNavigState(Web);

            // Before SPV14 only the combined subsite and pages radios are set, with each hide
            // radio set to the negation of its show key.
            if (SPACompatible.VersionNumber() < Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                plHolderNavMOSS.Visible = GetValueFromNavigationSettings(navigState, "plHolderNavMOSS");
                plNavOffice12.Visible = GetValueFromNavigationSettings(navigState, "plNavOffice12");
                plNavOffice14.Visible = GetValueFromNavigationSettings(navigState, "plNavOffice14");
                plRibbon.Visible = GetValueFromNavigationSettings(navigState, "plRibbon");            
                rbShowSubSites.Checked = GetValueFromNavigationSettings(navigState, "rbShowSubSites");
                rbHideSubSites.Checked = !GetValueFromNavigationSettings(navigState, "rbShowSubSites"); ;
                rbShowPages.Checked = GetValueFromNavigationSettings(navigState, "rbShowPages");
                rbHidePages.Checked = !GetValueFromNavigationSettings(navigState, "rbShowPages"); ;
            }
            else
            {
                plHolderNavMOSS.Visible = GetValueFromNavigationSettings(navigState, "plHolderNavMOSS");
                plNavOffice12.Visible = GetValueFromNavigationSettings(navigState, "plNavOffice12");
                plNavOffice14.Visible = GetValueFromNavigationSettings(navigState, "plNavOffice14");
                plRibbon.Visible = GetValueFromNavigationSettings(navigState, "plRibbon");
                inheritTopNavRadioButton.Checked = GetValueFromNavigationSettings(navigState ,"inheritTopNavRadioButton");                
                uniqueTopNavRadioButton.Checked = !inheritTopNavRadioButton.Checked;
                rdShowSubsitesGlobal.Checked = GetValueFromNavigationSettings(navigState, "rdShowSubsitesGlobal");
                rdHideSubsitesGlobal.Checked = !rdShowSubsitesGlobal.Checked;
                rdShowPagesGlobal.Checked = GetValueFromNavigationSettings(navigState, "rdShowPagesGlobal");
                rdHidePagesGlobal.Checked = !rdShowPagesGlobal.Checked;

                // The max-item text is copied only when its key exists, so a missing key leaves
                // the box unchanged; the value must be a string or the cast throws.
                if(navigState.ContainsKey("txtMaxDynamicItemsGlobal"))
                {
                   txtMaxDynamicItemsGlobal.Text = (string)navigState["txtMaxDynamicItemsGlobal"];
                }

                inheritLeftNavRadioButton.Checked = GetValueFromNavigationSettings(navigState, "inheritLeftNavRadioButton");
                showSiblingsLeftNavRadioButton.Checked = GetValueFromNavigationSettings(navigState, "showSiblingsLeftNavRadioButton");
                uniqueLeftNavRadioButton.Checked = GetValueFromNavigationSettings(navigState, "uniqueLeftNavRadioButton");
                rdShowSubsitesCurrent.Checked = GetValueFromNavigationSettings(navigState, "rdShowSubsitesCurrent");
                rdHideSubsitesCurrent.Checked = !rdShowSubsitesCurrent.Checked;
                rdShowPagesCurrent.Checked = GetValueFromNavigationSettings(navigState, "rdShowPagesCurrent");
                rdHidePagesCurrent.Checked = !rdShowPagesCurrent.Checked;

                if (navigState.ContainsKey("txtMaxDynamicItemsCurrent"))
                {
                    txtMaxDynamicItemsCurrent.Text = (string)navigState["txtMaxDynamicItemsCurrent"];
                }

                rdShowRibbon.Checked = GetValueFromNavigationSettings(navigState, "rdShowRibbon");
                rdHideRibbon.Checked = !rdShowRibbon.Checked;
            }

            // The sort-by items are rebuilt on each call, with values "0" for title, "1" for
            // created date and "2" for last modified date.
            xcDdlSortBy.Items.Clear();
            RadComboBoxItem itemTitle = new RadComboBoxItem(xcAdminResources.Title, "0");
            RadComboBoxItem itemCreatedDate = new RadComboBoxItem(xcAdminResources.CreatedDate, "1");
            RadComboBoxItem itemLastModifiedDate = new RadComboBoxItem(xcAdminResources.LastModifiedDate, "2");
            xcDdlSortBy.Items.Add(itemTitle);
            xcDdlSortBy.Items.Add(itemCreatedDate);
            xcDdlSortBy.Items.Add(itemLastModifiedDate);

            // The start-pages checkbox takes both its enabled state and its checked state from the
            // state dictionary.
            cbSortStartPages.Enabled = GetValueFromNavigationSettings(navigState, "cbSortStartPages");
            cbSortStartPages.Checked = GetValueFromNavigationSettings(navigState, "cbSortStartPagesChecked");

            rbSortA.Checked = GetValueFromNavigationSettings(navigState, "rbSortA");
            phSorting.Visible = GetValueFromNavigationSettings(navigState, "phSorting");

            rbSortM.Checked = GetValueFromNavigationSettings(navigState, "rbSortM");
            // The stored sort-by index is applied only when the key "oMtd2" is present, and that
            // value must be an int.
            if (navigState.ContainsKey("oMtd2"))
            {
                xcDdlSortBy.SelectedIndex = (int)navigState["oMtd2"];
            }

            xcrbAsc.Checked = GetValueFromNavigationSettings(navigState, "xcrbAsc");
            xcrbDesc.Checked = GetValueFromNavigationSettings(navigState, "xcrbDesc");
        }

        #endregion site navigation

        #region site Tree

        /// <summary>
        /// Each radio pair is set so that exactly one is checked, from the web's tree view and
        /// quick launch flags.
        /// </summary>
        protected void SetBelvovanDefaultValues_TreeView()
        {
            if (Web.TreeViewEnabled)
            {
                rbEnblTrVw.Checked = true;
                rbDisTrVw.Checked = false;
            }
            else
            {
                rbDisTrVw.Checked = true;
                rbEnblTrVw.Checked = false;
            }
            if (Web.QuickLaunchEnabled)
            {
                rbQuickLch.Checked = true;
                rbQuickLchD.Checked = false;
            }
            else
            {
                rbQuickLchD.Checked = true;
                rbQuickLch.Checked = false;
            }
        }

        #endregion site Tree

        #region Regional Settings

        /// <summary>
        /// Called from Reset without event arguments. Loads all regional values for the web through
        /// CPSetSiteProperties.GetRegionalSettings and fills the locale, sort order, time zone,
        /// time format, calendar, work week and work hour controls from them.
        /// </summary>
        protected void btnRegional_Click()
        {
            int nWebCol;
            int nWebColLCID;
            int nWebTimeZone;
            bool bTimeIs24;
            int nWebCalendarType;
            int nWebAltCalendarType;
            int nWebWorkDay;
            int nWebFirstDayOfWeek;
            int nWebFirstWeekOfYear;
            int nWebLCID;
            int nWebStartTime;
            int nWebEndTime;

            CPSetSiteProperties.GetRegionalSettings(Web, out nWebCol, out nWebColLCID, out nWebTimeZone, out bTimeIs24, out nWebCalendarType, out nWebAltCalendarType, out nWebWorkDay, out nWebFirstDayOfWeek, out nWebFirstWeekOfYear, out nWebLCID, out nWebStartTime, out nWebEndTime);

            PopLocaleList(Web.LocaleID);

            PopColList(nWebCol, nWebColLCID);

            PopTimeZoneList(nWebTimeZone);

            if (bTimeIs24)
            {
                rb24.Checked = true;
            }
            else
            {
                rb12.Checked = true;
            }

            // Shows or hides the Hijri panel, shows the right calendar pair, and selects the web's
            // calendar and alternate calendar.
            UpdtCalPnl(nWebCalendarType, nWebAltCalendarType, Web.LocaleID);

            // The work-day mask becomes a 7-character bit string whose first character belongs to
            // the first list item.
            string bitstr = BitsToString((short)nWebWorkDay, 7);
            PopWorkWeek(bitstr, (uint)nWebFirstDayOfWeek, (short)nWebFirstWeekOfYear);
            // Start and end values are divided by 60 to get indexes into the hour lists.
            PopWDayHours(nWebLCID, nWebCalendarType, bTimeIs24, (nWebStartTime) / 60, (nWebEndTime) / 60);

        }

        /// <summary>
        /// Recomputes regional defaults for the newly chosen locale id: calendar type with
        /// alternate calendar 0, time format, collation list, hour lists and work week.
        /// </summary>
        protected void ddlLocale_SelectedIndexChanged(object sender, EventArgs e)
        {
            int nWebLCID = int.Parse(ddlLocale.SelectedItem.Value);

            int nCalendarType;
            int nWebCol;
            bool bTime24;

            short nWebWorkDay;

            CPSetSiteProperties.GetRegionalSettings(Web, nWebLCID, out nCalendarType, out nWebCol, out bTime24, out nWebWorkDay);

            UpdtCalPnl(nCalendarType, 0, nWebLCID);

            bool bFlag = bTime24;

            UpdTimeFrmtPnl(bFlag, nWebLCID);

            // The hour lists that follow use 24-hour format unless the 12-hour radio is checked
            // and PanelTimeFormat is visible. For example, with 12-hour checked and the panel
            // hidden, the lists are still built as 24-hour. The current start and end indexes are
            // kept.
            PopColList(nWebCol, nWebLCID);

            // Get a list of available times to populate
            PopWDayHours(nWebLCID, nCalendarType, 
                (rb12.Checked == true ? !PanelTimeFormat.Visible : true), // Cant rely on regional setting selection will lie, i.e. its aggregated from another site
                ddlStartTime.SelectedIndex, DdlEndTime.SelectedIndex);            

            // First day of week and first week of year come from .NET's CultureInfo for the chosen
            // id, cast to their enum numbers; an id that .NET does not know makes the constructor
            // throw.
            CultureInfo ci = new CultureInfo(nWebLCID, false);
            int fday = (int)ci.DateTimeFormat.FirstDayOfWeek;
            int week = (int)ci.DateTimeFormat.CalendarWeekRule;
            string bitstr = BitsToString(nWebWorkDay, 7);
            PopWorkWeek(bitstr, (uint)fday, (short)week);
        }

        /// <summary>
        /// Enables both time radios and checks the one that matches bTime24. A 12-hour default
        /// returns here with both radios enabled.
        /// </summary>
        private void UpdTimeFrmtPnl(bool bTime24, int nWebLCID)
        {
            rb12.Enabled = true;
            rb24.Enabled = true;

            if (bTime24)
            {
                rb24.Checked = true;
                rb12.Checked = false;
            }
            else
            {
                rb12.Checked = true;
                rb24.Checked = false;
                return;
            }

            bool TimeChange24 = false;
            CultureInfo ci = new CultureInfo(nWebLCID, false);
            // For a 24-hour default, looks for any short time pattern of the culture that contains
            // 't', the AM/PM designator; if none has it, both radios are disabled so the choice
            // stays at 24-hour.
            foreach (string str in ci.DateTimeFormat.GetAllDateTimePatterns('t'))
            {
                if (str.IndexOf('t') != -1)
                {
                    TimeChange24 = true;
                    break;
                }
            }
            if (TimeChange24 == false)
            {
                rb12.Enabled = false;
                rb24.Enabled = false;
            }
        }

        /// <summary>
        /// Fills the start and end hour lists from the same array and selects the given indexes,
        /// which must lie within the array.
        /// </summary>
        private void PopWDayHours(int nWebLCID, int nCalendarType, bool bTime24, int nWorkDayStartHour, int nWorkDayEndHour)
        {
            string[] apHours = CPSetSiteProperties.PopWDayHoursDS(nWebLCID, nCalendarType, bTime24, nWorkDayStartHour, nWorkDayEndHour);

            ddlStartTime.DataSource = apHours;
            ddlStartTime.DataBind();

            DdlEndTime.DataSource = apHours;
            DdlEndTime.DataBind();

            ddlStartTime.SelectedIndex = nWorkDayStartHour;
            DdlEndTime.SelectedIndex = nWorkDayEndHour;
        }

        /// <summary>
        /// Binary text of the mask, left-padded with zeros to 7 characters; for example, 62 gives
        /// "111110", padded to "0111110".
        /// </summary>
        protected string BitsToString(short bits, int len)
        {
            string str = Convert.ToString(bits, 2);

            int zeros = 7 - str.Length;

            for (int i = 0; i < zeros; i++)
            {
                str = "0" + str;
            }
            return str;
        }

        /// <summary>
        /// Applies a 7-character bit string to the day list, character i to item i, and ignores the
        /// string when its length is not 7.
        /// </summary>
        private void PopWorkWeek(string sWDays, uint nFDayOfWeek, short nFWeekOfYear)
        {
            int nIndex;
            if (sWDays != null && sWDays.Length == 7)
            {
                for (nIndex = 0; nIndex < ChkListWeeklyMultiDays.Items.Count; nIndex++)
                {
                    ChkListWeeklyMultiDays.Items[nIndex].Selected = sWDays[nIndex] == '1' ? true : false;
                }
            }
            // The first-day and first-week lists select the last item whose value equals the given
            // number; with no match their selection is unchanged.
            for (nIndex = 0; nIndex < DdlFirstDayOfWeek.Items.Count; nIndex++)
            {
                if (nFDayOfWeek == uint.Parse(DdlFirstDayOfWeek.Items[nIndex].Value))
                {
                    DdlFirstDayOfWeek.SelectedIndex = nIndex;
                }
            }
            for (nIndex = 0; nIndex < DdlFirstWeekOfYear.Items.Count; nIndex++)
            {
                if (nFWeekOfYear == short.Parse(DdlFirstWeekOfYear.Items[nIndex].Value))
                {
                    DdlFirstWeekOfYear.SelectedIndex = nIndex;

                }
            }
        }

        /// <summary>
        /// Rebuilds the locale list in the sorted list's key order, with the display name as text
        /// and the locale id as value, and selects the item whose value equals lcidWeb.
        /// </summary>
        private void PopLocaleList(int lcidWeb)
        {
            SortedList<string, string> g_DicLocaleList = CPSetSiteProperties.PopLocaleList(Web); 


            ddlLocale.Items.Clear();

            for (int i = 0; i < g_DicLocaleList.Count; i++)
            {
                RadComboBoxItem Locale = new RadComboBoxItem(g_DicLocaleList.ElementAt(i).Key, g_DicLocaleList.ElementAt(i).Value);
                if (g_DicLocaleList.ElementAt(i).Value == lcidWeb.ToString())
                {
                    Locale.Selected = true;
                }
                ddlLocale.Items.Add(Locale);
            }
        }

        /// <summary>
        /// Builds the sort order list from the resource strings "Collation0" to "Collation38".
        /// Entries equal to the "GeneralCollation" string come first, in resource order; the rest
        /// follow, sorted by name without case under the locale's culture. The row holding the
        /// web's collation index is selected, otherwise row 0.
        /// </summary>
        private void PopColList(int nWebCol, int nWebColLCID)
        {
            DataTable col_tbl = new DataTable();
            col_tbl.Columns.Add(new DataColumn("CollationName", typeof(string)));
            col_tbl.Columns.Add(new DataColumn("CollationIndex", typeof(int)));

            // Two locale ids are replaced by others before the culture for the comparer is built.
            switch (nWebColLCID)
            {
                case 2087:
                    nWebColLCID = 1063;
                    break;
                case 4174:
                    nWebColLCID = 1038;
                    break;
            }

            SortedList sl = new SortedList(new CaseInsensitiveComparer(new CultureInfo(nWebColLCID)));
            string strGeneralCollation = SPActions.GetSPResourcesString("GeneralCollation");
            for (int i = 0; i < 39; i++)
            {
                string strCollation = SPActions.GetSPResourcesString("Collation" + i);
                if (strCollation != strGeneralCollation)
                {
                    // SortedList.Add throws on a duplicate key, so two collations with the same
                    // text would stop the fill.
                    sl.Add(strCollation, i);
                }
                else
                {
                    DataRow r = col_tbl.NewRow();
                    r[0] = strCollation;
                    r[1] = i;
                    col_tbl.Rows.Add(r);
                }
            }
            // FindIndex counts rows including the general entries placed first. Example: with one
            // general row, the third sorted collation lands at row index 3.
            int FindIndex = 0;
            for (int i = 0; i < sl.Count; i++)
            {
                DataRow r = col_tbl.NewRow();
                r[0] = sl.GetKey(i);
                int nIndex = (int)sl.GetByIndex(i);
                r[1] = nIndex;
                col_tbl.Rows.Add(r);
                if (nIndex == nWebCol)
                    FindIndex = col_tbl.Rows.Count - 1;
            }
            ddlSortOrder.DataSource = col_tbl;
            ddlSortOrder.DataTextField = "CollationName";
            ddlSortOrder.DataValueField = "CollationIndex";
            ddlSortOrder.DataBind();
            ddlSortOrder.SelectedIndex = FindIndex;
        }

        /// <summary>
        /// Fills the time zones with the dictionary value as text and the key as value, and selects
        /// the key equal to the current zone number.
        /// </summary>
        private void PopTimeZoneList(int nCurrentTimeZone)
        {
            ddlTimeZone.Items.Clear();

            Dictionary<string, string> TimeZoneList = CPSetSiteProperties.PopTimeZoneList(Web, nCurrentTimeZone);
            foreach (KeyValuePair<string, string> t in TimeZoneList)
            {
                RadComboBoxItem item = new RadComboBoxItem(t.Value, t.Key);
                item.Selected = (t.Key == nCurrentTimeZone.ToString());

                ddlTimeZone.Items.Add(item);
            }
        }

        /// <summary>
        /// HideTaiwan decides which of the two lists is shown and receives the selected value; the
        /// other list is hidden and keeps its selection.
        /// </summary>
        private void SwapCalendars(xcDropDownList calDD, xcDropDownList calWithTaiwanDD, int value)
        {
            xcDropDownList control;

            if (HideTaiwan)
            {
                control = calDD;
                calDD.Visible = true;
                calWithTaiwanDD.Visible = false;
            }
            else
            {
                control = calWithTaiwanDD;
                calDD.Visible = false;
                calWithTaiwanDD.Visible = true;
            }

            control.SelectedValue = value.ToString();
        }


        /// <summary>
        /// Updates the Hijri panel from the main calendar type, then shows the right list pair and
        /// selects the main and alternate calendars in it.
        /// </summary>
        private void UpdtCalPnl(int nCalendarType, int nAltCalendarType, int nWebLCID)
        {
            UpdateAdvanceHijriPanel(nCalendarType);

            SwapCalendars(DdlwebCalType, DdlwebCalTypeWithROC, nCalendarType);
            SwapCalendars(DdlwebAltCalType, DdlwebAltCalTypeWithROC, nAltCalendarType);
        }

        /// <summary>
        /// Only the main calendar type drives the Hijri panel; each list variant has its own
        /// handler.
        /// </summary>
        protected void DdlwebCalTypeIndex_Changed(object sender, EventArgs e)
        {
            int i = int.Parse(DdlwebCalType.SelectedItem.Value);
            UpdateAdvanceHijriPanel(i);
        }

        protected void DdlwebCalTypeWithROCIndex_Changed(object sender, EventArgs e)
        {
            int i = int.Parse(DdlwebCalTypeWithROC.SelectedItem.Value);
            UpdateAdvanceHijriPanel(i);
        }

        /// <summary>
        /// The advanced Hijri panel is visible only for calendar type 6.
        /// </summary>
        private void UpdateAdvanceHijriPanel(int nCalendarType)
        {
            const int c_nHijriCalendarValue = 6;
            PanelAdvanceHijri.Visible = (c_nHijriCalendarValue == nCalendarType);
        }

        #endregion Regional Settings

        #region Site Search and Visibility

        /// <summary>
        /// Sets search visibility from the web: the allow radio is checked when NoCrawl is false,
        /// the not-allow radio otherwise.
        /// </summary>
        protected void SetBelvovanDefaultValues_SearchVisibility()
        {
            if (Web.NoCrawl == false)
            {
                rbAllowIdxSiteCont.Checked = true;
            }
            else
            {
                rbNotAllowIdxSiteCont.Checked = true;
            }

            // ASPX indexing defaults to the always option and changes only when automatic indexing
            // is allowed: mode "Never" checks the never option and mode "Automatic" checks the
            // do-not option.
            rbAlwaysIndxASPX.Checked = true;
            rbNotIndxASPX.Checked = false;
            rbNeverIndxASPX.Checked = false;
            if (Web.AllowAutomaticASPXPageIndexing)
            {
                if (Web.ASPXPageIndexMode == "Never")
                {
                    // Grey values settings as disable
                    rbAlwaysIndxASPX.Checked = false;
                    rbNotIndxASPX.Checked = false;
                    rbNeverIndxASPX.Checked = true;
                }
                else if (Web.ASPXPageIndexMode == "Automatic")
                {
                    // Grey values settings as enable
                    rbAlwaysIndxASPX.Checked = false;
                    rbNotIndxASPX.Checked = true;
                    rbNeverIndxASPX.Checked = false;
                }
            }

            // Offline client radios are shown from SPV14 on and reflect the web's current
            // availability.
            if (SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                plOfflineUser.Visible = true;
                rbOfflineYes.Checked = Web.GetOfflineClientAvailability();
                rbOfflineNo.Checked = !rbOfflineYes.Checked;
            }
            else
            {
                plOfflineUser.Visible = false;
            }
        }

        #endregion

        #region Site RSS Feeds

        protected void SetBelvovanDefaultValues_RSS()
        {
            // Get defaults from farm properties and site 

            if (Web.SyndicationEnabled == true)
            {
                rbAllowRSSFeeds.Checked = true;
            }
            else
            {
                rbNotAllowRSSFeeds.Checked = true;
            }

            if (Web.AllProperties("vti_rss_Copyright") != null)
            {
                txtRSSCopyright.Text = Web.AllProperties("vti_rss_Copyright").ToString();
            }

            if (Web.AllProperties("vti_rss_ManagingEditor") != null)
            {
                txtRSSManagingEdtr.Text = Web.AllProperties("vti_rss_ManagingEditor").ToString();
            }

            if (Web.AllProperties("vti_rss_WebMaster") != null)
            {
                txtRSSWebMaster.Text = Web.AllProperties("vti_rss_WebMaster").ToString();
            }

            // A TTL entry that is missing, empty or "-1" shows as an empty box, which SetSiteData
            // then skips.
            if (Web.AllProperties("vti_rss_TimeToLive") != null)
            {
                string tstr = Web.AllProperties("vti_rss_TimeToLive").ToString();
                if (string.IsNullOrEmpty(tstr) || tstr == "-1")
                {
                    txtRSSTTL.Text = "";
                }
                else
                {
                    txtRSSTTL.Text = Web.AllProperties("vti_rss_TimeToLive").ToString();
                }
            }
            else
            {
                txtRSSTTL.Text = "";
            }
        }
        #endregion

        #region functions

        /// <summary>
        /// Resolves the web to work on. It starts from the current web and returns it unless the
        /// selection holds exactly one node on this farm of type WEB or SITE.
        /// </summary>
        protected IxcCPWeb GetSPWeb()
        {
            IxcCPWeb factWeb = SPAccessA.GetCurrentWeb();
            // if we are run directly use the selection 
            List<PTTreeNode> selected = MenuCommon.GetSelection(this);

            // if we are run from the ribbon after a pop back ...
            if (null == selected)
            {
                // With no selection, one is read from the cache when the query has ADD, POPUP or
                // STANDALONE, using search type "N" for STANDALONE and "R" otherwise.
                if ((null != Request.QueryString["ADD"]) || (null != Request.QueryString["POPUP"]) || (null != Request.QueryString["STANDALONE"]))
                {
                    string searchType = "R";
                    if (Request.QueryString["STANDALONE"] != null)
                        searchType = "N";

                    selected = MenuCommon.GetSelectionFromCache(this, searchType);
                }
            }

            if (null != selected && selected.Count > 0)
            {
                // A multi-node selection, a node on another farm, or a node that is neither WEB
                // nor SITE keeps the current web.
                if (selected.Count > 1)
                    return factWeb;

                // if the selection is on another farm return
                if (myMaster.CheckForOtherFarm(selected[0]))
                    return factWeb;

                PTTreeNode treeNode = selected[0];

                // if its not a web or site return
                if (treeNode.type != "WEB" && treeNode.type != "SITE")
                    return factWeb;

                // A SITE node is opened with Guid.Empty as its web id; a WEB node is opened with
                // its own web id.
                Guid sg = Guid.Empty;
                if (treeNode.type == "WEB")
                {
                    sg = treeNode.WEBGUID;
                }

                // Opened under elevated privileges; an exception is passed to
                // ThrowNotFoundException.
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {
                        factWeb = SPAccessA.GetWeb(treeNode.SITEGUID, sg);
                    }
                    catch (Exception ex)
                    {
                        galsaRio.Logic.CoreCommon.ThrowNotFoundException(ex);
                    }
                });

                return factWeb;
            }
            return factWeb;
        }

        /// <summary>
        /// Links each plus button to its MultiView. This must run on every request before Reset or
        /// btnReset_Click reads the MultiView, and the custom properties pair is linked only when
        /// that section is available.
        /// </summary>
        private void InitializePlusButtons()
        {
            XcPlusSiteTheme.MultiView = this.mvSiteTheme;
            XcPlusSiteIcon.MultiView = this.mvSiteIcon;
            XcPlusAccessSettings.MultiView = this.mvMultiViewAccess;
            XcPlusSiteNavigation.MultiView = this.mvSiteNavigation;
            XcPlusTreeView.MultiView = this.mvTreeView;
            XcPlusRegional.MultiView = this.mvRegionalSettings;
            XcPlusSearchVis.MultiView = this.mvSearchVisibility;
            XcPlusRSS.MultiView = this.mvRSS;

            if (showCustomProperties)
            {
                XcPlusCustomProperties.MultiView = this.mvCustomProperties;
            }
        }
        
        #endregion functions

        #region Redirecting

        /// <summary>
        /// Decides RSS section visibility from the selection, taken from Selection1 or else from
        /// the URL.
        /// </summary>
        protected void InitialRssSettings()
        {
            List<PTTreeNode> selected = Selection1.getSelection(this);

            if (null == selected)
            {
                selected = xcAdmin.Logic.MenuCommon.GetObjectFromURL(this, false) as List<PTTreeNode>;
            }

            if (null != selected && selected.Count > 0)
            {
                PTTreeNode scope = SelectionCommonA.getCommonScope(selected);
                // For a single node, its ids and type replace those of the computed common scope.
                if (selected.Count == 1)
                {
                    scope.WEBGUID = selected[0].WEBGUID;
                    scope.WAPGUID = selected[0].WAPGUID;
                    scope.SITEGUID = selected[0].SITEGUID;
                    scope.type = selected[0].type;
                }

                // A scope on another farm returns without changing visibility.
                if (myMaster.CheckForOtherFarm(scope))
                {
                    return;
                }

                // Hiding the section also sets data.RSSHidden on this request's data object.
                if (SPActions.IsRSSVisible(selected, scope))
                {
                    this.phRSS.Visible = true;
                    this.mvRSS.Visible = true;
                }
                else
                {
                    this.phRSS.Visible = false;
                    this.mvRSS.Visible = false;
                    data.RSSHidden = true;
                }
            }
        }
        #endregion
        #region Page Unload

        /// <summary>
        /// Disposes the web used in this request; reading Web here resolves one through GetSPWeb if
        /// nothing was resolved yet.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            Web.Dispose();
        }
        #endregion

        #region Grid

        /// <summary>
        /// These four handlers only recompute the sorting controls.
        /// </summary>
        protected void cbSortStartPages_CheckedChanged(object sender, EventArgs e)
        {
            AjustSortingControls();
        }

        protected void rbShowPages_CheckedChanged(object sender, EventArgs e)
        {
            AjustSortingControls();
        }

        protected void rbSortA_CheckedChanged(object sender, EventArgs e)
        {
            AjustSortingControls();
        }
        protected void rbSortM_CheckedChanged(object sender, EventArgs e)
        {
            AjustSortingControls();
        }

        /// <summary>
        /// The start-pages checkbox is enabled only when sorting is ticked, manual sorting is
        /// chosen, and pages are shown in any navigation. The sort-by panel shows for automatic
        /// sorting, or for manual sorting with pages shown and start pages ticked; for example,
        /// manual with start pages unticked hides it. Ascending is checked when neither order is.
        /// </summary>
        private void AjustSortingControls()
        {
            bool viaPages = rbShowPages.Checked || rdShowPagesCurrent.Checked || rdShowPagesGlobal.Checked;

            cbSortStartPages.Enabled = (cbModifiySorting.Checked && rbSortM.Checked) && viaPages;

            phSorting.Visible = rbSortA.Checked || ((rbSortM.Checked) && viaPages && cbSortStartPages.Checked);

            if (!xcrbAsc.Checked && !xcrbDesc.Checked)
            {
                xcrbAsc.Checked = true;
            }
        }

        /// <summary>
        /// Removes each of six section-title resource strings wherever they occur in the given
        /// text.
        /// </summary>
        private string RemovePrefixInfo(string sectionName)
        {
            string[] replaceContent = {
                                         xcAdminResources.SiteRSSFeeds,
                                         xcAdminResources.SiteSearchVisibility, 
                                         xcAdminResources.SiteRegionalSettings, 
                                         xcAdminResources.SiteNavSettings, 
                                         xcAdminResources.DeleteLinkintheTopLinkBar, 
                                         xcAdminResources.AddLinkintheTopLinkBar
                                     };

            foreach (var s in replaceContent)
            {
                sectionName = sectionName.Replace(s, "");
            }
            return sectionName;
        }

        /// <summary>
        /// A client answer of "Yes" triggers the master's run; any other argument does nothing.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument == "Yes")
            {
                myMaster.RunClick();
            }
        }

        #endregion

        #region applied to checkboxes

        // new handlers to support on delay of the textboxes and dropdowns until the pre-req check is applied
        protected void XcCheckBoxModifySiteTheme_OnCheckedChanged(object sender, EventArgs e)
        {
            // Each handler below enables a section's inputs (white background) when its checkbox
            // is ticked and greys them when it is not, undoing SetDefaultValues one section at a
            // time; in duplicate mode they change nothing.
            if (!IsDuplicate)
            {
                this.lbxThemes.Enabled = this.cbSiteTheme.Checked;
            }
        }

        protected void XcAddSiteIcon_OnCheckedChanged(object sender, EventArgs e)
        {
            // The logo URL box, the description box and their label follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyIcon.Checked)
                {
                    this.radTxtIconURL.Enabled = true;
                    this.radTxtIconURL.BackColor = Color.White;

                    this.XcLabel1_1.Enabled = true;
                    this.radTxtIconDesc.Enabled = true;
                    this.radTxtIconDesc.BackColor = Color.White;
                }
                else
                {
                    this.radTxtIconURL.Enabled = false;
                    this.radTxtIconURL.BackColor = Color.LightGray;

                    this.XcLabel1_1.Enabled = false;

                    this.radTxtIconDesc.Enabled = false;
                    this.radTxtIconDesc.BackColor = Color.LightGray;
                }
            }
        }

        protected void XcAllowAnonymous_OnCheckedChanged(object sender, EventArgs e)
        {
            // The three anonymous access radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.XcCheckBoxAlowAnnonymous.Checked)
                {
                    this.XcRadioButtonAA1.Enabled = true;
                    this.XcRadioButtonAA2.Enabled = true;
                    this.XcRadioButtonAA3.Enabled = true;
                }
                else
                {
                    this.XcRadioButtonAA1.Enabled = false;
                    this.XcRadioButtonAA2.Enabled = false;
                    this.XcRadioButtonAA3.Enabled = false;
                }
            }
        }

        protected void XcAddSiteTitle_OnCheckedChanged(object sender, EventArgs e)
        {
            // The title box follows its checkbox.
            if (!IsDuplicate)
            {
                if (this.XcCheckBoxSiteTitle.Checked)
                {
                    this.XcTextBoxSiteTitle.Enabled = true;
                    this.XcTextBoxSiteTitle.BackColor = Color.White;
                }
                else
                {
                    this.XcTextBoxSiteTitle.Enabled = false;
                    this.XcTextBoxSiteTitle.BackColor = Color.LightGray;
                }
            }
        }

        protected void XcAddSiteDesc_OnCheckedChanged(object sender, EventArgs e)
        {
            // The description box follows its checkbox.
            if (!IsDuplicate)
            {
                if (this.XcCheckBoxSiteDesc.Checked)
                {
                    this.XcTextBoxSiteDesc.Enabled = true;
                    this.XcTextBoxSiteDesc.BackColor = Color.White;
                }
                else
                {
                    this.XcTextBoxSiteDesc.Enabled = false;
                    this.XcTextBoxSiteDesc.BackColor = Color.LightGray;
                }
            }
        }

        protected void XcAddSiteAccess_OnCheckedChanged(object sender, EventArgs e)
        {
            // The request e-mail box and its label follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.XcCheckBoxAllowRequest.Checked)
                {
                    this.XcLabelAllowRequest2.Enabled = true;
                    this.XcTextBoxRequestEMail.Enabled = true;
                    this.XcTextBoxRequestEMail.BackColor = Color.White;
                }
                else
                {
                    this.XcLabelAllowRequest2.Enabled = false;
                    this.XcTextBoxRequestEMail.Enabled = false;
                    this.XcTextBoxRequestEMail.BackColor = Color.LightGray;
                }
            }
        }

        protected void XcVisualUpgrade_OnCheckedChanged(object sender, EventArgs e)
        {
            // The three visual upgrade radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyVisualUpgrade.Checked)
                {
                    this.rbUsePrevUI.Enabled = true;
                    this.rbPrevUI.Enabled = true;
                    this.rbUpdateUI.Enabled = true;
                }
                else
                {
                    this.rbUsePrevUI.Enabled = false;
                    this.rbPrevUI.Enabled = false;
                    this.rbUpdateUI.Enabled = false;
                }
            }
        }

        protected void XcCheckBoxRegionalSettings_OnCheckedChanged(object sender, EventArgs e)
        {
            // Unlike the others, ticks or clears all seven regional sub-checkboxes together even
            // in duplicate mode. Only the enabling is skipped in duplicate mode, while clearing
            // always disables the sub-checkboxes and their lists.
            if (this.XcCheckBoxRegionalSettings.Checked)
            {
                this.cbRegSetModfL.Checked = true;
                this.cbSortOrdr.Checked = true;
                this.cbModifyZone.Checked = true;
                this.cbMoifyFmt.Checked = true;
                this.cbModifyCalender.Checked = true;
                this.cbAlterCal.Checked = true;
                this.cbWorkWeek.Checked = true;

                if (!IsDuplicate)
                {
                    this.cbRegSetModfL.Enabled = true;
                    this.ddlLocale.Enabled = true;

                    this.cbSortOrdr.Enabled = true;
                    this.ddlSortOrder.Enabled = true;

                    this.cbModifyZone.Enabled = true;
                    this.ddlTimeZone.Enabled = true;

                    this.cbMoifyFmt.Enabled = true;
                    this.rb12.Enabled = true;
                    this.rb24.Enabled = true;

                    this.cbModifyCalender.Enabled = true;
                    this.DdlwebCalTypeWithROC.Enabled = true;
                    this.DdlwebCalType.Enabled = true;
                    this.DdlwebHijriDays.Enabled = true;

                    this.cbAlterCal.Enabled = true;
                    this.DdlwebAltCalTypeWithROC.Enabled = true;
                    this.DdlwebAltCalType.Enabled = true;

                    this.cbWorkWeek.Enabled = true;
                    this.ChkListWeeklyMultiDays.Enabled = true;
                    this.DdlFirstDayOfWeek.Enabled = true;
                    this.ddlStartTime.Enabled = true;
                    this.DdlFirstWeekOfYear.Enabled = true;
                    this.DdlEndTime.Enabled = true;
                }
            }
            else
            {   //No Enable...
                this.cbRegSetModfL.Checked = false;
                this.cbSortOrdr.Checked = false;
                this.cbModifyZone.Checked = false;
                this.cbMoifyFmt.Checked = false;
                this.cbModifyCalender.Checked = false;
                this.cbAlterCal.Checked = false;
                this.cbWorkWeek.Checked = false;

                this.cbRegSetModfL.Enabled = false;
                this.ddlLocale.Enabled = false;

                this.cbSortOrdr.Enabled = false;
                this.ddlSortOrder.Enabled = false;

                this.cbModifyZone.Enabled = false;
                this.ddlTimeZone.Enabled = false;

                this.cbMoifyFmt.Enabled = false;
                this.rb12.Enabled = false;
                this.rb24.Enabled = false;

                this.cbModifyCalender.Enabled = false;
                this.DdlwebCalTypeWithROC.Enabled = false;
                this.DdlwebCalType.Enabled = false;
                this.DdlwebHijriDays.Enabled = false;

                this.cbAlterCal.Enabled = false;
                this.DdlwebAltCalTypeWithROC.Enabled = false;
                this.DdlwebAltCalType.Enabled = false;

                this.cbWorkWeek.Enabled = false;
                this.ChkListWeeklyMultiDays.Enabled = false;
                this.DdlFirstDayOfWeek.Enabled = false;
                this.ddlStartTime.Enabled = false;
                this.DdlFirstWeekOfYear.Enabled = false;
                this.DdlEndTime.Enabled = false;
            }
        }

        protected void XcGlobalNav_OnCheckedChanged(object sender, EventArgs e)
        {
            // The global navigation radios and the max-items box follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbGlobalNav.Checked)
                {
                    this.inheritTopNavRadioButton.Enabled = true;
                    this.uniqueTopNavRadioButton.Enabled = true;
                    this.rdShowSubsitesGlobal.Enabled = true;
                    this.rdHideSubsitesGlobal.Enabled = true;
                    this.rdShowPagesGlobal.Enabled = true;
                    this.rdHidePagesGlobal.Enabled = true;
                    this.txtMaxDynamicItemsGlobal.Enabled = true;
                }
                else
                {
                    this.inheritTopNavRadioButton.Enabled = false;
                    this.uniqueTopNavRadioButton.Enabled = false;
                    this.rdShowSubsitesGlobal.Enabled = false;
                    this.rdHideSubsitesGlobal.Enabled = false;
                    this.rdShowPagesGlobal.Enabled = false;
                    this.rdHidePagesGlobal.Enabled = false;
                    this.txtMaxDynamicItemsGlobal.Enabled = false;
                }
            }
        }

        protected void XcCurrentNav_OnCheckedChanged(object sender, EventArgs e)
        {
            // The current navigation radios and the max-items box follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbCurrentNav.Checked)
                {
                    this.inheritLeftNavRadioButton.Enabled = true;
                    this.showSiblingsLeftNavRadioButton.Enabled = true;
                    this.uniqueLeftNavRadioButton.Enabled = true;
                    this.rdShowSubsitesCurrent.Enabled = true;
                    this.rdHideSubsitesCurrent.Enabled = true;
                    this.rdShowPagesCurrent.Enabled = true;
                    this.rdHidePagesCurrent.Enabled = true;
                    this.txtMaxDynamicItemsCurrent.Enabled = true;
                }
                else
                {
                    this.inheritLeftNavRadioButton.Enabled = false;
                    this.showSiblingsLeftNavRadioButton.Enabled = false;
                    this.uniqueLeftNavRadioButton.Enabled = false;
                    this.rdShowSubsitesCurrent.Enabled = false;
                    this.rdHideSubsitesCurrent.Enabled = false;
                    this.rdShowPagesCurrent.Enabled = false;
                    this.rdHidePagesCurrent.Enabled = false;
                    this.txtMaxDynamicItemsCurrent.Enabled = false;
                }
            }
        }


        protected void cbModifySub_OnCheckedChanged(object sender, EventArgs e)
        {
            // The combined subsite and pages radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifySub.Checked)
                {
                    this.rbShowSubSites.Enabled = true;
                    this.rbHideSubSites.Enabled = true;
                    this.rbShowPages.Enabled = true;
                    this.rbHidePages.Enabled = true;
                }
                else
                {
                    this.rbShowSubSites.Enabled = false;
                    this.rbHideSubSites.Enabled = false;
                    this.rbShowPages.Enabled = false;
                    this.rbHidePages.Enabled = false;
                }
            }
        }

        protected void XcModifiySorting_OnCheckedChanged(object sender, EventArgs e)
        {
            // The sorting radios, the sort-by list and the order radios follow the checkbox, and
            // then AjustSortingControls recomputes the controls that depend on them.
            if (!IsDuplicate)
            {
                this.rbSortA.Enabled = this.cbModifiySorting.Checked;
                this.rbSortM.Enabled = this.cbModifiySorting.Checked;
                this.xcDdlSortBy.Enabled = this.cbModifiySorting.Checked;
                this.xcrbAsc.Enabled = this.cbModifiySorting.Checked;
                this.xcrbDesc.Enabled = this.cbModifiySorting.Checked;

                AjustSortingControls();
            }
        }

        protected void XcMdfRibbon_OnCheckedChanged(object sender, EventArgs e)
        {
            // The ribbon radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbMdfRibbon.Checked)
                {
                    this.rdShowRibbon.Enabled = true;
                    this.rdHideRibbon.Enabled = true;
                }
                else
                {
                    this.rdShowRibbon.Enabled = false;
                    this.rdHideRibbon.Enabled = false;               
                }
            }
        }


        protected void XcSiteNavDlt_OnCheckedChanged(object sender, EventArgs e)
        {
            // The delete-link title and address boxes follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbSiteNavDlt.Checked)
                {
                    this.txtDeleteTtl.Enabled = true;
                    this.txtDeleteTtl.BackColor = Color.White;

                    this.txtDeleteWebAddr.Enabled = true;
                    this.txtDeleteWebAddr.BackColor = Color.White;
                }
                else
                {
                    this.txtDeleteTtl.Enabled = false;
                    this.txtDeleteTtl.BackColor = Color.LightGray;

                    this.txtDeleteWebAddr.Enabled = false;
                    this.txtDeleteWebAddr.BackColor = Color.LightGray;
                }
            }
        }

        protected void XcAddLink_OnCheckedChanged(object sender, EventArgs e)
        {
            // The add-link title and URL boxes follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbAddLink.Checked)
                {
                    this.txtAddLinkTitle.Enabled = true;
                    this.txtAddLinkTitle.BackColor = Color.White;

                    this.txtAddLinkURL.Enabled = true;
                    this.txtAddLinkURL.BackColor = Color.White;
                }
                else
                {
                    this.txtAddLinkTitle.Enabled = false;
                    this.txtAddLinkTitle.BackColor = Color.LightGray;

                    this.txtAddLinkURL.Enabled = false;
                    this.txtAddLinkURL.BackColor = Color.LightGray;
                }
            }
        }

        protected void XcModifyQLunchk_OnCheckedChanged(object sender, EventArgs e)
        {
            // The quick launch radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyQLunch.Checked)
                {
                    this.rbQuickLch.Enabled = true;
                    this.rbQuickLchD.Enabled = true;
                }
                else
                {
                    this.rbQuickLch.Enabled = false;
                    this.rbQuickLchD.Enabled = false;
                }
            }
        }

        protected void XcModifyTreeVw_OnCheckedChanged(object sender, EventArgs e)
        {
            // The tree view radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyTreeVw.Checked)
                {
                    this.rbEnblTrVw.Enabled = true;
                    this.rbDisTrVw.Enabled = true;
                }
                else
                {
                    this.rbEnblTrVw.Enabled = false;
                    this.rbDisTrVw.Enabled = false;
                }
            }
        }
       
        protected void XcModifySiteCont_OnCheckedChanged(object sender, EventArgs e)
        {
            // The site content indexing radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifySiteCont.Checked)
                {
                    this.rbAllowIdxSiteCont.Enabled = true;
                    this.rbNotAllowIdxSiteCont.Enabled = true;
                }
                else
                {
                    this.rbAllowIdxSiteCont.Enabled = false;
                    this.rbNotAllowIdxSiteCont.Enabled = false;
                }
            }
        }

        protected void XcModifyAPXPageCont_OnCheckedChanged(object sender, EventArgs e)
        {
            // The three ASPX indexing radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyAPXPageCont.Checked)
                {
                    this.rbNotIndxASPX.Enabled = true;
                    this.rbAlwaysIndxASPX.Enabled = true;
                    this.rbNeverIndxASPX.Enabled = true;
                }
                else
                {
                    this.rbNotIndxASPX.Enabled = false;
                    this.rbAlwaysIndxASPX.Enabled = false;
                    this.rbNeverIndxASPX.Enabled = false;
                }
            }
        }

        protected void XcModifyOfflineClient_OnCheckedChanged(object sender, EventArgs e)
        {
            // The offline client radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyOfflineClient.Checked)
                {
                    this.rbOfflineYes.Enabled = true;
                    this.rbOfflineNo.Enabled = true;
                }
                else
                {
                    this.rbOfflineYes.Enabled = false;
                    this.rbOfflineNo.Enabled = false;
                }
            }
        }

        protected void XcModifyRSSFeed_OnCheckedChanged(object sender, EventArgs e)
        {
            // The RSS allow radios follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbModifyRSSFeed.Checked)
                {
                    this.rbAllowRSSFeeds.Enabled = true;
                    this.rbNotAllowRSSFeeds.Enabled = true;
                }
                else
                {
                    this.rbAllowRSSFeeds.Enabled = false;
                    this.rbNotAllowRSSFeeds.Enabled = false;
                }
            }
        }

        protected void XcRSSAdv_OnCheckedChanged(object sender, EventArgs e)
        {
            // The four advanced RSS text boxes follow the checkbox.
            if (!IsDuplicate)
            {
                if (this.cbRSSAdv.Checked)
                {
                    this.txtRSSCopyright.Enabled = true;
                    this.txtRSSCopyright.BackColor = Color.White;

                    this.txtRSSManagingEdtr.Enabled = true;
                    this.txtRSSManagingEdtr.BackColor = Color.White;

                    this.txtRSSWebMaster.Enabled = true;
                    this.txtRSSWebMaster.BackColor = Color.White;

                    this.txtRSSTTL.Enabled = true;
                    this.txtRSSTTL.BackColor = Color.White;
                }
                else
                {
                    this.txtRSSCopyright.Enabled = false;
                    this.txtRSSCopyright.BackColor = Color.LightGray;

                    this.txtRSSManagingEdtr.Enabled = false;
                    this.txtRSSManagingEdtr.BackColor = Color.LightGray;

                    this.txtRSSWebMaster.Enabled = false;
                    this.txtRSSWebMaster.BackColor = Color.LightGray;

                    this.txtRSSTTL.Enabled = false;
                    this.txtRSSTTL.BackColor = Color.LightGray;
                }
            }
        }

        #endregion applied to checkboxes

        #region Grid handlers
        #region Custom Properties

        /// <summary>
        /// Called from Page_Load on every request. When the section is available, loads the
        /// taxonomy grid user control from the layouts path, adds it to the placeholder, binds it
        /// to CustomProperties with column index 5 shown, and sets its enabled state.
        /// </summary>
        protected void LoadCustomProperties()
        {
            if (showCustomProperties)
            {
                this.taxonomyGrid = (xcTaxonomyGrid)LoadControl(galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "UserControls/xcTaxonomyGrid.ascx");
                this.CustomPropertiesPlaceHolder.Controls.Add(this.taxonomyGrid);

                taxonomyGrid.Grid.DataSource = CustomProperties;
                taxonomyGrid.Grid.Columns[5].Visible = true;
                taxonomyGrid.Grid.DataBind();

                RefreshTaxonomyGrid();
            }
        }

        /// <summary>
        /// Re-applies grid enablement when the checkbox changes, outside duplicate mode.
        /// </summary>
        protected void xcModifyCustomProperties_OnCheckedChanged(object sender, EventArgs e)
        {
            if (!IsDuplicate)
            {
                RefreshTaxonomyGrid();
            }
        }

        /// <summary>
        /// In duplicate mode every row's picker and the grid itself are disabled; otherwise the
        /// grid is enabled exactly when the modify checkbox is ticked.
        /// </summary>
        private void RefreshTaxonomyGrid()
        {
            if (showCustomProperties)
            {
                if (IsDuplicate)
                {
                    // Enable/disable picker controls
                    foreach (GridDataItem item in taxonomyGrid.Grid.Items)
                    {
                        GridEditableItem editableItem = item;
                        xcTaxonomyPicker txm = editableItem["TermSet"].FindControl("TaxonomyPicker") as xcTaxonomyPicker;
                        if (txm != null)
                        {
                            txm.Enabled = false;
                        }
                    }
                    taxonomyGrid.Grid.Enabled = false;
                }
                else
                {
                    taxonomyGrid.Grid.Enabled = cbModifyCustomProperties.Checked;
                }
            }
        }
        #endregion Custom Properties
        #endregion
    }
}
