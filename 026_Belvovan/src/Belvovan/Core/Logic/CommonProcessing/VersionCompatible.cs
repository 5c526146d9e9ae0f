/*
 * A static facade that hands SharePoint farm, site, list, user, workflow, taxonomy and activity
 * requests to the helper classes SPAccess14, SPAccess14C, ActivityCommon, ClientCommonAC and a few
 * operation classes. Most members are one-line pass-throughs, so callers depend on this class
 * rather than on the helpers directly. A handful carry their own logic: folder-level column
 * defaults through MetadataDefaults, enabling enterprise keywords through reflection, adding and
 * removing workflow associations with result messages, claim-name decoding, and XML namespace
 * managers for workflow markup. Several methods branch on the SPAccessC flags isOnline, isHosted
 * and isClientOM to choose between wrapper interfaces and server object-model calls. The class
 * keeps no per-instance state; its only shared data is the PropertyDataTypes list and the
 * read-through VersionNumber property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.Office.DocumentManagement;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.CommonProcessing
{
    // this class is to handle SharePoint Server version compatibility (2010, 2013)
    public class VersionCompatible
    {
        /// <summary>
        /// Five display labels for property data types. The list is public, static and mutable, so
        /// any change a caller makes to its contents is seen by every other user of the class.
        /// </summary>
        public static List<string> PropertyDataTypes = new List<string>()
                                                    {
                                                        "string",
                                                        "string (Single Value)",
                                                        "string (Multi Value)",
                                                        "Person",
                                                        "boolean"
                                                    };

        /// <summary>
        /// Read through to SPVersion.Version on every access rather than cached, so it always
        /// reports whatever SPVersion holds at the moment of the call.
        /// </summary>
        public static int VersionNumber => SPVersion.Version;

        // Shared

        public static Dictionary<string, string> GetServiceApplicationNodes(SPFarm farm)
        {
            // The dictionary is produced entirely by SPAccess14; this method adds no filtering or
            // keying of its own.
            return SPAccess14.GetServiceAppNodes(farm);
        }

        // upgrade

        public static Dictionary<string, string> getAllSSPConnectionStrings()
        {
            return SPAccess14.getAllSSPConnStrings();
        }

        /// <summary>
        /// Returns the activity connection information that ActivityCommon builds for the given
        /// site collection.
        /// </summary>
        public static AnalyticsConnection GetSSPConnectionString(SPSite spsite)
        {
            return ActivityCommon.GetActivityConnections(spsite);
        }
        public static Type[] GetCreatingSiteColParamTypes()
        {
            // The branch tests CoreSPCompatible.VersionNumber, not this class's own VersionNumber
            // property. The two arrays describe different parameter lists, so the caller can match
            // a site-creation method signature with a reflection lookup such as Type.GetMethod.
            if (CoreSPCompatible.VersionNumber == SPVersion.SPV15)
            {
                // This list has 18 types: an Int32 sits directly after the UInt32, and there is
                // one more string than in the default list before the closing bool.
                return new Type[] { typeof(SPContentDatabase), typeof(SPSiteSubscription), typeof(string),
                    typeof(string), typeof(string), typeof(UInt32), typeof(Int32), typeof(string), 
                    typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                    typeof(string), typeof(string), typeof(string), typeof(bool) };
            }
            // Default list of 16 types: content database, site subscription, three strings,
            // UInt32, nine strings and a final bool, with no Int32 slot.
            return new Type[] { typeof(SPContentDatabase), typeof(SPSiteSubscription), typeof(string), 
                typeof(string), typeof(string), typeof(UInt32), typeof(string), typeof(string), typeof(string), 
                typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), 
                typeof(bool) };
        }

        /// <summary>
        /// The MethodInfo chosen by the caller, for example one found with the type array above, is
        /// passed through unchanged with the other arguments, and SPAccess14 performs the creation.
        /// The result is returned as a plain object.
        /// </summary>
        public static object CreateNewSiteCollectionInSelectedDB(MethodInfo mInfo, SPWebApplication DestionationWebApp,
            SPContentDatabase db, string DestionationSiteFullURL, string SourceTitle,
            UInt32 SourceSiteLCID, string siteTemp, string ADDestinationUserName, bool HostHeaderIsSiteName, Int32 compatibilityLevel)
        {
            return SPAccess14.CreateNewSCInSelectedDB(mInfo, DestionationWebApp, 
                db, DestionationSiteFullURL, SourceTitle, SourceSiteLCID, siteTemp, 
                ADDestinationUserName, HostHeaderIsSiteName, compatibilityLevel);
        }

        /// <summary>
        /// MinDate and LastAccessed are passed by ref, so any values ActivityCommon writes to them
        /// reach the caller alongside the returned decimal array.
        /// </summary>
        public static decimal[] GetActivity(string type, string dtstart, string dtend, string sGuid, string siteGuid,
            WebDataManager dbman, ref DateTime MinDate, ref DateTime LastAccessed, bool isLoggingConnection)
        {
            return ActivityCommon.GetActivity(type, dtstart, dtend, sGuid, siteGuid, dbman, ref MinDate, ref LastAccessed, isLoggingConnection);
        }

        // users

        public static void UpdateOfflineClientAvailability(SPWeb web, bool availability)
        {
            SPAccess14.UpdateOfflineClientAvailablity(web, availability);
        }

        public static DataSet GetWapServiceAppsOnFarm(List<PTTreeNode> selection, HttpContext Context, string sUser,
            bool isFromScheduler)
        {
            // Builds the data set in FarmServiceApplicationsOperation. isFromScheduler is
            // forwarded unchanged, so the scheduled and interactive paths differ only inside that
            // operation.
            return FarmServiceApplicationsOperation.GetWapServiceAppsOnFarm(selection,Context, sUser, isFromScheduler);
        }

        public static DataTable Add2010Services(SPFarm myFarm, SPServer myServer, DataTable dt)
        {
            // Delegates to ServersOperation2010.Fill2010ServiceDataTable and returns whatever
            // table that fill routine returns.
            return ServersOperation2010.Fill2010ServiceDataTable(myFarm, myServer, dt);
        }

        public static string GetWFItemName(SPListItem item, SPWorkflow wf)
        {
            return SPAccess14.GetWorkFlowItemName(wf);
        }

        public static SPWorkflowAssociation GetWFAssoc(SPList list, SPWorkflow wf)
        {
            return SPAccess14.GetWFAssociations(list, wf);
        }

        public static string GetWFStatusURL(SPList list, SPWorkflow wf)
        {
            return SPAccess14.GetWorkflowStatusURL(wf);
        }

        internal static void AddSQLHitParameters(Dictionary<string, object> hshParms, DateTime StartDate, DateTime EndDate)
        {
            // Passes null as the column list and discards the list ActivityCommon returns, so only
            // the date parameters are added to hshParms.
            ActivityCommon.AddSQLHitParameters(hshParms, StartDate, EndDate, null);
        }

        internal static List<string> AddSQLHitParameters(Dictionary<string, object> hshParms, List<PTTreeNode> cols)
        {
            // The returned list comes from ActivityCommon, and the parameters are added into the
            // hshParms dictionary the caller supplies.
            return ActivityCommon.AddSQLHitParameters(hshParms, cols);
        }

        internal static List<string> AddSQLHitParameters(Dictionary<string, object> hshParms, Guid SiteGuid, List<string> WebGuids)
        {
            return ActivityCommon.AddSQLHitParameters(hshParms, SiteGuid, WebGuids);
        }

        internal static List<string> AddSQLHitParameters(Dictionary<string, object> hshParms, DateTime StartDate, DateTime EndDate, List<PTTreeNode> cols)
        {
            return ActivityCommon.AddSQLHitParameters(hshParms, StartDate, EndDate, cols);
        }

        internal static Guid GetWebGuidForAggregateId(Guid AggregateId)
        {
            return ActivityCommon.GetWebGuidForAggregateId(AggregateId);
        }

        public static void UpdateVisualUpdateSettings(SPWeb web, int UIVersion, bool UIVersionConf)
        {
            SPAccess14.UpdateVisualUpdateSettingss(web, UIVersion, UIVersionConf);
        }

        public static bool IsWebLevelEvent(SPEventReceiverType eventType)
        {
            return SPAccess14.IsWebLvlEvent(eventType);
        }

        public static void RegisterPolicyEvents(ref List<SPEventReceiverType> eventReceivers, PolicyRules rule)
        {
            SPAccess14.RegisterPolicyEventss(eventReceivers, rule);
        }

        public static void RegisterPolicyEventWebAdding(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            SPAccess14.RegsterPolicyEventWebAdding(web, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void RegisterPolicyEvenWebProvisioned(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            SPAccess14.RegsterPolicyEventWebProvisioned(web, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void RegisterPolicyEventListAdded(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            SPAccess14.RegsterPolicyEventListAdded(web, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void Set2010ListPropertySettings(IxcCPList list, ListPropertySettings ListPropertySettings)
        {
            SPAccess14.Set2010ListPropertySettingss(list, ListPropertySettings);
        }
        public static void Set2010ListPropertySettings_NonFoundation(IxcCPList list, ListPropertySettings ListPropertySettings)
        {
            SPAccess14.Set2010LstPropertySettings_NonFoundation(list, ListPropertySettings);
        }
        /// <summary>
        /// Maps the list's nullable DisableGridEditing flag onto an "editing allowed" answer for
        /// wrapper lists, without going through SPAccess14.
        /// </summary>
        public static bool Get2010GridPropertySettings(IxcCPList list)
        {
            var returnSetting = false;
            // A null flag leaves the result false. A flag of false gives true and a flag of true
            // gives false, so only an explicit "not disabled" counts as grid editing being on.
            if (list.DisableGridEditing != null)
                returnSetting = !(bool) list.DisableGridEditing;

            return returnSetting;
        }

        public static bool Get2010GridPropertySettings(SPList list)
        {
            // Server-side SPList overload; the same question is answered by SPAccess14 rather than
            // by reading a wrapper property.
            return SPAccess14.Get2010GridPrptySettings(list);
        }
        public static List<int> GetUniqueItems(SPList list, List<int> itemids)
        {
            return SPAccess14.GetUnqueItems(list, itemids);
        }

        public static void Set2010ValidationListProperties(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010ValidatnListProperties(list, ListPropertySettings, op);
        }

        /// <summary>
        /// Wrapper-list overload that works on the IxcCPList directly instead of delegating to
        /// SPAccess14.
        /// </summary>
        public static void Set2010ValidationListProperties(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // Nothing is changed or audited unless ChangeColumnValidation is set. When it is set,
            // both the formula and the message are overwritten, even with null or empty values.
            if (ListPropertySettings.ChangeColumnValidation)
            {
                list.ValidationFormula = ListPropertySettings.ValidationFormula;
                list.ValidationMessage = ListPropertySettings.ValidationMessage;

                // For the audit text, an empty or null formula is shown as "No validation" and an
                // empty or null message as "No message". Environment.NewLine fills the middle
                // placeholder, so the entry spans two lines.
                op.WriteLogAndTaskAuditRecord(list, string.Format("Column validation formula changed to: {0} and {1} the validation message changed to: {2}",
                                                                  string.IsNullOrEmpty(ListPropertySettings.ValidationFormula) ? "No validation" : ListPropertySettings.ValidationFormula, 
                                                                  Environment.NewLine,
                                                                  string.IsNullOrEmpty(ListPropertySettings.ValidationMessage) ? "No message" : ListPropertySettings.ValidationMessage));
            }
        }

        public static void Set2010ColumnDefaultListProperties(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010ColumnDefaultLstProperties(list, ListPropertySettings, op);
        }

        /// <summary>
        /// Sets or removes one column default on the root folder or on chosen folders, and
        /// optionally on their immediate subfolders. All changes are saved with a single
        /// MetadataDefaults.Update.
        /// </summary>
        public static void Set2010ColumnDefaultListProperties(IxcCPList spList, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // Only a CPList wrapper can be unwrapped to the server SPList. Any other IxcCPList
            // skips the whole method, with no change and no audit record.
            var cpList = spList as CPList;
            if (cpList != null)
            {
                var list = cpList.GetList();
                var mdd = new MetadataDefaults(list);
                // Only the first entry of NewColumnDefaultValues is used, as the column name here
                // and as the value below. An empty dictionary makes First() throw
                // InvalidOperationException. XmlConvert.EncodeName escapes characters that are not
                // valid in XML names, for example "Due Date" becomes "Due_x0020_Date".
                var columnName = XmlConvert.EncodeName(ListPropertySettings.NewColumnDefaultValues.Keys.First());

                // The root folder is targeted when ListFolderGuid is empty or contains the root
                // folder's UniqueId. For example, with ListFolderGuid = {rootId, folderA} only the
                // root branch runs and folderA is not visited.
                if (ListPropertySettings.ListFolderGuid.Contains(list.RootFolder.UniqueId) || ListPropertySettings.ListFolderGuid.Count == 0) //Root Folder
                {
                    // Removal is chosen when DeleteDefaultColumnValues is set or the first value
                    // is null or empty. Otherwise that value becomes the field default.
                    if (ListPropertySettings.DeleteDefaultColumnValues || string.IsNullOrEmpty(ListPropertySettings.NewColumnDefaultValues.Values.First())) //values to empty string and remove are setting to blank from UI 
                    {
                        mdd.RemoveFieldDefault(list.RootFolder, columnName);
                    }
                    else
                    {
                        mdd.SetFieldDefault(list.RootFolder, columnName, ListPropertySettings.NewColumnDefaultValues.Values.First());
                    }

                    // Only the folder's direct SubFolders are visited, not deeper levels, and each
                    // gets the same set-or-remove decision as the parent.
                    if (ListPropertySettings.ApplyDefaultColumnValuesToSubfolders)
                    {
                        foreach (var subFolder in list.RootFolder.SubFolders)
                        {
                            if (ListPropertySettings.DeleteDefaultColumnValues || string.IsNullOrEmpty(ListPropertySettings.NewColumnDefaultValues.Values.First()))
                            {
                                mdd.RemoveFieldDefault(subFolder as SPFolder, columnName);
                            }
                            else
                            {
                                mdd.SetFieldDefault(subFolder as SPFolder, columnName, ListPropertySettings.NewColumnDefaultValues.Values.First());
                            }
                        }
                    }
                }
                else
                {
                    // Each GUID is resolved through list.Folders[guid].Folder, so every entry must
                    // identify a folder item in this list.
                    foreach (var guid in ListPropertySettings.ListFolderGuid)
                    {
                        if (ListPropertySettings.DeleteDefaultColumnValues || string.IsNullOrEmpty(ListPropertySettings.NewColumnDefaultValues.Values.First()))
                        {
                            mdd.RemoveFieldDefault(list.Folders[guid].Folder, columnName);
                        }
                        else
                        {
                            mdd.SetFieldDefault(list.Folders[guid].Folder, columnName, ListPropertySettings.NewColumnDefaultValues.Values.First());
                        }

                        // As in the root branch, only the direct subfolders of each chosen folder
                        // are affected.
                        if (ListPropertySettings.ApplyDefaultColumnValuesToSubfolders)
                        {
                            foreach (var subFolder in list.Folders[guid].Folder.SubFolders)
                            {
                                if (ListPropertySettings.DeleteDefaultColumnValues || string.IsNullOrEmpty(ListPropertySettings.NewColumnDefaultValues.Values.First()))
                                {
                                    mdd.RemoveFieldDefault(subFolder as SPFolder, columnName);
                                }
                                else
                                {
                                    mdd.SetFieldDefault(subFolder as SPFolder, columnName, ListPropertySettings.NewColumnDefaultValues.Values.First());
                                }
                            }
                        }
                    }
                }
                // The set and remove calls above only stage changes on mdd. This single Update
                // writes them all, so returning before it would leave every staged change unsaved.
                mdd.Update();

                // In the audit text, a value of "Remove", null or empty is shown as "No Value",
                // and any other value is shown as given.
                var valueAsString = ListPropertySettings.NewColumnDefaultValues.Values.First() == "Remove" || string.IsNullOrEmpty(ListPropertySettings.NewColumnDefaultValues.Values.First()) ? "No Value" : ListPropertySettings.NewColumnDefaultValues.Values.First();

                // The audit names the column with its unencoded key, not the XML-encoded name used
                // for the metadata calls.
                op.WriteLogAndTaskAuditRecord(list, string.Format("The default value for the {0} column in {1} has been set to: {2}",
                                                                   ListPropertySettings.NewColumnDefaultValues.Keys.First(),
                                                                   list.Title,
                                                                   valueAsString));
            }
            
        }
        public static void Set2010FormDialogSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010FormDialogSettings(list, ListPropertySettings, op);
        }

        public static void Set2010DatasheetEditingSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010DataSheetEditSetting(list, ListPropertySettings, op);
        }

        public static void Set2010RatingsSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010RatingSetting(list, ListPropertySettings, op);
        }

        public static void Set2010EnterpriseKeywordsSetting(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010EnterpriseKeywordSetting(list, ListPropertySettings, op);
        }

        public static void Set2010EnterpriseKeywordsSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // Every failure in this block, including a missing assembly or type, a list that is
            // not a CPList, or an error from the reflected calls, is caught below. It is written
            // as a trace only; nothing is rethrown and no audit record is written.
            try
            {
                // The taxonomy assembly is loaded by partial name at run time, and its
                // MetadataListFieldSettings type is reached by reflection. The server list behind
                // the CPList wrapper is passed to a constructor that expects an SPList.
                var assembly = Assembly.LoadWithPartialName("Microsoft.SharePoint.Taxonomy");
                var type = assembly.GetType("Microsoft.SharePoint.Taxonomy.MetadataListFieldSettings");
                var metadataListFieldSettingsConstructor =
                    type.GetConstructor(new[] { typeof(SPList) });
                // The settings object is built before the flags are checked, so a failure to build
                // it is traced even when no change was requested.
                var metadataListFieldSettings =
                    metadataListFieldSettingsConstructor.Invoke(new object[] { ((CPList)list).GetList() });

                // The keywords field is only turned on. A request with EnableEnterpriseKeywords
                // false, or with it null, falls through without any change or audit.
                if (ListPropertySettings.blnEnterpriseKeywords)
                {
                    if (ListPropertySettings.EnableEnterpriseKeywords != null)
                    {
                        if (ListPropertySettings.EnableEnterpriseKeywords.Value)
                        {


                            // EnableKeywordsField is non-public, hence BindingFlags.NonPublic.
                            // Setting it only changes the in-memory settings object.
                            type.GetProperty("EnableKeywordsField", BindingFlags.Instance | BindingFlags.NonPublic)
                                .SetValue(metadataListFieldSettings, true, null);
                            // The non-public Update must follow the property set. Without it the
                            // keywords field setting would not be saved.
                            type.GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(metadataListFieldSettings, null);

                            op.WriteLogAndTaskAuditRecord(list, string.Format("Apply Enterprise Keywords to all content types on {0} list or document library: {1}", list.Title, ListPropertySettings.EnableEnterpriseKeywords.Value));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The trace uses SetListPropertiesOperation's switch and the event id 250, so
                // these failures show up with that operation's other traces.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message, Core.Logic.Operations.SetListPropertiesOperation.SetListPropertiesSwitch, 250);
            }

        }

        public static void Set2010OfflineClientSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            SPAccess14.Set2010OfflineClientSettings(list, ListPropertySettings, op);
        }

        // This method was created for Client OM support.
        public static SPUser GetCheckOutUser(SPFile file)
        {
            // Reads CheckedOutByUser directly from the server file object.
            return file.CheckedOutByUser;
        }

        // Workflows

        public static SPWorkflowCollection GetSiteWorkflows(SPWeb spWeb)
        {
            // Returns the web's own Workflows collection object.
            return spWeb.Workflows;
        }

        public static SPWorkflowAssociationCollection GetSiteWorkflowAssociations(SPWeb spWeb)
        {
            return spWeb.WorkflowAssociations;
        }

        public static string RemoveWorkflowAssociation(SPWeb web, SPWorkflowAssociation wfaToRemove)
        {
            // Returns a message whether or not removal succeeds, so callers report the outcome as
            // text rather than catching an exception.
            string resultMessage = string.Empty;
            try
            {
                // The running-instance count is read before the association is removed, so the
                // message reports the count at the moment of removal.
                int instances = wfaToRemove.RunningInstances;
                // The web collection removes by association Id, whereas the list overload below
                // removes by passing the association object.
                web.WorkflowAssociations.Remove(wfaToRemove.Id);
                // Persists the removal on the web.
                web.Update();
                resultMessage = "Removed workflow  '" + wfaToRemove.Name + "' from " + Common.GetDisplayName(web, false) + "'. Running instances: " + instances;
            }
            catch (Exception exc)
            {
                // The failure text includes the full exception string (exc converted with its
                // type, message and stack trace), not only the message.
                resultMessage = "Remove operation failed - workflow '" + wfaToRemove.Name + "'; website '" + Common.GetDisplayName(web, false) + "; Exception: " + exc;
            }
            return resultMessage;
        }

        public static string RemoveWorkflowAssociation(SPList list, SPWorkflowAssociation wfaToRemove)
        {
            string resultMessage = string.Empty;
            int instances = 0;
            try
            {
                instances = wfaToRemove.RunningInstances;
                // list.Update() persists the removal. The count and message follow the same
                // pattern as the web overload.
                list.WorkflowAssociations.Remove(wfaToRemove);
                list.Update();
                resultMessage = "Removed workflow " + wfaToRemove.Name + " from list '" + Common.GetDisplayName(list, false) + "'. Running instances: " + instances;
            }
            catch (Exception exc)
            {
                resultMessage = "Remove operation failed - workflow '" + wfaToRemove.Name + "'; list '" + Common.GetDisplayName(list, false) + "; Exception: " + exc;
            }
            return resultMessage;
        }
        // Provisioning

        // SPSiteProvisioning/resetSecuritySettings

        public static Dictionary<string, bool> GetSPDesignerSettingsForSite(SPSite site)
        {
            // The returned dictionary maps setting names to flags exactly as SPAccess14C builds
            // them.
            return SPAccess14C.GetSPDesignerSettingsForSite(site);
        }
        // SPSiteProvisioning/resetSecuritySettings

        public static Dictionary<string, object> GetSPAuditLogTrimmingSettingsForSite(SPSite site)
        {
            return SPAccess14C.GetSPAuditLogTrimmingSettingsForSite(site);
        }

        // ClaimsPeoplePick.cs

        /// <summary>
        /// To be called w/n Page_Load() of a page that uses SPFormsUtil.SPGetPrincipalByInput()
        /// </summary>
        /// <param name="ctx"></param>
        public static void CPEnsureAuthentication(HttpContext ctx)
        {
            SPAccess14C.CPEnsureAuth(ctx);
        }

        public static void ConfigureServiceHost(System.ServiceModel.ServiceHostBase serviceHost)
        {
            // Configures the WCF service host with SPServiceAuthenticationMode.Claims, so the host
            // always uses claims-mode authentication.
            SPIisWebServiceApplication.ConfigureServiceHost(serviceHost, SPServiceAuthenticationMode.Claims);
        }

        public static string TryDecodeClaim(string AccountName)
        {
            // accName starts empty, so if the decoder neither succeeds nor writes a value, the
            // non-empty check below stays false.
            string accName = string.Empty;
            string acctName = AccountName;
            // The decoded name replaces the input when decoding reports success or leaves a
            // non-empty name; otherwise the original AccountName is returned unchanged.
            if (SPAccess14C.TryDecodeClaim(AccountName, out accName) || !string.IsNullOrEmpty(accName)) // accName is a clean, decoded name w/o the encoded prefix
            {
                acctName = accName;
            }

            return acctName;
        }

        public static void GetClaimsAwareUserList(List<PTTreeNode> selection, List<string> userlist)
        {
            // In online mode the method returns at once and leaves userlist exactly as the caller
            // passed it.
            if (SPAccessC.isOnline) // this doesn't exist in Online
                return; 

            SPAccess14C.GetClaimsAwareUserList(selection, userlist);
        }

        public static bool IsUserNameADGroup(SPWebApplication wap, string userName, out string adName) 
        {
            return SPAccess14C.IsUserNameADGroup(wap, userName, out adName);
        }

        public static bool IsUserAClaim(string user)
        {
            return SPAccess14C.IsUserAClaim(user);
        }

        public static bool IsClaimsEnabled(SPSite site)
        {
            return CoreSPCompatible.IsClaimsEnabled(site);
        }

        public static bool IsClaimsEnabled(IxcCPSite site)
        {
            return CoreSPCompatible.IsClaimsEnabled(site);
        }

        public static bool IsClaimsEnabled(SPWebApplication wap)
        {
            return SPAccess14C.IsClaimsEnabled(wap);
        }

        public static bool IsClaimsEnabled(String url)
        {
            return CoreSPCompatible.IsClaimsEnabled(url);
        }

        public static bool DoesWebAppUseCustomAuthenticationProvider(SPWebApplication wap)
        {
            return SPAccess14C.DoesWebAppUseCustomAuthenticationProvider(wap);
        }
        public static bool DoesWebAppUseCustomAuthenticationProvider(String url)
        {
            return SPAccess14C.DoesWebAppUseCustomAuthenticationProvider(url);
        }
        
        public static List<string> GetClaimProviders()
        {
            return SPAccess14C.GetClaimProviders();
        }

        public static System.Collections.Generic.ICollection<SPRoleAssignment> GetSPRoleAssignments(SPRoleAssignmentCollection coll, SPUser user)
        {
            return SPAccess14C.GetSPRoleAssignments(coll, user);
        }

        public static System.Collections.Generic.ICollection<SPRoleAssignment> GetSPRoleAssignments(SPWeb web, SPUser user)
        {
            return SPAccess14C.GetSPRoleAssignments(web, user);
        }

        public static SPUser FindSPUserInSPWeb(SPWeb spWeb, string loginName)
        {
            return SPAccess14C.FindSPUserInSPWeb(spWeb, loginName);
        }

        public static IxcCPUser FindSPUserInSPWeb(IxcCPWeb web, string loginName)
        {
            return SPAccess14C.FindSPUserInSPWeb(web, loginName);
        }

        public static System.Collections.Generic.List<SPUser> GetAllUsersInSPWeb(SPWeb web)
        {
            return SPAccess14C.GetAllUsersInSPWeb(web);
        }

        public static System.Collections.Generic.List<IxcCPUser> GetAllUsersInSPWeb(IxcCPWeb web)
        {
            return SPAccess14C.GetAllUsersInSPWeb(web);
        }

        public static SPUser FindSPUserInSPGroup(SPGroup spgroup, string user)
        {
            return SPAccess14C.FindSPUserInSPGroup(spgroup, user);
        }

        public static SPUser GetClaimsBasedSPUserFromSPWeb(SPWeb web, SPUser user)
        {
            return SPAccess14C.GetClaimsBasedSPUserFromSPWeb(web, user);
        }

        public static CPUserEntity GetClaimsBasedCPUserEntityFromSPWeb(IxcCPWeb web, CPUserEntity ent)
        {
            return SPAccess14C.GetClaimsBasedCPUserEntityFromSPWeb(web, ent);
        }

        public static SPUser EnsureUserEx(SPWeb spweb, string user)
        {
            return SPAccess14C.EnsureUserEx(spweb, user);
        }

        public static IxcCPUser EnsureUserEx(IxcCPWeb web, string user, SPLevel level)
        {
            // Online mode uses the wrapper's own EnsureUser. Every other mode unwraps to a server
            // SPWeb, which requires web to be a CPWeb.
            if (SPAccessC.isOnline)
                return web.EnsureUser(user, level);

            var dummy = SPAccess14C.EnsureUserEx(((CPWeb)web).GetWeb(), user);
            // A null from the server call is passed back as null rather than wrapped. Any other
            // user is wrapped in a new CPUser.
            if (dummy == null)
                return null;

            return new CPUser(dummy);
        }

        public static string GetIssuerOfClaim(string user)
        {
            return SPAccess14C.GetIssuerOfClaim(user);
        }

        public static bool IsWindowsAccount(string user)
        {
            return SPAccess14C.IsWindowsAccount(user);
        }

        public static bool IsAdfsAccount(string user)
        {
            return SPAccess14C.IsAdfsAccount(user);
        }

        public static bool IsUserInSiteAdminGroup(SPUser spUser, SPWeb spWeb, string sUser = null)
        {
            // Hosted mode checks site administration through SPAccess.IsSiteAdminEx; all other
            // modes go through SPAccess14C with the optional sUser.
            if (SPAccessC.isHosted)
            {
                return SPAccess.IsSiteAdminEx(spUser, spWeb);
            }

            return SPAccess14C.IsUserInSiteAdminGroup(spUser, spWeb, sUser);
        }

        public static bool IsUserInSiteAdminGroup(IxcCPUser iUser, IxcCPWeb iWeb, string sUser = null, bool refreshCache = false)
        {
            // The client object model path goes to the web service check before the null test
            // below, so null arguments reach CommonWS in that mode.
            if (SPAccessC.isClientOM)
            {
                return Belvovan.SPAccessCore.Web_Services.CommonWS.IsUserSCAdmin(iUser, iWeb, refreshCache);
            }

            // On the server path both wrappers are required. They are then unwrapped by casting,
            // so iUser must be a CPUser and iWeb a CPWeb.
            if (iUser == null || iWeb == null)
            {
                throw new Exception("Arguments iUser and iWeb can not be null");
            }

            var userToUse = (iUser as CPUser).GetUser();
            var webToUse = (iWeb as CPWeb).GetWeb();

            return SPAccess14C.IsUserInSiteAdminGroup(userToUse, webToUse, sUser);
        }

        public static bool AreUsersEqual(SPUser userA, SPUser userB)
        {
            return SPAccess14C.AreUsersEqual(userA, userB);
        }

        public static bool AreUsersEqual(string userA, string userB)
        {
            return SPAccess14C.AreUsersEqual(userA, userB);
        }

        public static string GetEncodedClaimUser(string userLogin)
        {
            return SPAccess14C.GetEncodedClaimUser(userLogin);
        }

        public static SPPrincipalInfo ResolveClaimsPrincipal(SPWebApplication wap, string userName)
        {
            return SPAccess14C.ResolveClaimsPrincipal(wap, userName);
        }

        // ##### User Profiles
        internal static UserProfileManager GetProfileManagerInstance(SPSite site)
        {
            // Returns the user profile manager that SPAccess14 builds for the site.
            return SPAccess14.GetProfileMgrInstance(site);
        }

        internal static UserProfileManager GetProfileManagerInstance(SPSite site, List<string> errors)
        {
            // Same as the overload above, with the errors list passed along so SPAccess14 can add
            // messages to it.
            return SPAccess14.GetProfileMgrInstance(site, errors);
        }

        // ##### BrokenInheritance

        internal static int RestoreInheritanceOfUniqueListItems(
            PermissionsInheritanceOperation inheritanceOperation, SPList list)
        {
            // The int is whatever count SPAccess14 returns for this server list.
            return SPAccess14.RestoreInheritanceOfUniqueListItemss(inheritanceOperation, list);
        }

        internal static int RestoreInheritanceOfUniqueListItems(
            PermissionsInheritanceOperation inheritanceOperation, IxcCPList list)
        {
            return SPAccess14.RestoreInheritanceOfUniqueListItemss(inheritanceOperation, list);
        }

        // ##### Work-flow
        internal static void AddVersionSpecificOperations()
        {
            // Registers five operation names against their classes in OpNames.OperationClasses, so
            // an operation requested by one of these names resolves to the type given here.
            Core.Logic.Operations.OpNames.OperationClasses.Add("GETMETADATA", typeof(GetMetadataOperation));
            Core.Logic.Operations.OpNames.OperationClasses.Add("SOCIALFEATURESBYUSER",
                typeof(SocialActivityAnalysisOperation));

            // setcolumnmetadata does special stuff... imports categories for managed metadata fields.
            Core.Logic.Operations.OpNames.OperationClasses.Add("SETCOLUMNMETADATA", typeof(SetColumnMetadataOperation));
            Core.Logic.Operations.OpNames.OperationClasses.Add("CREATEMETADATACOLUMN", typeof(CreateMetadataColumnOperation));
            Core.Logic.Operations.OpNames.OperationClasses.Add("GETCONTENTTYPES", typeof(GetContentTypesOperation));
        }

        public static bool SitesAreUsingSameTermStore(string SourceSiteUrl, string TargetSiteUrl)
        {
            return SPAccess14.SitesAreUsingSameTermmStore(SourceSiteUrl, TargetSiteUrl);
        }

        /// <summary>
        /// LinkDemand with the FullTrust permission set is checked against the immediate caller
        /// when the call is linked, not through a full stack walk. The same attribute appears on
        /// the two methods below.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        public static List<string> SetCustomProperties(Guid farmGuid, Guid webGuid, Guid siteGuid, 
            List<CustomPropertiesData> properties)
        {
            return SPAccess14.SetCustomProp(farmGuid, webGuid, siteGuid, properties);
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        public static string GetTermLabel(object term)
        {
            return SPAccess14.GetTermLabell(term);
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        public static Dictionary<string, string> GetCustomPropertiesLabels(List<CustomPropertiesData> properties)
        {
            return SPAccess14.GetCustomPropLabels(properties);
        }

        private static List<Guid> ConvertToList(object g)
        {
            // Only used inside this class; the conversion of the object into GUIDs is done by
            // SPAccess14.
            return SPAccess14.ConvrtToLst(g);
        }

        public static List<CustomPropertiesData> GetCustomProperties(Guid farmGuid, Guid webGuid, Guid siteGuid)
        {
            return SPAccess14.GetCustomProps(farmGuid, webGuid, siteGuid);
        }

        public static void GetAllChildren(object term, List<string> children)
        {
            // children is filled in place by SPAccess14 rather than returned; the GUID overload
            // below works the same way.
            SPAccess14.GetAllChildrn(term, children);
        }

        public static void GetAllChildren(Guid termGuid, List<string> children)
        {
            SPAccess14.GetAllChildrn(termGuid, children);
        }

        public static object GetTerm(Guid termGuid)
        {
            // The term comes back as object, so callers pass it to GetTermLabel or GetAllChildren
            // without needing the taxonomy types.
            return SPAccess14.GetTermm(termGuid);
        }

        public static void AddToQuickLaunchSites(SPWeb Web, SPNavigationNode siteNode)
        {
            SPAccess14.AddToQuickLaunchSitess(Web, siteNode);
        }

        public static string PeoplePickerEntityType(CPUserEntity ent)
        {
            return SPAccess14.PeoplePickerEntityTyp(ent);
        }

        public static void TransferRows(DataTable dt, DataTable dtNew)
        {
            ClientCommonAC.TransferRows(dt, dtNew);
        }

        public static string[] GetSiteContainerParameters(SPSiteContainer c)
        {
            return SPAccess14.GetSiteContainerParam(c);
        }

        public static Traverse CreateTraverse4Client(bool aIsDiscovery, bool aIsAction, string aTaskID, string currentUser)
        {
            // Always returns a Traverse4Client, exposed through the Traverse base type. The four
            // arguments are passed to its constructor in the same order.
            return new Traverse4Client(aIsDiscovery, aIsAction, aTaskID, currentUser);
        }

        public static void ExecuteTask(xcJobDataContract job, IxcCPWeb web, ref DataSet ds)
        {
            // ds is passed by ref, so ClientCommonAC may replace the caller's data set, not just
            // fill it.
            ClientCommonAC.ExecuteTask(job, web, ref ds);
        }

        public static void SetListRetentionPolicy(SPList list, string serializedRetentionPolicy, string retentionPolicyDescription, SetListPropertiesOperation op)
        {
            SPAccess14.SetListRetentionPolcy(list, serializedRetentionPolicy, retentionPolicyDescription, op);
        }

        public static void SetListRetentionPolicy(IxcCPList spList, string serializedRetentionPolicy, string retentionPolicyDescription, 
            WorkflowMigrationSettings workflowMigrationSettings, SetListPropertiesOperation op)
        {
            SPAccess14.SetListRetentionPolicy(spList, serializedRetentionPolicy, retentionPolicyDescription, workflowMigrationSettings, op);
        }

        public static string SetSiteTheme(SPWeb targetWeb, string sourceSiteGuid, string sourceWebGuid)
        {
            return SPAccess14.SetSiteThemee(targetWeb, sourceSiteGuid, sourceWebGuid);
        }


        /// <summary>
        /// Reads data returned by the ActivityAgg_Web2013 stored procedure.
        /// Initial return values uses a total of 11 SP calls at this level in the site structure BEFORE applying logic to format the data.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="dates"></param>
        /// <returns></returns>
        internal static decimal[] GetActivity2013(CPSqlDataReader dr, DateTime StartDate, DateTime EndDate,
            DateTime[] dates)
        {
            // The reading and formatting of the stored procedure results all take place in
            // ActivityCommon.
            return ActivityCommon.GetActivity2013(dr, StartDate, EndDate, dates);
        }

        public static bool DoesSandboxActivated(IxcCPSite iSite)
        {
            return ClientCommonAC.DoesSandboxActivated(iSite);
        }

        public static SPWorkflowAssociation CreateWebWorkflowAssociation(SPWeb web, Guid templateId, string associationName, SPList taskList, SPList historyList)
        {
            // The template is looked up by ID in web.WorkflowTemplates, and the association is
            // only created here. AddWorkflowAssociationToWeb must be called afterwards to attach
            // it to the web.
            return SPWorkflowAssociation.CreateWebAssociation(web.WorkflowTemplates[templateId], associationName, taskList, historyList);
        }

        public static SPWorkflowAssociation CreateWebContentTypeAssociation(SPWeb web, Guid templateId, string associationName, string taskListToAdd, string historyListToAdd)
        {
            // Unlike the overload above, the task and history lists are given by name as strings,
            // not as SPList objects.
            return SPWorkflowAssociation.CreateWebContentTypeAssociation(web.WorkflowTemplates[templateId], associationName, taskListToAdd, historyListToAdd);
        }

        public static void AddWorkflowAssociationToWeb(SPWeb web, SPWorkflowAssociation association)
        {
            // Attaches an association created by CreateWebWorkflowAssociation to the web's
            // association collection.
            web.WorkflowAssociations.Add(association);
        }

        public static string AddWorkflowAssociationToWebContentType(SPWeb web, SPWorkflowAssociation association, string contentTypeName)
        {
            // An empty string means success. Callers can append non-empty results to build a
            // multi-line report.
            string result = string.Empty;

            // The content type is looked up by name twice, once for this null check and once to
            // add the association.
            if (web.ContentTypes[contentTypeName] != null)
            {
                web.ContentTypes[contentTypeName].WorkflowAssociations.Add(association);
            }
            else
            {
                // Starts with a newline so consecutive failure messages stack on separate lines
                // when concatenated.
                result = "\nCannot migrate workflow " + association.Name + ". The content type " + contentTypeName + " which this workflow is associated with at the source is not defined at the destination site.";
            }

            return result;
        }
        
        public static void AddWorkflowAssociationToList(SPList list, SPWorkflowAssociation association)
        {
            // caching depending on it's used in the web analysis
            xcCache.StoreCacheObject(list.WorkflowAssociations.Add(association).Id.ToString(), 
                association.Name, CoreCommon.GetUIChacheExpiration()); 
        }

        public static void AddWorkflowAssociationToListContentType(SPList list, SPWorkflowAssociation association, string contentTypeName)
        {
            // contentTypeName must name a content type on the list. Unlike the web variant, there
            // is no check and no message for a missing content type.
            list.ContentTypes[contentTypeName].WorkflowAssociations.Add(association);
        }

        public static void LoadWebWorkflowAssociationDetails(SPWeb web, bool includeListWorkflowAssociations, bool includeSubsitesWorkflowAssociations,
            out List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData,
            out List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData,
            out List<string> reusableWorkflowNames,
            out List<WebsiteWorkflowAssociationMigrationData> websiteMigrationData)
        {
            // All four result collections are out parameters filled by SPAccess14. This method
            // adds nothing to them.
            SPAccess14.LoadWebWorkflowAssociationDetails(web, includeListWorkflowAssociations, includeSubsitesWorkflowAssociations, out OOTB_WorkflowAssociationData, out Designer_WorkflowAssociationData, out reusableWorkflowNames, out websiteMigrationData);
        }

        public static List<WebsiteWorkflowAssociationMigrationData> LoadListAssociationMigrationData(SPWeb web, WorkflowHierarchyLevel level, string subsiteUrl, out List<string> reusableWorkflowNames)
        {
            // Returns the website migration data and sets reusableWorkflowNames through the out
            // parameter, both as produced by SPAccess14.
            return SPAccess14.LoadListAssociationMigrationData(web, level, subsiteUrl, out reusableWorkflowNames);
        }

        /// <summary>
        /// Completely overwrite the policy for the target content type with that from the source content type.
        /// Primary use case is migration so that we don't have to bring over a policy just for the sake of associating the content type level workflow.
        /// </summary>
        /// <param name="sourceCT"></param>
        /// <param name="targetCT"></param>
        public static SPContentType UpdateContentTypePolicy(SPContentType sourceCT, SPContentType targetCT)
        {
            // Returns the content type that SPAccess14 produces after copying the policy.
            return SPAccess14.UpdateContentTypePolicy(sourceCT, targetCT);
        }

        /// <summary>
        /// see description in SPManager14.cs
        /// </summary>
        /// <param name="associationData"></param>
        /// <param name="list"></param>
        /// <param name="listName"></param>
        /// <param name="choiceColumnName"></param>
        /// <returns></returns>
        public static bool CanMigrateThreeStateWorkflow(string associationData, SPList list, string listName, string choiceColumnName)
        {
            return SPAccess14.CanMigrateThreeStateWorkflow(associationData, list, listName, choiceColumnName);
        }

        public static string IsWorkflowFeatureActive(string siteUrl, string templateId)
        {
            string message = string.Empty;
            // The SPSite opened from the URL is disposed as the using block ends, so only the
            // message string leaves this method.
            using (SPSite site = new SPSite(siteUrl))
            {
                message = SPAccess14.IsWorkflowFeatureActive(site, templateId);
            }
            return message;
        }

        public static XmlNamespaceManager GetXomlNameSpaceManager(XmlDocument xomlDoc)
        {
            // The manager is built on the document's own NameTable, so it can be passed with XPath
            // queries on that same document.
            XmlNamespaceManager xnm = new XmlNamespaceManager(xomlDoc.NameTable);
            // The prefixes x, ns0, ns1, ns2 and pc must match the ones the XPath queries use. The
            // URIs must match the markup's namespace declarations exactly, including the assembly
            // name, version and token text, or those queries find no nodes.
            xnm.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            xnm.AddNamespace("ns0", "clr-namespace:Microsoft.SharePoint.WorkflowActions;Assembly=Microsoft.SharePoint.WorkflowActions, Version=14.0.0.0, Culture=neutral, PublicKeyToken=null");
            xnm.AddNamespace("ns1", "clr-namespace:Microsoft.SharePoint.WorkflowActions.WithKey;Assembly=Microsoft.SharePoint.WorkflowActions, Version=14.0.0.0, Culture=neutral, PublicKeyToken=null");
            xnm.AddNamespace("ns2", "clr-namespace:Microsoft.Office.Workflow.Actions;Assembly=Microsoft.Office.Workflow.Actions, Version=14.0.0.0, Culture=neutral, PublicKeyToken=null");
            xnm.AddNamespace("pc", "http://schemas.microsoft.com/office/infopath/2007/PartnerControls");
            return xnm;
        }

        /// <summary>
        /// Works like the workflow markup manager above, but for rules documents, with ns0, ns1 and
        /// ns2 bound to different namespaces.
        /// </summary>
        public static XmlNamespaceManager GetRulesNameSpaceManager(XmlDocument rulesDoc)
        {
            XmlNamespaceManager xnm = new XmlNamespaceManager(rulesDoc.NameTable);
            xnm.AddNamespace("ns0", "clr-namespace:System.CodeDom;Assembly=System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            xnm.AddNamespace("ns1", "clr-namespace:System;Assembly=mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            xnm.AddNamespace("ns2", "clr-namespace:Microsoft.SharePoint.WorkflowActions;Assembly=Microsoft.SharePoint.WorkflowActions, Version=14.0.0.0, Culture=neutral, PublicKeyToken=null");
            return xnm;
        }

        public static void CPEnsureAuth(HttpContext httpContext)
        {
            // Online mode skips the call entirely, unlike CPEnsureAuthentication above, which
            // always calls SPAccess14C.CPEnsureAuth.
            if (SPAccessC.isOnline)
                return;
            SPAccess14C.CPEnsureAuth(httpContext);
        }

        public static bool ValidateFormDigest()
        {
            // Returns SPUtility's form-digest check for the current request as a plain bool, with
            // no extra handling here.
            return SPUtility.ValidateFormDigest();
        }

    }
}
