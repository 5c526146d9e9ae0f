using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.SharePoint.Client;
using Belvovan.AdminBridge.Webs;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Navigation;
using Belvovan.Core.Logic.Operations;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore.People;
using Belvovan.SPAccessCore.UserGroup;
using galsaRio.Logic;
using System.Configuration;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPAccessCore.Web_Services;
using Belvovan.SPObjects;

namespace Belvovan.AdminBridge.Logic.CommonProcessing
{
    /// <summary>
    /// Wraps server methods required by the AdminBridge web service and provides common methods to support cloud operations
    /// </summary>
    public partial class CommonClient
    {
        /// <summary>
        /// Internal name of the "Parameter Name" column; SharePoint encodes the space as _x0020_.
        /// </summary>
        public static string LIST_KEY_COLUMN_NAME = "Parameter_x0020_Name";
        public static Dictionary<string, int> LastProcessedItems = new Dictionary<string, int>();
        public CommonClient()
        { 
        }
        /// <summary>
        /// Stores configuration settings from ControlPoint Settings list in the XMLStore that the wrapped DLLs require.
        /// This would supersede the offline web.config mechanism for AdminBridge
        /// </summary>
        public static void StoreConfigSettings()
        {
            // Built fresh on every call, so the cached settings reflect only the rows read in this
            // pass.
            Dictionary<string, string> appSettings = new Dictionary<string, string>();

            string sParameterName = string.Empty;
            string sOvrValue = string.Empty;

            List list;
            string InnerNameOfValueField;
            ListItemCollection ItemData = InitializeConfigList(out list, out InnerNameOfValueField);

            foreach (ListItem li in ItemData)
            {
                // Rows with an empty name or value are not copied into the parameter variables,
                // and the connection-string row is excluded by a case-insensitive name comparison.
                if ((li[LIST_KEY_COLUMN_NAME] != null) && (li[InnerNameOfValueField] != null)
                    && (li[LIST_KEY_COLUMN_NAME].ToString().ToUpper() != "xcAdminConnectionString".ToUpper())) // AB crashes when adding of an custom field into rule with connection string in list
                {
                    // Names are upper-cased so the lookups below and ProcessAppSetting can compare
                    // without regard to case.
                    sParameterName = li[LIST_KEY_COLUMN_NAME].ToString().ToUpper();
                    sOvrValue = li[InnerNameOfValueField].ToString().Trim();
                }

                // The farm identity comes from the local application configuration rather than the
                // list, so each host reports its own farm.
                String FarmGUID = System.Configuration.ConfigurationManager.AppSettings["HOSTEDFARMGUID"];
                if (sParameterName == "HOSTEDFARMGUID")
                {
                    sOvrValue = FarmGUID;
                }
                else if (sParameterName == "HOSTEDFARMNAME")
                {
                    // The farm name is looked up in the admin database by that GUID, replacing
                    // whatever the list holds.
                    galsaRio.Logic.xcAdminDB ctx = galsaRio.Logic.Linq.createXcAdminDB();
                    sOvrValue = galsaRio.Logic.Linq.GetFarm(FarmGUID, ctx).FARMNAME;

                }

                ConfSetMethods.ProcessAppSetting(appSettings, sParameterName, sOvrValue);

            }

            // Settings are stored under the key "ControlPointSettings" for the wrapped DLLs to
            // read.
            xcCache.StoreCacheObject(appSettings, "ControlPointSettings", 0, 0);

        }

        public static ListItemCollection InitializeConfigList(out List configList, out string InnerNameOfValueField)
        {
            // Guid.Empty is passed through as the site id when no site collection is given.
            return InitializeConfigList(out configList, out InnerNameOfValueField, Guid.Empty);
        }

        public static ListItemCollection InitializeConfigList(out List configList, out string InnerNameOfValueField, Guid SiteId)
        {
            // Reads the fixed "ControlPoint Settings" list; this throws if the list cannot be
            // found.
            configList = GetConfigList4UI("ControlPoint Settings", SiteId);

            // Also returns the internal name of the value column, because item values are indexed
            // by that name.
            return GetListItems(configList, out InnerNameOfValueField, SiteId);

        }

        private static List GetConfigList4UI(string ListName)
        {
            return GetConfigList4UI(ListName, Guid.Empty);
        }

        private static List GetConfigList4UI(string ListName, Guid SiteId)
        {
            List configList = GetConfigList(ListName, SiteId);
            // Callers that need the list get an exception with a readable message instead of a
            // null.
            if (configList == null)
            {
                throw new Exception(ConfigSetMethods.GetListNotFoundExceptionText(ListName));
            }

            return configList;
        }

        public static List GetConfigList(string listName, Guid SiteId)
        {

            List configList = null;
            {

                ClientContext clientContext = SPAccessClient.GetClientContext(SiteId);
                // The list is looked up by title on the configuration web of the context's site.
                configList = GetCPConfigSite(clientContext).Lists.GetByTitle(listName);
                // Retrieve all fields in the list.
                clientContext.Load(
                    configList,
                    list => list.Fields);

                // A single round trip loads the list together with its field definitions.
                clientContext.ExecuteQuery();

            }

            return configList;
        }

        public static IxcCPSite GetSite(string siteUrl)
        {
            return new CPSiteClient(SPAccessClient.GetClientContext(siteUrl));
        }

        public static IxcCPWeb GetConfigSite(IxcCPSite site)
        {
            return SPAccessClientC.GetConfigSite(site);
        }

        public static Web GetCPConfigSite(ClientContext context)
        {
            return SPAccessClientC.GetCPConfigSite(context);
        }

        /// <summary>
        /// Main start point for initiating tasks in hosted environment. TThe main difference is that selection will be splitted by sites.
        /// </summary>
        /// <param name="job">job that contains all information about</param>
        /// <param name="pm">Progress monitor for job that will be executed</param>
        /// <param name="selection">selecttion for job that will be executed</param>
        public static void ProcessJobForHosted(xcJobDataContract job, ProgressMonitor pm, List<PTTreeNode> selection)
        {
            // Each site collection becomes its own cloud task. The original job is cloned per
            // site, so the scope and SiteId set below never alter the caller's job.
            Dictionary<Guid, List<PTTreeNode>> selectionPerSite = SelectionCommonA.GetSelectionBySite(selection);
            foreach (KeyValuePair<Guid, List<PTTreeNode>> pair in selectionPerSite)
            {
                // Cancellation is checked once per site, before its upload. A site already running
                // is not interrupted, and later sites are skipped.
                if (xcCache.GetStatus(job.TaskID) as string == "@@@@CANCEL")
                {
                    return; 
                }
                xcJobDataContract hostedJob = CoreCommon.Clone(job);

                hostedJob.sJobScopeXml = SelectionCommonA.SerializeSelection(pair.Value);
                hostedJob.SiteId = pair.Key;
                UploadTaskIntoCloud(hostedJob);
                // The entry is keyed as "siteId*taskId", so one task id can be tracked separately
                // on every site it runs on.
                xcCache.StoreCacheObject(hostedJob.SiteId + "*" + hostedJob.TaskID, NamesVault.OnlineRunningTask, -1);
                DataSet completedDS = null;
                RunJob(hostedJob, pm, ref completedDS);
            }
        }

        /// <summary>
        /// Main start point for initiating reports in hosted environment. The main difference is that selection will be splitted by sites and additional reports will be combined
        /// </summary>
        /// <param name="invoker">Executor of ProessReport method</param>
        /// <param name="myParamValues">and Executor's method parameters</param>
        /// <param name="methodName">name of report's method that should be executed</param>
        /// <param name="methodParms">parameters of report's method</param>
        /// <returns>Report</returns>
        public static DataSet ProcessReportForHosted(Object invoker, object[] myParamValues, String methodName, ParameterInfo[] methodParms)
        {
            // The invoker is read by reflection. It must expose public fields TaskID, selection,
            // isFromScheduler and sCurrentUser, or GetField returns null and this throws.
            Type invokerType = invoker.GetType();
            string taskID = (string)invokerType.GetField("TaskID").GetValue(invoker);
            if (string.IsNullOrEmpty(taskID))
            {
                taskID = Guid.NewGuid().ToString();
            }
            List<PTTreeNode> selection = (List<PTTreeNode>)invokerType.GetField("selection").GetValue(invoker);
            bool isFromScheduler = (bool)invokerType.GetField("isFromScheduler").GetValue(invoker);
            string sCurrentUser = (string)invokerType.GetField("sCurrentUser").GetValue(invoker);
            // When the client itself runs the work, the report executes in place. The cached job
            // must exist under "JobInProcess"+taskID, or the casts and assignments fail.
            if (SNames.IsTrueOrDefault("HOSTEDCLIENTRUN") && taskID != null)
            {
                xcJobDataContract xcJobsDataContract = (xcJobDataContract)xcCache.getStoredCacheObject("JobInProcess" + taskID, false);
                // The "$methodName" suffix gives each report method its own task id.
                xcJobsDataContract.TaskID = taskID + "$" + methodName;
                xcJobsDataContract.sReportFormat = "DataSet";
                xcJobsDataContract.sJobCode = methodName;
                xcJobsDataContract.DatasetMethodParams = myParamValues;
                return (DataSet)invokerType.GetMethod(methodName).Invoke(invoker, myParamValues);
            }
            List<ParameterInfo> infos = methodParms.ToList();
            // Parameter names are matched case-insensitively. A value of -1 means the report
            // method has no such parameter, and it is left untouched.
            int rootTypeIndex = infos.FindIndex(p => p.Name.ToLower() == "roottype");
            int guidIndex = infos.FindIndex(p => p.Name.ToLower() == "guid");
            if (rootTypeIndex != -1)
            {
                // Every per-site run is scoped to a single site collection, so the root type is
                // forced to SITE.
                myParamValues[rootTypeIndex] = "SITE";
            }

            DataSet resultReportDataSet = null;
            Dictionary<Guid, List<PTTreeNode>> selectionPerSite = SelectionCommonA.GetSelectionBySite(selection);
            foreach (KeyValuePair<Guid, List<PTTreeNode>> pair in selectionPerSite)
            {
                if (xcCache.GetStatus(taskID) as string == "@@@@CANCEL")
                {
                    break;
                }
                if (guidIndex != -1)
                {
                    // The same array is reused and overwritten for each site, so the guid slot
                    // always holds the site currently being processed.
                    myParamValues[guidIndex] = pair.Key.ToString();
                }
                xcJobDataContract hostedJob = new xcJobDataContract
                {
                    sJobType = "Report",
                    DatasetMethodParams = myParamValues,
                    sJobScopeXml = SelectionCommonA.SerializeSelection(pair.Value),
                    SiteId = pair.Key,
                    TaskID = taskID + "$" + methodName,
                    sReportFormat = "DataSet",
                    IsFromScheduler = isFromScheduler,
                    sJobCode = methodName,
                    sUser = sCurrentUser

                };
                xcCache.StoreCacheObject(hostedJob.SiteId + "*" + hostedJob.TaskID, NamesVault.OnlineRunningTask, -1);
                UploadTaskIntoCloud(hostedJob);
                ProgressMonitor pm = new ProgressMonitor();
                // resultReportDataSet is passed by reference to every run, so results from all
                // sites are combined into one DataSet. It stays null if the selection is empty.
                RunJob(hostedJob, pm, ref resultReportDataSet);
            }
            return resultReportDataSet;
        }

        public static void RunJob(xcJobDataContract job, ProgressMonitor pm, ref DataSet finalSet)
        {
            ClientCommonAC.RunJob(job,  pm, ref finalSet, "");
        }

        public static void UploadTaskIntoCloud(xcJobDataContract job)
        {
            ClientCommonAC.UploadTaskIntoCloud(job, "", null);
        }

        public static CamlQuery GetQuery4TaskID(string TaskID)
        {
            return ClientCommonAC.GetQuery4TaskID(TaskID);
        }

        /// <summary>
        /// Resolves users and/or groups
        /// </summary>
        public static PrincipalInfo[] ResolvePrincipals(string text, Guid siteGuid)
        {
            // Only the empty string short-circuits; a null text falls through to the overload.
            if (text == "")
            {
                return null;
            }
            return ResolvePrincipals(text, null, siteGuid);
        }

        /// <summary>
        /// Resolves users and/or groups
        /// </summary>
        public static PrincipalInfo[] ResolvePrincipals(string text, string siteUrl, Guid siteGuid)
        {
            // With no URL given, the site collection URL is resolved from the GUID. The trailing
            // slash is removed before it is passed to the web service.
            string SCUrl = (siteUrl == null) ? SPAccessClientC.GetSCURLByGuid(siteGuid) : siteUrl;
            SCUrl = SCUrl.TrimEnd('/');
            return CommonWS.ResolvePrincipals(text, SCUrl, siteGuid, false);
        }

        /// <summary>
        /// Allows to retrive the primary hosted site. The primary hosted site is the very first site that was created by HostedProvisioning, the site with CPCONFIG and
        /// containing parameters under 'ControlPoint Settings' list.
        /// </summary>
        public static IxcCPSite GetPrimarySite()
        {
            // Stripping "cpconfig" from the configured URL yields the root of the primary site
            // collection. The replacement is case-sensitive.
            ClientContext context = SPAccessClientC.InitiateClientContextNoCredentials(CoreCommon.getAppSettings("HOSTEDCONFIGURL").Replace("cpconfig", string.Empty));
            Guid siteCollGuid = Guid.Empty;
            // Guid.Empty is passed as the site collection id when setting up this context.
            SPAccessClientC.GetClientContext(context, siteCollGuid.ToString());
            IxcCPSite primarySite = new CPSiteClient(context);
            return primarySite;
        }

        public static string GetCurrentUserPassword(string Login)
        {
            string Password4SC = "";
            ClientContext clientContext = new ClientContext(CoreCommon.getAppSettings("HOSTEDCONFIGURL"));
            Guid siteCollGuid = Guid.Empty;
            // Login is passed by reference, so the helper can change it along with the password.
            SPAccessClientC.GetOnlineHelper(siteCollGuid.ToString(), false, ref Login, ref Password4SC, clientContext);
            return Password4SC;
        }

        /// <summary>
        /// Special method for doing discovery in hosted environment. The main difference is that selection will be splitted by sites.
        /// This method is needed to avoid redundant code
        /// </summary>
        public static bool RunDiscovery4Hosted(bool isFromScheduler, string sCurrentUser, List<PTTreeNode> selection, string taskID)
        {

            // Shared by reference across all sites, as in report processing.
            DataSet discoveryDataset = null;
            bool result = true;
            Dictionary<Guid, List<PTTreeNode>> selectionPerSite = SelectionCommonA.GetSelectionBySite(selection);
            foreach (KeyValuePair<Guid, List<PTTreeNode>> pair in selectionPerSite)
            {
                if (xcCache.GetStatus(taskID) as string == "@@@@CANCEL")
                {
                    break;
                }
                // A failure on one site is logged and recorded, and the loop goes on to the
                // remaining sites. The method returns false if any site failed.
                try
                {
                    xcJobDataContract hostedJob = new xcJobDataContract
                    {
                        sJobType = "Action",
                        DatasetMethodParams = null,
                        sJobScopeXml = SelectionCommonA.SerializeSelection(pair.Value),
                        SiteId = pair.Key,
                        TaskID = taskID,
                        IsFromScheduler = isFromScheduler,
                        sJobCode = "Discovery",
                        sUser = sCurrentUser
                    };

                    UploadTaskIntoCloud(hostedJob);
                    ProgressMonitor pm = new ProgressMonitor();
                    RunJob(hostedJob, pm, ref discoveryDataset);
                }
                catch (Exception e)
                {
                    result = false;
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error in discovery,:" + e.ToString(), Traverse.TraverseTimingSwitch, 105);
                    DiscoveryOperation.SetFailedSiteId(taskID, pair.Key);
                }
            }
            return result;
        }

        public static List<PTTreeNode> SplitFarmSelection(List<PTTreeNode> selection, string currentUser)
        {
            // Both arguments are ignored; the result always covers every hosted site collection.
            selection = SplitFarmSelection();
            return selection;
        }

        /// <summary>
        /// creates a selection based on information about site in the sharepoint farm. The user can't track any information about it.
        /// </summary>
        public static List<PTTreeNode> SplitFarmSelection()
        {
            List<PTTreeNode> result = new List<PTTreeNode>();
            List<SPSiteContainer> hostedSites = NavigationClient.GetSortedSCList(false);
            IxcCPWap WapLevelSection = SPAccessC.GetCPWap(null);
            foreach (SPSiteContainerClient site in hostedSites)
            {
                // The same WAP-level aux values are rebuilt for every site and attached to each
                // node.
                Dictionary<string, string> auxRes = NavigationClient.populateAuxRes(WapLevelSection);
                // Sites without a GUID are skipped, because nodes are keyed by site GUID.
                if (site.guid != Guid.Empty)
                {
                    PTTreeNode node = new PTTreeNode(-1, site.guid, "SITE",site.SiteName, site.URL, -1, auxRes)
                        { SITEGUID = site.guid, AllChildren = true };
                    result.Add(node);
                }
            }
            return result;
        }

        /// <summary>
        /// Filter one driver site collections
        /// </summary>
        public static List<SPSiteContainer> FilterSiteCollections(List<SPSiteContainer> hostedSites, bool IncludeOneDrives)
        {
            List<SPSiteContainer> filteredSites = new List<SPSiteContainer>();
            try
            {
                // The flag selects one side of a partition on personal-site URLs: true keeps only
                // OneDrive sites, false excludes them.
                if (IncludeOneDrives)
                {
                    // Each element must be an SPSiteContainerClient. On a failed cast the error is
                    // logged, and an empty list is returned.
                    filteredSites = (from a in hostedSites where ((SPSiteContainerClient)a).URL.ToLower().Contains("my.sharepoint.com/personal/") select a).ToList();
                }
                else
                {
                    filteredSites = (from a in hostedSites where !((SPSiteContainerClient)a).URL.ToLower().Contains("my.sharepoint.com/personal/") select a).ToList();
                }
            }
            catch (Exception e)
            {

                LoggingUtil.WriteTrace(TraceLevel.Error, "Error in FilterSiteCollections:" + e.ToString(), SPAccessC.SPAccessSwitch);
            }
            return filteredSites;
        }

        /// <summary>
        /// Get user information from userinfotable from one driver service
        /// </summary>
        public static System.Xml.XmlNode GetSCUserInfo(string LoginName, Guid siteGuid, string siteURL)
        {
            XmlNode data;
            using (UserGroup uWS = CommonWS.GetUserGroupService(siteGuid, siteURL))
            {
                // Since communication with hosted site collection is performed from farm not with web application,
                // we need to remove tenant name since it is shared
                var tenant = ClientCommonAC.GetCloudUserName(LoginName);
                data = uWS.GetUserInfo(tenant);
            }
            return data;
        }

        /// <summary>
        /// Retrieve subWebs for the given or default farm web application
        /// </summary>
        /// <returns>List of Web </returns>
        internal static XmlNode GetWebCollection(Guid siteCollGuid,  string siteUrl)
        {
            using (Webs.Webs webs = new Webs.Webs())
            {
                // The Webs.asmx endpoint is appended directly, so siteUrl must not end with a
                // slash.
                webs.Url = siteUrl + "/_vti_bin/Webs.asmx";
                CommonWS.InitializeCredentials(siteCollGuid, webs);
                return webs.GetWebCollection();
            }
        }

        /// <summary>
        /// The method allow to check if the given user has enough permissions
        /// to perform operations in the given SPWeb. It does not base on inherited permissions.
        /// We should explicitly assign permissions to the given user.
        /// CoreFunctionality.Server.Utilities.Common contains the similiar method.
        /// </summary>
        /// <returns>true if user has enough permissions</returns>
        public static bool DoesUserHasPermissions(Guid siteGuid, string siteURL, Microsoft.SharePoint.SPBasePermissions permMask)
        {
            XmlNode info = CommonWS.GetRolesAndPermissionsForCurrentUser(siteGuid, siteURL);

            if (info != null)
            {
                // The permission mask is read from the "Value" attribute of the first child node.
                XmlNode perms = info.FirstChild.Attributes["Value"];
                if (perms != null)
                {
                    // True only when every bit in permMask is present. For example, a mask of 0x3
                    // against granted 0x1 gives 0x1, which is not equal to the mask, so the result
                    // is false.
                    return (permMask == ((Microsoft.SharePoint.SPBasePermissions)Enum.Parse(typeof(Microsoft.SharePoint.SPBasePermissions), perms.Value) & permMask));
                }
            }

            return false;
        }

        public static bool IsPrimarySiteInSelection(List<PTTreeNode> selection)
        {
            string primarySiteUrl = CoreCommon.getAppSettings("HOSTEDCONFIGURL").TrimEnd('/').ToLower();
            // The "/cpconfig" suffix is cut so the result compares against bare site URLs; the
            // comparison is made in lower case.
            int index = primarySiteUrl.IndexOf("/cpconfig");
            if (index > -1)
            {
                primarySiteUrl = primarySiteUrl.Substring(0, index);
            }
            int GlobalAdminSiteIndex = selection.FindIndex(s => s.url.Replace("cpconfig", string.Empty).TrimEnd('/').ToLower() == primarySiteUrl);
            // Index 0 means the primary site is already first, so nothing is moved. A later match
            // is moved to the front, which changes the caller's list.
            if (GlobalAdminSiteIndex > 0)
            {
                PTTreeNode GlobalAdminSite = selection[GlobalAdminSiteIndex];
                selection.RemoveAt(GlobalAdminSiteIndex);
                selection.Insert(0, GlobalAdminSite);
                return true;
            }


            // True whenever the primary site is present at any position.
            return GlobalAdminSiteIndex > -1;

        }

        /// <summary>
        /// Passes a cancel on to the hosted side: the task this server runs there (kept under
        /// NamesVault.OnlineRunningTask as "siteId*taskId"), when its task was cancelled, gets the
        /// cancel status on its instruction item, which also ends the polling of its run.
        /// </summary>
        public static void UpdateCancelStatus()
        {
            string running = xcCache.getStoredCacheObject(NamesVault.OnlineRunningTask) as string;
            int separator = string.IsNullOrEmpty(running) ? -1 : running.IndexOf('*');
            Guid siteId;
            if (separator < 0 || !Guid.TryParse(running.Substring(0, separator), out siteId))
            {
                return;
            }
            string taskId = running.Substring(separator + 1);
            int idx = taskId.IndexOf('$');
            if (xcCache.GetStatus(idx > -1 ? taskId.Substring(0, idx) : taskId) as string != "@@@@CANCEL")
            {
                return;
            }
            using (ClientContext context = SPAccessClientC.GetClientContext(siteId))
            {
                ListItemCollection items = SPAccessClientC.GetCPConfigSite(context).Lists
                    .GetByTitle(ConfigSetMethods.CPTASKINSTRUCTIONS_LISTNAME).GetItems(GetQuery4TaskID(taskId));
                context.Load(items);
                context.ExecuteQuery();
                foreach (ListItem item in items)
                {
                    item["Status"] = "@@@@CANCEL";
                    item.Update();
                }
                context.ExecuteQuery();
            }
        }
    }
}
