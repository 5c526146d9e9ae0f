/*
 * Builds a report of list settings and list columns across a farm walk. GetListPropertiesReport
 * creates a fresh table, stores the filters in fields and passes itself to the traversal. The
 * traversal calls ProcessListReport for each list. Each list that passes the version, template and
 * title filters adds one property row and then one row per field. Both kinds of row share the
 * location columns filled by PopulateListSPColumns. Rows are capped at ReportLimit + 1. The table
 * is then moved into a new DataSet for the caller. It stays owned by this instance and is released
 * by Dispose.
 */
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using galsaRio.Logic;
using galsaRio.Reports;

namespace Belvovan.Core.Logic.Operations
{
    public class ListPropertiesReportOperation : OperationBase, IDisposable
    {
        /// <summary>
        /// Maps a field Id to the comma-joined names of the content types that contain it. It is
        /// rebuilt for each list before that list's column rows are written.
        /// </summary>
        private Dictionary<Guid, string> _contentTypesByColumn;
        /// <summary>
        /// Optional version filter. Its setter derives the three _enable flags below. Null turns
        /// version filtering off.
        /// </summary>
        private VersionHistoryType? _versionHistoryType;
        private DataTable _reportTable;
        /// <summary>
        /// Template filter. An empty list, or a list containing "All", accepts every list. Any
        /// other entry must equal the list's BaseTemplate text exactly.
        /// </summary>
        private List<string> _validListTypes;
        /// <summary>
        /// Computed once per instance. It is written to the IS2010 column and decides whether the
        /// ratings and metadata columns are filled.
        /// </summary>
        private bool _is2010 = (VersionCompatible.VersionNumber >= SPVersion.SPV12);
        /// <summary>
        /// Case-insensitive substring filter on the list title. Null or empty turns it off.
        /// </summary>
        private string _listName;
        private bool _enableMajorVersions;
        private bool _enableMinorVersions;
        /// <summary>
        /// Set only by the VersionHistoryType setter. When true, the filter checks only that
        /// versioning is on.
        /// </summary>
        private bool _enableMajorOrMinorVersions;

        #region Constants

        /// <summary>
        /// Column names of the report table. The three ID constants hold "WAPGUID", "SITEGUID" and
        /// "WEBGUID" rather than their own names. SITE_COLLECTION_ID and WEB_ID are also in the
        /// name list passed to the traversal.
        /// </summary>
        private const string NAME = "NAME";
        private const string L_TEMPLATE = "LIST_TEMPLATE";
        private const string LIST_SETTINGS_URL = "LIST_SETTINGS_URL";
        private const string DESCRIPTION = "DESCRIPTION";
        private const string ENABLE_ATTACHMENTS = "ENABLE_ATTACHMENTS";
        private const string ENABLE_AUDIENCE_TARGETING = "ENABLE_AUDIENCE_TARGETING";
        private const string CONTENT_APPROVAL_IS_REQUIRED = "CONTENT_APPROVAL_IS_REQUIRED";
        private const string VERSION_HISTORY_TYPE = "VERSION_HISTORY_TYPE";
        private const string MAJOR_VERSION_LIMIT = "MAJOR_VERSION_LIMIT";
        private const string MINOR_VERSION_LIMIT = "MINOR_VERSION_LIMIT";
        private const string DRAFT_VISIBILITY_TYPE = "DRAFT_VISIBILITY_TYPE";
        private const string READ_PERMISSIONS = "READ_PERMISSIONS";
        private const string WRITE_PERMISSIONS = "WRITE_PERMISSIONS";
        private const string DISPLAY_ON_QUICK_LAUNCH = "DISPLAY_ON_QUICK_LAUNCH";
        private const string CHECKOUT_IS_REQUIRED = "CHECKOUT_IS_REQUIRED";
        private const string ALLOW_CONTENT_TYPE_MANAGEMENT = "ALLOW_CONTENT_TYPE_MANAGEMENT";
        private const string BROWSER_ENABLED_DOCUMENT_BEHAVIOUR = "BROWSER_ENABLED_DOCUMENT_BEHAVIOUR";
        private const string DESTINATION_NAME = "DESTINATION_NAME";
        private const string SEND_TO_URL = "SEND_TO_URL";
        private const string URL = "URL";
        private const string FOLDER_COMMAND_IS_DISPLAYED = "FOLDER_COMMAND_IS_DISPLAYED";
        private const string SEARCHING_IS_ALLOWED = "SEARCHING_IS_ALLOWED";
        private const string TEMPLATE_URL = "TEMPLATE_URL";
        private const string WEB_APPLICATION_NAME = "WEB_APPLICATION_NAME";
        private const string WEB_APPLICATION_ID = "WAPGUID";
        private const string SITE_COLLECTION_NAME = "SITE_COLLECTION_NAME";
        private const string SITE_COLLECTION_ID = "SITEGUID";
        private const string WEB_NAME = "WEB_NAME";
        private const string WEB_ID = "WEBGUID";
        private const string WEB_URL = "WEB_URL";
        private const string COLUMN_NAME = "COLUMN_NAME";
        private const string COLUMN_TYPE = "COLUMN_TYPE";
        private const string COLUMN_TYPE_DESCRIPTION = "COLUMN_TYPE_DESCRIPTION";
        private const string CONTENT_TYPE = "CONTENT_TYPE";
        private const string VIEW_NAME = "VIEW_NAME";
        /// <summary>
        /// The audit columns are also addressed by the built name "AUDIT_STATUS_" + (index + 1), so
        /// these names must keep that pattern.
        /// </summary>
        private const string AUDIT_STATUS_1 = "AUDIT_STATUS_1";
        private const string AUDIT_STATUS_2 = "AUDIT_STATUS_2";
        private const string AUDIT_STATUS_3 = "AUDIT_STATUS_3";
        private const string AUDIT_STATUS_4 = "AUDIT_STATUS_4";
        private const string AUDIT_STATUS_5 = "AUDIT_STATUS_5";
        private const string AUDIT_STATUS_6 = "AUDIT_STATUS_6";
        private const string AUDIT_STATUS_7 = "AUDIT_STATUS_7";
        private const string AUDIT_STATUS_8 = "AUDIT_STATUS_8";
        private const string AUDIT_STATUS_9 = "AUDIT_STATUS_9";
        private const string AUDIT_STATUS_10 = "AUDIT_STATUS_10";
        private const string IS2010 = "IS2010";
        private const string RATINGS = "RATINGS";
        private const string ENTERPRISE_KEYWORDS = "ENTERPRISE_KEYWORDS";
        private const string METADATA_PUBLISHING = "METADATA_PUBLISHING";
        private const string HEIRARCHY_FIELDS = "HEIRARCHY_FIELDS";
        private const string KEY_FILTER_FIELDS = "KEY_FILTER_FIELDS";
        private const string COLUMN_INDEX = "COLUMN_INDEX";
        private const string LIST_OF_INDEX = "LIST_OF_INDEX";
        private const string FARMGUID = "FARMGUID";
        private const string GRIDEDITING = "GRIDEDITING";

        #endregion Constants

        /// <summary>
        /// Mapping from the filter to the flags: NoVersioning clears all three, MajorVersions sets
        /// only major, and MajorAndMinorVersions sets major and minor. Setting null keeps the old
        /// flags, but the filter ignores them once HasValue is false.
        /// </summary>
        private VersionHistoryType? VersionHistoryType
        {
            get { return _versionHistoryType; }
            set
            {
                _versionHistoryType = value;
                if (!_versionHistoryType.HasValue) return;

                switch (value.Value)
                {
                    case global::galsaRio.Logic.VersionHistoryType.NoVersioning:
                        _enableMajorVersions = false;
                        _enableMinorVersions = false;
                        _enableMajorOrMinorVersions = false;
                        break;

                    case global::galsaRio.Logic.VersionHistoryType.MajorVersions:
                        _enableMajorVersions = true;
                        _enableMinorVersions = false;
                        _enableMajorOrMinorVersions = false;
                        break;

                    case global::galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions:
                        _enableMajorVersions = true;
                        _enableMinorVersions = true;
                        _enableMajorOrMinorVersions = false;
                        break;

                    // Only the combined flag is raised here. The major and minor flags keep
                    // earlier values, but ValidateListBasedOnSearchParameters does not read them
                    // while the combined flag is set.
                    case global::galsaRio.Logic.VersionHistoryType.AnyVersioning:
                        _enableMajorOrMinorVersions = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the traversal for list-level callbacks. Processing stays serial: each callback
        /// writes to _reportTable and rebuilds _contentTypesByColumn, and neither is locked.
        /// </summary>
        public ListPropertiesReportOperation()
        {
            ProcessLists = true;
            SiteLevelReport = true;
            AllowParallelProcessing = false;
        }

        /// <summary>
        /// Entry point for one report run. Call order matters: the table is created first, and the
        /// filters are stored before the walk starts, because ProcessListReport reads them for
        /// every list. commonSelection must be non-null because its guid and type are read. The
        /// Traverse is disposed at the end of the using block.
        /// </summary>
        public DataSet GetListPropertiesReport(string taskId, string listName, List<string> validListTypes,
            VersionHistoryType? versionHistoryType, PTTreeNode commonSelection, List<PTTreeNode> selection,
            bool isFromScheduler, string sCurrentUser)
        {
            DataSet reportDataSet = new DataSet();
            this.InitializeReportTable();

            // Assigning through the property, not the field, is what derives the _enable flags
            // used by the filter.
            VersionHistoryType = versionHistoryType;
            _listName = listName;
            _validListTypes = validListTypes;

            using (Traverse trv = TraverseFactory.CreateTraverse(null, false,sCurrentUser))
            {
                trv.selection = selection;
                trv.taskID = taskId;

                // The report table sits in the traversal's DataSet for the duration of the walk.
                trv.dsEncloser.Tables.Add(_reportTable);

                string[] arRTFNO = new string[]
                {
                    FARMGUID,
                    "SERVER",
                    "WAP",
                    "SITE",
                    "WEB",
                    "SITEURL",
                    "WEBURL",
                    SITE_COLLECTION_ID,
                    WEB_ID,
                    "SETLISTPROPERTIES",
                    "RAWXML"
                };


                // Walks the farm at list level from the common selection's node, calling back into
                // this instance for each list.
                trv.TraverseFarmbyTypeGuid(
                    SPLevel.LIST, this, "LISTPROPERTIESREPORT", arRTFNO, string.Empty,
                    commonSelection.guid.ToString(), commonSelection.type, false);

                if (ReportsCommon.Check42Many(_reportTable,isFromScheduler))
                {
                    // Marks the first row's WEB_URL as "-1" when ReportsCommon.Check42Many returns
                    // true for this table and isFromScheduler.
                    _reportTable.Rows[0][WEB_URL] = "-1";
                }

                // The traversal's clean-up normally detaches the table already; only an early
                // return leaves it in dsEncloser.
                if (_reportTable.DataSet != null)
                    _reportTable.DataSet.Tables.Remove(_reportTable);
                // A DataTable can belong to only one DataSet, so adding it here while it is still
                // in dsEncloser would throw.
                reportDataSet.Tables.Add(_reportTable);
            }

            return reportDataSet;
        }

        /// <summary>
        /// Runs once per list during the walk. The properties are initialized before the row-limit
        /// check, so this call happens even for lists that will be skipped.
        /// </summary>
        public override void ProcessListReport(IxcCPList list, ref DataRow workRow)
        {
            CoreSPCompatible.InitializePropertiesForListPropertiesReport(list);

            if (trv.TooManyRows)
            {
                return;
            }

            if (this.ValidateListBasedOnSearchParameters(list))
            {
                // The dictionary must be rebuilt before BuildColumnsReport reads it. Otherwise
                // column rows would use the previous list's content types.
                this.LoadContentTypeDictionary(list);

                this.BuildPropertyTable(list);

                this.BuildColumnsReport(list);

                // Once the table holds ReportLimit + 1 rows, TooManyRows makes later lists return
                // early.
                if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
                {
                    trv.TooManyRows = true; // exit the loops
                }
            }
        }

        /// <summary>
        /// Adds one row per field of the list. The limit is checked before every add, so a list's
        /// columns can be cut off part-way. CONTENT_TYPE stays "N/A" unless the field's Id is in
        /// the dictionary. A field shared by types "Document" and "Item" shows "Document, Item".
        /// </summary>
        private void BuildColumnsReport(IxcCPList list)
        {
            foreach (var field in list.Fields)
            {
                if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
                {
                    return;
                }

                var row = _reportTable.Rows.Add();

                this.PopulateListSPColumns(list, row);

                row[COLUMN_NAME] = field.Title;
                row[COLUMN_TYPE] = field.TypeShortDescription;
                row[COLUMN_TYPE_DESCRIPTION] = field.Description;
                row[CONTENT_TYPE] = "N/A";

                if (_contentTypesByColumn.ContainsKey(field.Id))
                {
                    row[CONTENT_TYPE] = _contentTypesByColumn[field.Id];
                }
            }
        }

        /// <summary>
        /// Fills the location columns shared by property rows and column rows. In a multi-farm
        /// selection the web application name gets the farm name as a prefix: farm "F1" gives "F1
        /// &gt; " plus the web application name.
        /// </summary>
        private void PopulateListSPColumns(IxcCPList list, DataRow row)
        {
            var webAppPrefix = string.Empty;

            if (Common.IsMultiFarmOperation(trv.selection))
            {
                webAppPrefix = Common.getFarmObject().sName + " > ";
            }

            row[NAME] = list.Title;
            row[WEB_APPLICATION_NAME] = webAppPrefix + SPAccessC.GetCPWap(list.ParentWeb.Site).DisplayName;
            row[WEB_APPLICATION_ID] = SPAccessC.GetCPWap(list.ParentWeb.Site).Id;
            row[SITE_COLLECTION_NAME] = list.ParentWeb.Site.RootWeb.Title;
            row[SITE_COLLECTION_ID] = list.ParentWeb.Site.ID;
            row[FARMGUID] = SPAccess.getFarmGuid().ToString();
            row[WEB_NAME] = list.ParentWeb.Title;
            row[WEB_ID] = list.ParentWeb.ID;
        }

        /// <summary>
        /// Adds the single settings row for a list. The versioning type is derived from the list:
        /// versioning off gives NoVersioning whatever the minor flag says; on without minors gives
        /// MajorVersions; on with minors gives MajorAndMinorVersions.
        /// </summary>
        private void BuildPropertyTable(IxcCPList list)
        {
            if (_reportTable.Rows.Count >= (trv.ReportLimit + 1))
            {
                return;
            }

            VersionHistoryType versioningType = global::galsaRio.Logic.VersionHistoryType.NoVersioning;
            if (list.EnableVersioning && !list.EnableMinorVersions)
            {
                versioningType = global::galsaRio.Logic.VersionHistoryType.MajorVersions;
            }
            else if (list.EnableVersioning && list.EnableMinorVersions)
            {
                versioningType = global::galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions;
            }

            // Only a CPList gives access to the raw SPList. The cast to SPDocumentLibrary is null
            // for lists that are not libraries, which leaves templateName empty.
            var cpList = list as CPList;
            string templateName = string.Empty;
            var documentLibrary = cpList != null ? cpList.GetList() as SPDocumentLibrary : null;
            if (documentLibrary != null &&
                !string.IsNullOrEmpty(documentLibrary.DocumentTemplateUrl))
            {
                // Keeps the text after the last '/'. "a/Forms/t.dotx" gives "t.dotx". With no '/',
                // LastIndexOf returns -1 and the whole URL is kept.
                templateName = documentLibrary.DocumentTemplateUrl.Substring(
                    documentLibrary.DocumentTemplateUrl.LastIndexOf("/") + 1);
            }

            // Joins non-empty view titles with ", ". Views "All Items", "" and "Mine" give "All
            // Items, Mine".
            string strViewNames = string.Empty;
            if (list.Views != null)
            {
                foreach (IxcCPView view in list.Views)
                {
                    if (!string.IsNullOrEmpty(view.Title))
                    {
                        if (!string.IsNullOrEmpty(strViewNames))
                        {
                            strViewNames += ", " + view.Title;
                        }
                        else
                        {
                            strViewNames = view.Title;
                        }
                    }
                }
            }

            var row = _reportTable.Rows.Add();

            this.PopulateListSPColumns(list, row);

            row[L_TEMPLATE] = list.BaseTemplate;
            row[DESCRIPTION] = list.Description;
            row[ENABLE_ATTACHMENTS] = list.EnableAttachments;
            // Audience targeting is reported as on when the list has a field named "Target
            // Audiences".
            row[ENABLE_AUDIENCE_TARGETING] = list.Fields.ContainsField("Target Audiences");
            row[CONTENT_APPROVAL_IS_REQUIRED] = list.EnableModeration;
            row[VERSION_HISTORY_TYPE] = versioningType;

            // These values are filled only for a CPList. Other lists get "N/A" in the same
            // columns.
            if (cpList != null)
            {
                row[MAJOR_VERSION_LIMIT] = list.MajorVersionLimit;
                row[MINOR_VERSION_LIMIT] = list.MajorWithMinorVersionsLimit;
                row[READ_PERMISSIONS] =
                    (ItemLevelPermissions) list.ReadSecurity;
                row[WRITE_PERMISSIONS] =
                    (ItemLevelPermissions) list.WriteSecurity;
                row[BROWSER_ENABLED_DOCUMENT_BEHAVIOUR] = list.DefaultItemOpen;
                row[DESTINATION_NAME] = list.SendToLocationName;
                row[SEND_TO_URL] = list.SendToLocationUrl;
                row[GRIDEDITING] = VersionCompatible.Get2010GridPropertySettings(list);
            }
            else
            {
                row[MAJOR_VERSION_LIMIT] = "N/A";
                row[MINOR_VERSION_LIMIT] = "N/A";
                row[READ_PERMISSIONS] = "N/A";
                row[WRITE_PERMISSIONS] = "N/A";
                row[BROWSER_ENABLED_DOCUMENT_BEHAVIOUR] = "N/A";
                row[DESTINATION_NAME] = "N/A";
                row[SEND_TO_URL] = "N/A";
                row[GRIDEDITING] = "N/A";
            }

            row[DRAFT_VISIBILITY_TYPE] = list.DraftVersionVisibility;
            row[DISPLAY_ON_QUICK_LAUNCH] = list.OnQuickLaunch;
            row[CHECKOUT_IS_REQUIRED] = list.ForceCheckout;
            row[ALLOW_CONTENT_TYPE_MANAGEMENT] = list.ContentTypesEnabled;
            row[URL] = list.ParentWeb.Url;
            row[FOLDER_COMMAND_IS_DISPLAYED] = list.EnableFolderCreation;
            // Inverts NoCrawl, so a list excluded from crawling shows false.
            row[SEARCHING_IS_ALLOWED] = !list.NoCrawl;
            row[TEMPLATE_URL] = templateName;
            row[WEB_URL] = list.ParentWebUrl;
            row[VIEW_NAME] = strViewNames;

            // Audits
            bool[] listSccAuditFlags = new bool[10];

            if (cpList != null)
            {
                SPList rawList = cpList.GetList();
                // The site collection's audit flags go into the traversal's shared SCAuditFlags.
                // They are overwritten for each list.
                trv.IsAuditEnabled(ref trv.SCAuditFlags, rawList.ParentWeb.Site.Audit);
                trv.IsAuditEnabled(ref listSccAuditFlags, rawList.Audit);

                // Cache site audit + overrides at list  
                string strAuditStatus = string.Empty;
                // For each audit index: "+" when the list itself audits it, ">" when only the site
                // collection does, and empty when neither does. Site on and list off gives ">".
                // AuditMasks.Length must stay at most ten to fit the flag array and the ten
                // columns.
                for (int x = 0; x < ClassicCommon.AuditMasks.Length; x++)
                {
                    string auditField = "AUDIT_STATUS_" + (x + 1);
                    strAuditStatus = (listSccAuditFlags[x]) ? "+" : string.Empty;
                    if ((trv.SCAuditFlags[x]) && (!listSccAuditFlags[x]))
                        strAuditStatus = ">";

                    row[auditField] = strAuditStatus;
                }
            }
            else
            {
                for (int x = 0; x < ClassicCommon.AuditMasks.Length; x++)
                {
                    string auditField = "AUDIT_STATUS_" + (x + 1);
                    row[auditField] = "N/A";
                }

            }

            row[IS2010] = _is2010;

            // Ratings count as enabled if either of two fixed field ids exists on the list. A
            // failed lookup by either id is swallowed and treated as absent.
            if (_is2010)
            {
                // Ratings
                IxcCPField fieldBlogRatings = null;
                IxcCPField fieldRatings;
                try
                {
                    fieldBlogRatings = list.Fields[new System.Guid("5a14d1ab-1513-48c7-97b3-657a5ba6c742")];
                }
                catch
                {
                }
                try
                {
                    fieldRatings = list.Fields[new System.Guid("b1996002-9167-45e5-a4df-b2c41c6723c7")];
                }
                catch
                {
                    // Setting null here is needed for definite assignment, because fieldRatings is
                    // read right after the try.
                    fieldRatings = null;
                }

                row[RATINGS] = ((fieldBlogRatings != null) || (fieldRatings != null));

                // Enterprise Metadata Settings
                if (cpList != null)
                {
                    SPList rawList = cpList.GetList();

                    // Uses reflection to build MetadataListFieldSettings from
                    // Microsoft.SharePoint.Taxonomy and reads its non-public properties. Metadata
                    // publishing is read only for document libraries. Any failure is logged with
                    // id 530 and leaves these columns empty, including a null type when the
                    // assembly cannot load.
                    try
                    {
                        var metaDataListFieldSettingsType =
                            Assembly.LoadWithPartialName("Microsoft.SharePoint.Taxonomy").GetType(
                                "Microsoft.SharePoint.Taxonomy.MetadataListFieldSettings");
                        var metaDataListFieldSettingsConstructor =
                            metaDataListFieldSettingsType.GetConstructor(new Type[] {typeof(SPList)});
                        var metaDataListFieldSettingsInstance =
                            metaDataListFieldSettingsConstructor.Invoke(new object[] {rawList});
                        row[ENTERPRISE_KEYWORDS] =
                            metaDataListFieldSettingsType.GetProperty("EnableKeywordsField",
                                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(
                                    metaDataListFieldSettingsInstance, null).ToString();

                        if (documentLibrary != null)
                        {
                            row[METADATA_PUBLISHING] =
                                metaDataListFieldSettingsType.GetProperty("EnableMetadataPromotion",
                                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(
                                        metaDataListFieldSettingsInstance, null).ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Enterprise Metadata Settings Error: " + ex, SetListPropertiesOperation.SetListPropertiesSwitch, 530);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the table each run. Columns are created with the default string type, and the
        /// add order fixes each column's index.
        /// </summary>
        private void InitializeReportTable()
        {
            _reportTable = new DataTable();
            _reportTable.Columns.Add(NAME);
            _reportTable.Columns.Add(L_TEMPLATE);
            _reportTable.Columns.Add(LIST_SETTINGS_URL);
            _reportTable.Columns.Add(DESCRIPTION);
            _reportTable.Columns.Add(ENABLE_ATTACHMENTS);
            _reportTable.Columns.Add(ENABLE_AUDIENCE_TARGETING);
            _reportTable.Columns.Add(CONTENT_APPROVAL_IS_REQUIRED);
            _reportTable.Columns.Add(VERSION_HISTORY_TYPE);
            _reportTable.Columns.Add(MAJOR_VERSION_LIMIT);
            _reportTable.Columns.Add(MINOR_VERSION_LIMIT);
            _reportTable.Columns.Add(DRAFT_VISIBILITY_TYPE);
            _reportTable.Columns.Add(READ_PERMISSIONS);
            _reportTable.Columns.Add(WRITE_PERMISSIONS);
            _reportTable.Columns.Add(DISPLAY_ON_QUICK_LAUNCH);
            _reportTable.Columns.Add(CHECKOUT_IS_REQUIRED);
            _reportTable.Columns.Add(ALLOW_CONTENT_TYPE_MANAGEMENT);
            _reportTable.Columns.Add(BROWSER_ENABLED_DOCUMENT_BEHAVIOUR);
            _reportTable.Columns.Add(DESTINATION_NAME);
            _reportTable.Columns.Add(SEND_TO_URL);
            _reportTable.Columns.Add(URL);
            _reportTable.Columns.Add(FOLDER_COMMAND_IS_DISPLAYED);
            _reportTable.Columns.Add(SEARCHING_IS_ALLOWED);
            _reportTable.Columns.Add(TEMPLATE_URL);
            _reportTable.Columns.Add(FARMGUID);
            _reportTable.Columns.Add(WEB_APPLICATION_NAME);
            _reportTable.Columns.Add(WEB_APPLICATION_ID);
            _reportTable.Columns.Add(SITE_COLLECTION_NAME);
            _reportTable.Columns.Add(SITE_COLLECTION_ID);
            _reportTable.Columns.Add(WEB_NAME);
            _reportTable.Columns.Add(WEB_ID);
            _reportTable.Columns.Add(WEB_URL);
            _reportTable.Columns.Add(COLUMN_NAME);
            _reportTable.Columns.Add(COLUMN_TYPE);
            _reportTable.Columns.Add(COLUMN_TYPE_DESCRIPTION);
            _reportTable.Columns.Add(CONTENT_TYPE);
            _reportTable.Columns.Add(VIEW_NAME);
            _reportTable.Columns.Add(AUDIT_STATUS_1);
            _reportTable.Columns.Add(AUDIT_STATUS_2);
            _reportTable.Columns.Add(AUDIT_STATUS_3);
            _reportTable.Columns.Add(AUDIT_STATUS_4);
            _reportTable.Columns.Add(AUDIT_STATUS_5);
            _reportTable.Columns.Add(AUDIT_STATUS_6);
            _reportTable.Columns.Add(AUDIT_STATUS_7);
            _reportTable.Columns.Add(AUDIT_STATUS_8);
            _reportTable.Columns.Add(AUDIT_STATUS_9);
            _reportTable.Columns.Add(AUDIT_STATUS_10);
            _reportTable.Columns.Add(RATINGS);
            _reportTable.Columns.Add(ENTERPRISE_KEYWORDS);
            _reportTable.Columns.Add(METADATA_PUBLISHING);
            _reportTable.Columns.Add(HEIRARCHY_FIELDS);
            _reportTable.Columns.Add(KEY_FILTER_FIELDS);
            _reportTable.Columns.Add(COLUMN_INDEX);
            _reportTable.Columns.Add(LIST_OF_INDEX);
            _reportTable.Columns.Add(IS2010);
            _reportTable.Columns.Add(GRIDEDITING);
        }

        /// <summary>
        /// Inverts content type → fields into field Id → content type names. A content type whose
        /// fields throw is logged with id 531 and skipped. Entries already added from it stay, and
        /// the loop goes on to the next type.
        /// </summary>
        private void LoadContentTypeDictionary(IxcCPList list)
        {
            _contentTypesByColumn = new Dictionary<Guid, string>();

            foreach (IxcCPContentType contentType in list.ContentTypes)
            {
                try
                {
                    foreach (var field in contentType.Fields)
                    {
                        if (_contentTypesByColumn.ContainsKey(field.Id))
                        {
                            _contentTypesByColumn[field.Id] = string.Format("{0}, {1}", _contentTypesByColumn[field.Id], contentType.Name);
                        }
                        else
                        {
                            _contentTypesByColumn.Add(field.Id, contentType.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Error looping through content types for list: " + list.Title + " Exception: " + ex,
                        Traverse.TraverseTimingSwitch, 531);
                }
            }
        }

        /// <summary>
        /// Applies the filters in order: versioning, then template, then title. A list fails as
        /// soon as one does not match. With AnyVersioning, only EnableVersioning must be true.
        /// Otherwise both the versioning flag and the minor flag must equal the derived flags, so
        /// MajorVersions rejects a list that has minors on. _validListTypes must be non-null,
        /// because its Count is read.
        /// </summary>
        private bool ValidateListBasedOnSearchParameters(IxcCPList list)
        {
            bool list_has_specified_version_config = true;

            if (VersionHistoryType != null)
            {
                if (_enableMajorOrMinorVersions)
                {
                    if (list.EnableVersioning != _enableMajorOrMinorVersions)
                    {
                        list_has_specified_version_config = false;
                    }
                }
                else
                {
                    if (list.EnableVersioning != _enableMajorVersions || list.EnableMinorVersions != _enableMinorVersions)
                    {
                        list_has_specified_version_config = false;
                    }
                }
            }

            if (list_has_specified_version_config && _validListTypes.Count > 0)
            {
                if (!_validListTypes.Contains("All"))
                {
                    list_has_specified_version_config = false;

                    foreach (string typeOfList in _validListTypes)
                    {
                        if (list.BaseTemplate.ToString() == typeOfList)
                        {
                            list_has_specified_version_config = true;
                            break;
                        }
                    }
                }
            }

            if (list_has_specified_version_config)
            {
                if (!string.IsNullOrEmpty(_listName))
                {
                    // Matching is a case-insensitive substring: the filter "doc" matches "Shared
                    // Documents".
                    list_has_specified_version_config = list.Title.ToLower().Contains(_listName.ToLower());
                }
            }

            return list_has_specified_version_config;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the report table is released. There is no finalizer, so a call with disposing false
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_reportTable != null)
                {
                    _reportTable.Dispose();
                }
            }
        }

        #endregion IDisposable Members
    }
}
