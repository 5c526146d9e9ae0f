/*
 * Shows a confirmation page listing the changes a pending admin action would make and, once
 * confirmed, runs copy or move actions through the action web service. Page_Load reads the TaskID
 * query value and picks a mode from its prefix: copy/move tasks, list settings tasks or site
 * property tasks. Each mode loads its data object from cache and binds it as Section/Value rows
 * into grdSiteProperties. grdSiteProperties_ItemDataBound1 then styles each row by matching its
 * section text against one of two lookup tables. ActionType and Selection live in ViewState so
 * that xcOK_Click, on postback, knows which branch to run; only the copy and move actions call the
 * service.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using galsaRio.Logic;
using System.Data;
using static galsaRio.Logic.SiteActions;
using xcStandardLib;
using Telerik.Web.UI;
using System.Xml.Serialization;
using System.Text;
using System.Security.Principal;

#endregion

namespace xcAdmin
{
    /// <summary>
    /// Derives from xcPage. The protected control fields correspond to the page markup, and the
    /// public data fields receive the cached action data while a request is handled.
    /// </summary>
    public class xcSitePropertiesVerify : xcPage
    {
        protected ScriptManager ScriptManager1;
        protected UpdatePanel updStatus;
        protected UpdateProgress UpdateProgress1;
        /// <summary>
        /// Set by GetCacheData; holds the site data last read from cache during the current
        /// request.
        /// </summary>
        public SiteData ActionData;
        /// <summary>
        /// Filled by reference each time CPCopyMove.GetCacheCopyMoveSiteDataNew runs, in
        /// InitializeCopyMove and again in xcOK_Click.
        /// </summary>
        public ActionDataHolder CopyMoveSiteData;
        public List<ActionDataHolder> CopyMoveSiteDatas;
        protected HtmlForm form1;
        protected RadAjaxManager RadAjaxManager1;
        protected xcLabel lblStatus;
        protected xcLabel lblVerifychanges;
        protected xcLabel lblSitePropertyChange;
        protected xcGrid grdSiteProperties;
        protected xcLabel lblSizeLimitMsg;
        protected xcButton xcOK;
        protected xcButton xcCancel;

        /// <summary>
        /// Holds the table the grid binds to. A new DataSet is made with each page instance, and
        /// InitializeChanges runs at most once per request, so ds.Tables[0] is the table added
        /// during that request.
        /// </summary>
        private DataSet ds = new DataSet("UserData");
        private DataSet originalUserData = new DataSet("UserData");
        /// <summary>
        /// Passes through SPAccessC.isClientOM on each read; nothing is stored here.
        /// </summary>
        public bool isClientOM
        {
            get { return SPAccessC.isClientOM; }
        }

        /// <summary>
        /// ASP.NET allows MasterPageFile to change only up to PreInit, which is why the master page
        /// is set in a PreInit handler rather than in Page_Load.
        /// </summary>
        private void xcSitePropertiesVerify_PreInit(object sender, System.EventArgs e)
        {
            this.MasterPageFile = "~/xcAdminActions.Master";
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Casts Master on each read; throws InvalidCastException if the page runs under a master
        /// of another type.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get
            {
                return (xcAdminActions)Master;
            }
        }

        public xcPage xcPageMaster
        {
            get { return (xcPage)Page; }
        }

        /// <summary>
        /// Kept in ViewState so that xcOK_Click, which runs on postback, sees the mode chosen
        /// during loading. An unset value reads as an empty string, which sends xcOK_Click to its
        /// final branch.
        /// </summary>
        public string ActionType
        {
            get
            {
                if (ViewState["ActionType"] != null)
                {
                    return ViewState["ActionType"].ToString();
                }
                return "";
            }
            set { ViewState["ActionType"] = value; }
        }

        /// <summary>
        /// Selection text returned by the cache lookup. It is stored in ViewState and passed to the
        /// delete-source schedule after a move.
        /// </summary>
        public string Selection
        {
            get
            {
                if (ViewState["Selection"] != null)
                {
                    return ViewState["Selection"].ToString();
                }
                return "";
            }
            set { ViewState["Selection"] = value; }
        }
        /// <summary>
        /// Runs on every request, postbacks included, so the grid is rebuilt from cache each time
        /// before click handlers run. With no TaskID query value, nothing is loaded and only the
        /// button scripts are set.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.GetServerTimeOut(Page);
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            string strTaskID = Request.QueryString["TaskID"];

            if (strTaskID != null)
            {
                // Prefix tests run in this order. A TaskID with none of the three prefixes is
                // treated as a site property task and used whole as the cache key suffix.
                if (strTaskID.StartsWith("ActionDataCopyMove"))
                {
                    Title = xcAdminResources.ActionRequestVerificationPage;
                    lblSitePropertyChange.Text = "";
                    lblVerifychanges.Text = xcAdminResources.VerifyActionRequest;
                    // Also sets ActionType and Selection as side effects.
                    InitializeCopyMove(strTaskID);

                    xcOK.Enabled = true;
                    xcOK.Text = xcAdminResources.OK;
                    lblSizeLimitMsg.Visible = true;
                }
                else if (strTaskID.StartsWith("SETLISTPROPERTIES"))
                {
                    ActionType = "SETLISTPROPERTIES";
                    lblSitePropertyChange.Text = xcAdminResources.ListSettingsChanges + ":";
                    Title = xcAdminResources.VerifyChanges;
                    lblVerifychanges.Text = xcAdminResources.VerifyChanges;
                    lblSizeLimitMsg.Text = string.Empty;
                    // Strips the prefix to get the cache id: a TaskID of SETLISTPROPERTIES42 gives
                    // 42, so the object is read from key ActionData_42.
                    string taskId = strTaskID.Substring("SETLISTPROPERTIES".Length);
                    this.InitializeChanges(GetListSettingsFromCache(taskId));
                }
                else if (strTaskID.StartsWith("DUPLICATELISTPROPERTIES"))
                {
                    ActionType = "DUPLICATELISTPROPERTIES";
                    lblSitePropertyChange.Text = xcAdminResources.ListSettingsChanges + ":";
                    Title = xcAdminResources.VerifyChanges;
                    lblVerifychanges.Text = xcAdminResources.VerifyChanges;
                    lblSizeLimitMsg.Text = string.Empty;
                    // Same stripping as above, with the longer prefix.
                    string taskId = strTaskID.Substring("DUPLICATELISTPROPERTIES".Length);
                    this.InitializeChanges(GetListSettingsFromCache(taskId));
                }
                else
                {
                    lblSitePropertyChange.Text = xcAdminResources.SitePropertyChanges + ":";
                    Title = xcAdminResources.VerifyChanges;
                    lblVerifychanges.Text = xcAdminResources.VerifyChanges;
                    // Here the whole TaskID forms the key, so a TaskID of 42 reads ActionData_42.
                    // ActionType is not set on this path and stays empty.
                    InitializeChanges(GetCacheData(strTaskID));
                    lblSizeLimitMsg.Visible = false;
                }
            }
            if (!IsPostBack)
            {
                // Returning false cancels the button's default action, so on the first load Cancel
                // is handled in the browser by returnToParent.
                xcCancel.Attributes.Add("onclick", "returnToParent();return false;");
            }
            if (!IsPostBack)
            {
                // The script adds a beginRequest handler to the ASP.NET AJAX PageRequestManager.
                // Once an asynchronous postback starts, the handler disables both buttons, so the
                // action cannot be submitted a second time while it runs.
                xcOK.OnClientClick = "var prm = Sys.WebForms.PageRequestManager.getInstance(); prm.add_beginRequest(BeginRequestHandler); function BeginRequestHandler(sender, args) {document.getElementById('" + xcOK.ClientID + "').disabled = true; document.getElementById('" + xcCancel.ClientID + "').disabled = true;}";
            }
        }

        /// <summary>
        /// Loads copy/move task data and binds a summary. The cache lookup must return at least one
        /// entry, because SiteDataList[0] is read without a count check. Move tasks go through
        /// InitializeChanges, so custom property splitting and prefix removal apply to them. Other
        /// tasks bind the display table directly and may add a destination list.
        /// </summary>
        private void InitializeCopyMove(string TaskID)
        {
            // Retrieve Data from Cache
            string selection;
            // Also fills CopyMoveSiteDatas and CopyMoveSiteData by reference.
            List<ActionDataHolder> SiteDataList = CPCopyMove.GetCacheCopyMoveSiteDataNew(TaskID, ref CopyMoveSiteDatas, ref CopyMoveSiteData, out selection);
            Selection = selection;

            ActionDataHolder FirstSiteData = SiteDataList[0];
            lblSitePropertyChange.Text = CPCopyMove.GetSitePropertyChangeText(FirstSiteData);

            bool isMovingSite = false, isACT = false; ;
            // Returns the action name, stored in ActionType, and reports whether the first entry
            // is a move and whether it is an ACT action; both flags steer the layout below.
            this.ActionType = CPCopyMove.GetActionType(FirstSiteData, out isMovingSite, out isACT);
            if (isMovingSite)
            {
                this.InitializeChanges(FirstSiteData);
                return;
            }

            DataTable returnTable = new DataTable("xyz123");

            // Only the first entry's table is displayed; further entries contribute only their
            // destinations to the list box below.
            SiteDataList[0].BuildDisplayTable(returnTable, Belvovan.SPAccessAdmin.SPACompatible.VersionNumber());
            Belvovan.Lib.xcListBox DestListBox = new Belvovan.Lib.xcListBox();

            grdSiteProperties.Columns[0].HeaderText = xcAdminResources.Section;
            grdSiteProperties.Columns[1].HeaderText = xcAdminResources.Value;
            grdSiteProperties.DataSource = returnTable;
            grdSiteProperties.DataBind();

            // A list box is added only when the task has more than one entry; with a single entry
            // the grid stays exactly as bound.
            if (SiteDataList.Count > 1)
            {
                DestListBox.ID = "lbDestUrlList";
                DestListBox.Height = Unit.Pixel(70);
                DestListBox.Width = Unit.Pixel(220);

                List<string> DestinationList = CPCopyMove.GetDestionations(SiteDataList);

                foreach (string destination in DestinationList)
                {
                    RadListBoxItem newitem = new RadListBoxItem(destination);
                    DestListBox.Items.Add(newitem);
                }
                // Row position of the destination row in the display table built above: the fifth
                // row normally, the third for ACT actions. The list box goes into that row's value
                // cell, Cells[3], so these indexes must follow any change to the row order
                // BuildDisplayTable produces.
                int index = 4;
                if (isACT) { index = 2; }

                grdSiteProperties.Items[index].Cells[3].Controls.Add(DestListBox);

                // Registers the grid as both the initiator and the updated control, so its AJAX
                // requests refresh the grid together with the added list box.
                RadAjaxManager1.AjaxSettings.AddAjaxSetting(grdSiteProperties, grdSiteProperties);
            }
        }

        /// <summary>
        /// Reads the cached object and also stores it in ActionData. The direct cast throws
        /// InvalidCastException if the cached object is of another type.
        /// </summary>
        public SiteData GetCacheData(string taskID)
        {
            ActionData = (SiteData)xcCache.getStoredCacheObject("ActionData_" + taskID, false);
            return ActionData;
        }

        /// <summary>
        /// Uses the same key scheme as GetCacheData, cast to ListPropertySettings.
        /// </summary>
        public ListPropertySettings GetListSettingsFromCache(string taskId)
        {
            return (ListPropertySettings)xcCache.getStoredCacheObject("ActionData_" + taskId, false);
        }

        public string strURL = "";

        /// <summary>
        /// Reads the ASP.NET cache entry whose key is URL, converts it to text, and keeps that text
        /// in strURL as well as returning it.
        /// </summary>
        public string GetCacheURL(string URL)
        {
            strURL = Cache.Get(URL).ToString();
            return strURL;
        }

        /// <summary>
        /// Builds the Section/Value table for Data and binds it. In the processed copy, custom
        /// property rows are split out and, for SiteData, category prefixes are removed from
        /// section names. Must run at most once per request, because binding reads ds.Tables[0].
        /// </summary>
        public void InitializeChanges(ActionDataHolder Data)
        {
            DataTable table = new DataTable("xyz123");
            Data.BuildDisplayTable(table, Belvovan.SPAccessAdmin.SPACompatible.VersionNumber());
            // Copy duplicates both the structure and the rows, so the edits below never touch
            // table.
            DataTable displayTable = table.Copy();

            // breakup custom properties token into separate row
            var customPropRow = displayTable
                  .AsEnumerable()
                  .Where(r => r.Field<object>("Section").ToString() == xcAdminResources.ModifyCustomProperties)
                  .FirstOrDefault();

	        // Only the first row whose section equals ModifyCustomProperties is split.
	        if (customPropRow != null)
			{
                 string valueStr = customPropRow["Value"].ToString();
                 if (!string.IsNullOrEmpty(valueStr))
                {
                    // A value such as a=1;b=2 becomes two appended rows: a with 1 and b with 2.
                    // Pieces without exactly one equals sign are dropped. For example, c=d=e
                    // splits into three parts and the empty piece after a trailing semicolon into
                    // one, so neither adds a row.
                    string[] codedArray = valueStr.Split(new char[] { ';' });
                    foreach (string code in codedArray)
                    {
                        string[] newcodedvalue = code.Split(new char[] { '=' });
                        if (newcodedvalue.Count() == 2)
                        {
                            DataRow propertyRow = displayTable.NewRow();
                            propertyRow["Section"] = newcodedvalue[0];
                            propertyRow["Value"] = newcodedvalue[1];
                            // New rows go at the end of the table, after all other sections.
                            displayTable.Rows.Add(propertyRow);
                        }
                    }
                    // remove custom prop token row
                    displayTable.Rows.Remove(customPropRow);
                }

            }


            // Prefix removal applies only when Data is a SiteData; other holder types keep their
            // section text.
            if (Data is SiteData)
            {
                foreach (DataRow data in displayTable.Rows)
                {
                    // Rows with an empty value keep their section text unchanged.
                    if (!string.IsNullOrEmpty(data["Value"].ToString()))
                    {
                        string Section = data["Section"].ToString();
                        data["Section"] = RemovePrefixInfo(Section);
                    }
                }
            }
            // The grid binds to the processed copy. The untouched original goes into originalUserData, which
            // nothing here reads.
            originalUserData.Tables.Add(table);
            ds.Tables.Add(displayTable);
            grdSiteProperties.Columns[0].HeaderText = xcAdminResources.Section;
            grdSiteProperties.Columns[1].HeaderText = xcAdminResources.Value;
            grdSiteProperties.DataSource = ds.Tables[0];
            grdSiteProperties.DataBind();
        }

        /// <summary>
        /// Removes every occurrence of each listed category text from sectionName, one category
        /// after another. For example, a section made of SiteNavSettings followed by a label ends
        /// as the label alone, and a section equal to a category becomes an empty string. Matching
        /// is case sensitive, as String.Replace is.
        /// </summary>
        private string RemovePrefixInfo(string sectionName)
        {
            string[] sectionCategoryResources = new string[] {
                xcAdminResources.SiteRSSFeeds,
                xcAdminResources.SiteSearchVisibility,
                xcAdminResources.SiteRegionalSettings,
                xcAdminResources.SiteNavSettings,
                xcAdminResources.DeleteLinkintheTopLinkBar,
                xcAdminResources.AddLinkintheTopLinkBar,
                xcAdminResources.CustomProperties
            };

            foreach (string resKeyValue in sectionCategoryResources)
            {
                sectionName = sectionName.Replace(resKeyValue, "");
            }

            return sectionName;
        }

        /// <summary>
        /// Styles each data row after binding; Cells[2] holds the section text and Cells[3] the
        /// value. Values equal to Cleared or Blank are shown in bold. The row gets the CSS class of
        /// the first lookup key that exactly equals its section text, or indented when none
        /// matches. So a heading gets VerifyItemSection, a sub heading gets VerifyItemSectionLvl2,
        /// and a plain property row is indented.
        /// </summary>
        protected void grdSiteProperties_ItemDataBound1(object sender, GridItemEventArgs e)
        {
            if ((e.Item.ItemType == GridItemType.Item) || (e.Item.ItemType == GridItemType.AlternatingItem))
            {
                // Reads TaskID again to tell list settings tasks from the rest; ActionType is not
                // consulted here.
                string strTaskID = Request.QueryString["TaskID"];

                if (e.Item.Cells[3].Text == xcAdminResources.Cleared || e.Item.Cells[3].Text == xcAdminResources.Blank)
                {
                    e.Item.Cells[3].Style["font-weight"] = "bold";
                }

                Dictionary<string, string> styleLookup = new Dictionary<string, string>();
                // List settings rows keep their section and value each on one line.
                if (strTaskID.StartsWith("SETLISTPROPERTIES") || strTaskID.StartsWith("DUPLICATELISTPROPERTIES"))
                {
                    styleLookup = CreateFormatLookupForListSettings();
                    e.Item.Cells[2].Wrap = false;
                    e.Item.Cells[3].Wrap = false;
                }
                else
                {
                    styleLookup = CreateFormatLookUp();
                }


                foreach (KeyValuePair<string, string> kvp in styleLookup)
                {
                    if (e.Item.Cells[2].Text == kvp.Key)
                    {
                        e.Item.CssClass = kvp.Value;
                        break;
                    }
                }

                // An empty class after the loop means no key matched.
                if (e.Item.CssClass == "")
                    e.Item.CssClass = "indented";

            }
        }

        /// <summary>
        /// Maps list settings headings to the top-level style and their sub sections to the
        /// second-level style; a new list setting heading needs an entry here to be styled as a
        /// heading. Two resource texts with equal values would make the initializer throw
        /// ArgumentException, since Dictionary.Add rejects duplicate keys.
        /// </summary>
        protected Dictionary<string, string> CreateFormatLookupForListSettings()
        {
            string mainCategory = "VerifyItemSection";
            string subCategory = "VerifyItemSectionLvl2";

            var tempDictionary = new Dictionary<string, string>
                                     {
                                        { xcAdminResources.NameDescriptionAndNavigation, mainCategory },
                                        { xcAdminResources.VersioningSettings, mainCategory },
                                        { xcAdminResources.EnableAudienceTargeting, mainCategory },                                     
                                        { xcAdminResources.AdvancedSettings, mainCategory },
                                        { xcAdminResources.ListTypesToProcess, mainCategory },
                                        { xcAdminResources.ValidationSettings, mainCategory },
                                        { xcAdminResources.ColumnDefualtValueSettings, mainCategory },
                                        { xcAdminResources.OtherSettings, mainCategory },

                                        { xcAdminResources.NameAndDescriptionListProperties, subCategory },
                                        { xcAdminResources.NavigationListProperties, subCategory },
                                        { xcAdminResources.ContentApprovalListProperties, subCategory },
                                        { xcAdminResources.DocumentVersionHistoryListProperties, subCategory },
                                        { xcAdminResources.DraftItemSecurityListProperties, subCategory },
                                        { xcAdminResources.RequireCheckOutListProperties, subCategory },
                                        { xcAdminResources.ContentTypeSettings, subCategory },
                                        { xcAdminResources.ItemLevelPermissions, subCategory },
                                        { xcAdminResources.EmailSettings, subCategory },
                                        { xcAdminResources.DocumentTemplateSettings, subCategory },
                                        { xcAdminResources.BrowserDocumentsSettings, subCategory },
                                        { xcAdminResources.CustomSendSettings, subCategory },
                                        { xcAdminResources.FolderSettings, subCategory },
                                        { xcAdminResources.SearchSettings, subCategory },
                                        { xcAdminResources.AttachmentSettings, subCategory },  
                                        { xcAdminResources.SeriesItemSettings, subCategory },      
                                        { xcAdminResources.OfflineClientAvailability, subCategory },  
                                        { xcAdminResources.LaunchFormDialogs, subCategory },  
                                        { xcAdminResources.ValidationFormulaAndMessage, subCategory },
                                        { xcAdminResources.ColumnDefaultValues, subCategory },
                                        { xcAdminResources.EnableEnterpriseKeywords, subCategory },
                                        { xcAdminResources.RetentionPolicy, subCategory },                                       
                                        { xcAdminResources.EnableDataSheetEditing, subCategory },
                                        { xcAdminResources.EnableRatings, subCategory }
                                     };
            return tempDictionary;
        }

        /// <summary>
        /// Same mapping for site property and copy/move tasks. Some keys are composed, such as
        /// SiteIcon joined to VisualUpgrade with an ampersand, or Modify followed by a space and a
        /// navigation setting name. Section text produced elsewhere must be built the same way to
        /// match.
        /// </summary>
        protected Dictionary<string, string> CreateFormatLookUp()
        {
            string mainCategory = "VerifyItemSection";
            string subCategory = "VerifyItemSectionLvl2";

            var tempDictionary = new Dictionary<string, string>
                                     {
                                        { xcAdminResources.SiteTheme, mainCategory },
                                        { xcAdminResources.SiteIcon, mainCategory },
                                        { xcAdminResources.SiteIcon + " & " + xcAdminResources.VisualUpgrade, mainCategory },
                                        { xcAdminResources.SiteAccessSettings, mainCategory },
                                        { xcAdminResources.SiteNavSettings, mainCategory },
                                        { xcAdminResources.SiteTreeView, mainCategory },
                                        { xcAdminResources.SiteRegionalSettings, mainCategory },
                                        { xcAdminResources.SiteSearchVisibility, mainCategory },
                                        { xcAdminResources.SiteRSSFeeds, mainCategory },
                                        { xcAdminResources.CustomProperties, mainCategory },       
                                        { xcAdminResources.SourceSiteContentSettings, mainCategory },
                                        { xcAdminResources.DeleteSourceSettings, mainCategory },
                                        { xcAdminResources.DestinationSettings, mainCategory },
                                        { xcAdminResources.OtherSettings, mainCategory },
                                        { "Source Settings", mainCategory },
                                        { xcAdminResources.ColumnMapping, mainCategory },                              
                                        { xcAdminResources.SourceListItemVersionSelection, mainCategory },
                                        { xcAdminResources.DestinationContentDatabaseSelection, mainCategory },
                                        { xcAdminResources.BackupSettings, mainCategory },   
                                        { xcAdminResources.AdvancedSettings, mainCategory },               
                                        { xcAdminResources.ModifySubsitesandPages, subCategory },
                                        { xcAdminResources.ModifySorting, subCategory },
                                        { xcAdminResources.AutomaticSorting, subCategory },
                                        { xcAdminResources.DeleteLinkintheTopLinkBar, subCategory },
                                        { xcAdminResources.AddLinkintheTopLinkBar, subCategory },
                                        { xcAdminResources.ModifyRSSFeeds, subCategory },
                                        { xcAdminResources.ModifyAdvancedSettings, subCategory },
                                        { xcAdminResources.Modify + " " + xcAdminResources.SetSiteProp_GlobalNavigation, subCategory },
                                        { xcAdminResources.Modify + " " + xcAdminResources.SetSiteProp_CurrentNav, subCategory },
                                        { xcAdminResources.Modify + " " + xcAdminResources.SetSiteProp_Ribbon, subCategory }
                                     };
            return tempDictionary;
        }

        /// <summary>
        /// Runs the confirmed action. The copy and move actions call the action web service and
        /// then switch the page into a result view. In that view the verification labels, grid and
        /// OK button are hidden, and Cancel becomes Close, wired to pass Yes or No to
        /// returnToParentYes. Any other ActionType makes no service call.
        /// </summary>
        protected void xcOK_Click(object sender, EventArgs e)
        {
            string strTaskID = Request.QueryString["TaskID"];
            this.xcOK.Enabled = false;
            string UserName = SPAccessC.GetUserName();
            // Impersonating the zero token reverts the thread to the process identity, so the web
            // service calls below run under the application's own account; Undo restores the
            // caller's identity.
            WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero);
            xcActionSvc actionSvc = new xcActionSvc();
            actionSvc.xcSoapHead = new xcSoapHeader();
            // The SOAP header key comes from xcActionStd.rAction and is sent with each service
            // call.
            actionSvc.xcSoapHead.xcHdrKy = xcActionStd.rAction();

            if (ActionType == "CopyList" || ActionType == "CopySite" || ActionType == "Move_Site_to_New_Content_Database")
            {
                // Retrieve Data From Cache from Task and Serialize for Web Service
                string selection;
                // Re-reads the task from cache on postback to get the first entry's
                // MovingSiteParameters; the XML sent to the service is built separately from the
                // same TaskID.
                List<ActionDataHolder> SiteDataList = CPCopyMove.GetCacheCopyMoveSiteDataNew(strTaskID, ref CopyMoveSiteDatas, ref CopyMoveSiteData, out selection);
                string SiteData = CPCopyMove.GetXMLSerializedDataList(ActionType, strTaskID);
                Selection = selection;

                bool CopyMoveStatus = true;
                StringBuilder sb = new StringBuilder();
                bool isServerTimeOutErr = false;
                bool isErrorAlert = false;

                try
                {
                    string CopyMoveResult = "";

                    // Moving a site to a new content database uses its own service method; the
                    // other two actions go through CopyMove.
                    if (ActionType != "Move_Site_to_New_Content_Database")
                    {
                        CopyMoveResult = actionSvc.CopyMove(SiteData);
                    }
                    else
                    {
                        CopyMoveResult = actionSvc.CopySiteAnotherContent(SiteData);
                    }

                    // Sets CopyMoveStatus, fills sb with any messages, and raises the timeout or
                    // alert flags from the returned result text.
                    CPCopyMove.CopyMoveResultAnalize(CopyMoveResult, ref CopyMoveStatus, ref sb, ref isServerTimeOutErr, ref isErrorAlert);
                    // Deleting the moved source is scheduled only when the job neither alerted nor
                    // timed out. CopyMoveStatus turns false only together with one of those two
                    // flags, so a partly failed result does not schedule the delete either.
                    if (!isErrorAlert && !isServerTimeOutErr)
                    {
                        MovingSiteParameters movingSiteParam = SiteDataList[0] as MovingSiteParameters;
                        if (movingSiteParam != null && movingSiteParam.Action == MovingSiteParameters.ActionTypes.MoveSite)
                        {
                            // A negative BackupDays schedules no delete.
                            if (movingSiteParam.BackupDays >= 0)
                            {
                                CPCopyMove.InsertingDeleteSourceSchedule(movingSiteParam, "DeleteSourceSite", "Delete Source Site", "", Selection);
                            }
                        }
                        else if (movingSiteParam != null && movingSiteParam.Action == MovingSiteParameters.ActionTypes.MoveList)
                        {
                            if (movingSiteParam.BackupDays >= 0)
                            {
                                CPCopyMove.InsertingDeleteSourceSchedule(movingSiteParam, "DeleteSourceList", "Delete Source List", "", Selection);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch);
                    SetStatus(CoreCommon.GetExceptionString(ex));
                    // An exception clears CopyMoveStatus, so the label shows the exception text
                    // and YesOrNo below becomes "Yes".
                    CopyMoveStatus = false;
                    isErrorAlert = true;
                    sb.Append(ex.Message);
                }

                // Label choice: the success text when CopyMoveStatus holds, the collected messages
                // when an alert was raised, and otherwise the partial-success text, which covers a
                // timeout without an alert.
                lblStatus.Text = "";
                if (CopyMoveStatus)
                {
                    lblStatus.Text = xcAdminResources.ProcessCompleted;
                }
                else if (isErrorAlert)
                {
                    lblStatus.Text = sb.ToString();
                }
                else
                {
                    lblStatus.Text = xcAdminResources.ProcessCompletedWithSomeErrors;
                }

                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                }


                // Yes tells returnToParentYes that an alert or timeout occurred; a clean run
                // passes No.
                string YesOrNo = isErrorAlert || isServerTimeOutErr ? "Yes" : "No";
                // Replaces the first-load script, so Cancel now closes and reports the outcome.
                xcCancel.Attributes.Add("onclick", "returnToParentYes('" + YesOrNo + "');return false;");
                xcOK.Visible = false;
                lblVerifychanges.Visible = false;
                lblSitePropertyChange.Visible = false;
                grdSiteProperties.Visible = false;
                lblSizeLimitMsg.Visible = false;
                xcCancel.Text = xcAdminResources.Close;
            }
            else if (ActionType == "CopyListItem")
            {
                string CopyMoveResult = "";

                // Retrieve Data From Cache from Task and Serialize for Web Service
                string selection;
                // Only the first entry is used for a list item action.
                ActionDataHolder SiteDataList = CPCopyMove.GetCacheCopyMoveSiteDataNew(strTaskID, ref CopyMoveSiteDatas, ref CopyMoveSiteData, out selection)[0];
                Selection = selection;
                string SiteData = CPCopyMove.GetXMLSerializedDataSingle(strTaskID);
                try
                {
                    CopyMoveResult = actionSvc.CopyMoveListItem(SiteData);
                    MovingSiteParameters movingSiteParam = SiteDataList as MovingSiteParameters;
                    // An empty result string counts as success. Only then, for a MoveListItem with
                    // BackupDays of zero or more, is deleting the source items scheduled.
                    if (string.IsNullOrEmpty(CopyMoveResult) && movingSiteParam != null && movingSiteParam.Action == MovingSiteParameters.ActionTypes.MoveListItem && movingSiteParam.BackupDays >= 0)
                    {
                        CPCopyMove.InsertingDeleteSourceSchedule(movingSiteParam, "DeleteSourceListItem", "Delete Source List Item", "", Selection);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), CPCopyMove.SiteActionsSwitch);
                    SetStatus(CoreCommon.GetExceptionString(ex));
                    // Storing the full exception text makes the result non-empty, so the label
                    // shows it and YesOrNo becomes Yes.
                    CopyMoveResult = ex.ToString();
                }

                lblStatus.Text = "";
                // Any non-empty service result, not just an exception, is shown as the status
                // text.
                if (string.IsNullOrEmpty(CopyMoveResult))
                {
                    lblStatus.Text = xcAdminResources.ProcessCompleted;
                }
                else
                {
                    lblStatus.Text = CopyMoveResult;
                }
                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                }

                string YesOrNo = String.IsNullOrEmpty(CopyMoveResult) ? "No" : "Yes";

                xcCancel.Attributes.Add("onclick", "returnToParentYes('" + YesOrNo + "');return false;");
                xcOK.Visible = false;
                lblVerifychanges.Visible = false;
                lblSitePropertyChange.Visible = false;
                grdSiteProperties.Visible = false;
                lblSizeLimitMsg.Visible = false;
                xcCancel.Text = xcAdminResources.Close;
                return;
            }
            else
            {
                // Reached by any ActionType other than the four handled above, including the list
                // settings names and the empty value of site property tasks. It calls no service
                // and only runs returnToParentYes('Yes') once the response loads.
                string script = "returnToParentYes('Yes');";
                ScriptManager.RegisterStartupScript(this.xcOK, typeof(string), "ReturnToParentScript", script, true);
                return;
            }
        }

        /// <summary>
        /// Sets the status label and asks updStatus to refresh, so the text reaches the browser
        /// during an asynchronous postback. In xcOK_Click, the text set here is later replaced by
        /// the final status text.
        /// </summary>
        public void SetStatus(string msg)
        {
            lblStatus.Text = msg;
            updStatus.Update();
        }

        protected void xcCancel_Click(object sender, EventArgs e)
        {
        }
    }
}
