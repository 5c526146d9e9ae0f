/*
 * Bridges galsaRio's list, web, workflow, policy, taxonomy and service-application settings to the
 * SharePoint server object model. Some methods only pass through to SPAccess or VersionCompatible,
 * and others read or write SPWeb and SPList properties directly. Methods that take an IxcCPList
 * act only when it is a CPList, and they reach the underlying SPList through GetList(). The
 * custom-property methods share the "Custom Properties" list on the configuration site, which
 * holds one item per web with that web's id as its title. Most setters persist through Update()
 * and then record the change through the SetListPropertiesOperation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Workflow;

namespace galsaRio.Logic
{
    // The SharePoint 2010 code path that VersionCompatible calls: the members SPAccess already holds.
    public static class SPAccess14
    {
        /// <summary>From version 14 the service connections are looked up per web application.</summary>
        public static Dictionary<string, string> getAllSSPConnStrings()
        {
            // Passes false to SPAccess unchanged, so the dictionary returned is exactly what
            // SPAccess builds.
            return SPAccess.GetAllSSPConnectionStrings(false);
        }

        public static void LoadWebWorkflowAssociationDetails(SPWeb web, bool includeListWorkflowAssociations, bool includeSubsitesWorkflowAssociations, out List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData, out List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData, out List<string> reusableWorkflowNames, out List<WebsiteWorkflowAssociationMigrationData> websiteMigrationData)
        {
            // Pure delegation: every out list is whatever SPAccess assigns, and the two include
            // flags are passed through untouched.
            SPAccess.LoadWebWorkflowAssociationDetails(web, includeListWorkflowAssociations, includeSubsitesWorkflowAssociations, out OOTB_WorkflowAssociationData, out Designer_WorkflowAssociationData, out reusableWorkflowNames, out websiteMigrationData);
        }

        public static List<WebsiteWorkflowAssociationMigrationData> LoadListAssociationMigrationData(SPWeb web, WorkflowHierarchyLevel level, string subsiteUrl, out List<string> reusableWorkflowNames)
        {
            // Delegates to SPAccess, which fills reusableWorkflowNames alongside the returned
            // list.
            return SPAccess.LoadListAssociationMigrationData(web, level, subsiteUrl, out reusableWorkflowNames);
        }

        public static SPContentType UpdateContentTypePolicy(SPContentType sourceCT, SPContentType targetCT)
        {
            // Returns what SPAccess returns, which may be targetCT or another instance, so callers
            // should use the return value.
            return SPAccess.UpdateContentTypePolicy(sourceCT, targetCT);
        }

        public static bool CanMigrateThreeStateWorkflow(string associationData, SPList list, string listName, string choiceColumnName)
        {
            return SPAccess.CanMigrateThreeStateWorkflow(associationData, list, listName, choiceColumnName);
        }

        public static string IsWorkflowFeatureActive(SPSite site, string templateId)
        {
            // Only the site's URL goes to SPAccess, so site must not be null; the string result
            // comes back from SPAccess unchanged.
            return SPAccess.IsWorkflowFeatureActive(site.Url, templateId);
        }

        public static void UpdateOfflineClientAvailablity(SPWeb web, bool availability)
        {
            // The stored flag is the inverse of availability: passing true clears
            // ExcludeFromOfflineClient.
            web.ExcludeFromOfflineClient = !availability;
            // Without Update() the change stays in this SPWeb object and is never saved.
            web.Update();
        }

        public static void UpdateVisualUpdateSettingss(SPWeb web, int UIVersion, bool UIVersionConf)
        {
            // Both properties are set before a single Update(), so they are saved together.
            web.UIVersion = UIVersion;
            web.UIVersionConfigurationEnabled = UIVersionConf;
            web.Update();
        }

        public static bool IsWebLvlEvent(SPEventReceiverType eventType)
        {
            // Only the six web-scoped receiver types are true; for example WebAdding gives true
            // and ItemAdding or ListAdded give false.
            switch (eventType)
            {
                case SPEventReceiverType.WebAdding:
                case SPEventReceiverType.WebDeleting:
                case SPEventReceiverType.WebMoving:
                case SPEventReceiverType.WebProvisioned:
                case SPEventReceiverType.WebDeleted:
                case SPEventReceiverType.WebMoved:
                    return true;
            }
            return false;
        }

        public static string GetWorkFlowItemName(SPWorkflow wf)
        {
            // Reads the name of the item the workflow runs on; ParentItem must be available for
            // this instance.
            return wf.ParentItem.Name;
        }

        public static SPWorkflowAssociation GetWFAssociations(SPList list, SPWorkflow wf)
        {
            // Looks the association up by the instance's AssociationId, so the association has to
            // belong to this list's collection.
            return list.WorkflowAssociations[wf.AssociationId];
        }

        public static bool Get2010GridPrptySettings(SPList list)
        {
            // Inverts the stored flag: DisableGridEditing false means grid editing is enabled, so
            // true is returned.
            return !list.DisableGridEditing;
        }

        public static List<int> GetUnqueItems(SPList list, List<int> itemids)
        {
            // Ids of the list items that have permissions of their own; the query is deferred and
            // is enumerated again for each Contains call below.
            var unique = list.GetItemsWithUniquePermissions().Select(i => i.Id);
            // Keeps the caller's order and duplicates; for example itemids [5, 2, 5] with unique
            // items {2, 5} gives [5, 2, 5].
            return itemids.Where(unique.Contains).ToList();
        }

        public static void RegsterPolicyEventWebAdding(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            // Set before the Add so the web accepts the receiver change in the current request;
            // the flag is left set afterwards.
            web.AllowUnsafeUpdates = true;
            // Registers a WebAdding receiver from the given assembly and class names; adding it
            // twice registers it twice.
            web.EventReceivers.Add(SPEventReceiverType.WebAdding, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void RegsterPolicyEventWebProvisioned(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            web.AllowUnsafeUpdates = true;
            // Same pattern as the WebAdding registration, but for WebProvisioned.
            web.EventReceivers.Add(SPEventReceiverType.WebProvisioned, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void RegsterPolicyEventListAdded(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            web.AllowUnsafeUpdates = true;
            // Same pattern, for ListAdded.
            web.EventReceivers.Add(SPEventReceiverType.ListAdded, ASSEMBLY_NAME, CLASS_NAME);
        }

        // The event types a policy rule needs its receiver for.
        public static void RegisterPolicyEventss(List<SPEventReceiverType> eventReceivers, PolicyRules rule)
        {
            // Appends to the caller's list without removing duplicates; a rule with no case here
            // adds nothing.
            switch (rule)
            {
                case PolicyRules.InhibitCreatingSubsite:
                case PolicyRules.InhibitCreatingSubsiteForTemplate:
                case PolicyRules.InhibitCreatingSubsiteForDepth:
                    eventReceivers.Add(SPEventReceiverType.WebAdding);
                    break;
                case PolicyRules.InhibitDeletingSubsites:
                    eventReceivers.Add(SPEventReceiverType.WebDeleting);
                    break;
                case PolicyRules.InhibitDeletingItem:
                    eventReceivers.Add(SPEventReceiverType.ItemDeleting);
                    break;
                // These four rules need both ItemAdding and ItemUpdating, so for example
                // InhibitSiteQuota adds two entries.
                case PolicyRules.InhibitSiteQuota:
                case PolicyRules.InhibitCustomContentInsertion:
                case PolicyRules.InhibitItemUploadLimit:
                case PolicyRules.InhibitItemUploadByFileType:
                    eventReceivers.Add(SPEventReceiverType.ItemAdding);
                    eventReceivers.Add(SPEventReceiverType.ItemUpdating);
                    break;
                case PolicyRules.InhibitListCreation:
                    eventReceivers.Add(SPEventReceiverType.ListAdding);
                    break;
                case PolicyRules.InhibitListDeletion:
                    eventReceivers.Add(SPEventReceiverType.ListDeleting);
                    break;
                case PolicyRules.InhibitRoleAssignmentAdding:
                    eventReceivers.Add(SPEventReceiverType.RoleAssignmentAdding);
                    break;
                case PolicyRules.InhibitRoleAssignmentDeleting:
                    eventReceivers.Add(SPEventReceiverType.RoleAssignmentDeleting);
                    break;
                case PolicyRules.InhibitRoleDefinitionAdding:
                    eventReceivers.Add(SPEventReceiverType.RoleDefinitionAdding);
                    break;
                case PolicyRules.InhibitRoleDefinitionDeleting:
                    eventReceivers.Add(SPEventReceiverType.RoleDefinitionDeleting);
                    break;
                case PolicyRules.InhibitRoleDefinitionUpdating:
                    eventReceivers.Add(SPEventReceiverType.RoleDefinitionUpdating);
                    break;
                case PolicyRules.InhibitGroupAdding:
                    eventReceivers.Add(SPEventReceiverType.GroupAdding);
                    break;
                case PolicyRules.InhibitGroupDeleting:
                    eventReceivers.Add(SPEventReceiverType.GroupDeleting);
                    break;
                case PolicyRules.InhibitGroupUpdating:
                    eventReceivers.Add(SPEventReceiverType.GroupUpdating);
                    break;
                case PolicyRules.InhibitGroupUserAdding:
                    eventReceivers.Add(SPEventReceiverType.GroupUserAdding);
                    break;
                case PolicyRules.InhibitGroupUserDeleting:
                    eventReceivers.Add(SPEventReceiverType.GroupUserDeleting);
                    break;
                case PolicyRules.InhibitInheritanceBreaking:
                    eventReceivers.Add(SPEventReceiverType.InheritanceBreaking);
                    break;
                case PolicyRules.InhibitInheritanceResetting:
                    eventReceivers.Add(SPEventReceiverType.InheritanceResetting);
                    break;
                case PolicyRules.ScanItemSensitiveContentAdded:
                    eventReceivers.Add(SPEventReceiverType.ItemAdded);
                    break;
                case PolicyRules.ScanItemSensitiveContentUpdated:
                    eventReceivers.Add(SPEventReceiverType.ItemUpdated);
                    break;
            }
        }

        public static void Set2010ListPropertySettingss(IxcCPList list, ListPropertySettings ListPropertySettings)
        {
            // Copies the list's values into the settings object, so that object is the output of
            // this method.
            ListPropertySettings.ValidationFormula = list.ValidationFormula;
            ListPropertySettings.ValidationMessage = list.ValidationMessage;
            // Offline availability and form dialogs are stored negated on the list, so both are
            // inverted here.
            ListPropertySettings.OfflineClientAvailable = !list.ExcludeFromOfflineClient;
            ListPropertySettings.LaunchFormDialogs = !list.NavigateForFormsPages;
            // The grid setting goes through VersionCompatible instead of being read directly from
            // the list.
            ListPropertySettings.EnableGridEditing = VersionCompatible.Get2010GridPropertySettings(list);
        }

        public static void Set2010FormDialogSettings(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // LaunchFormDialogs must have a value, because .Value throws when it is null; the list
            // stores the opposite flag.
            list.NavigateForFormsPages = !ListPropertySettings.LaunchFormDialogs.Value;
            // The audit record shows the requested value, not the negated flag that was stored.
            op.WriteLogAndTaskAuditRecord(list, string.Format("Launch forms in a dialog on {0} list or document library: {1}", list.Title, ListPropertySettings.LaunchFormDialogs.Value));
        }

        public static void Set2010DataSheetEditSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // EnableGridEditing must have a value; DisableGridEditing is set to its inverse. The
            // list's Update() is not called here.
            list.DisableGridEditing = !ListPropertySettings.EnableGridEditing.Value;
            op.WriteLogAndTaskAuditRecord(list, string.Format("Datasheet editing on {0} list or document library: {1}", list.Title, ListPropertySettings.EnableGridEditing.Value));
        }

        public static void Set2010OfflineClientSettings(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // OfflineClientAvailable must have a value; ExcludeFromOfflineClient is set to its
            // inverse.
            list.ExcludeFromOfflineClient = !ListPropertySettings.OfflineClientAvailable.Value;
            op.WriteLogAndTaskAuditRecord(list, string.Format("Offline client availability on {0} list or document library: {1}", list.Title, ListPropertySettings.OfflineClientAvailable.Value));
        }

        public static void Set2010ValidatnListProperties(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // Wraps the SPList in a CPList so the IxcCPList-based implementation in
            // VersionCompatible can handle it.
            VersionCompatible.Set2010ValidationListProperties(new CPList(list), ListPropertySettings, op);
        }

        public static void Set2010ColumnDefaultLstProperties(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // Same wrapping, for column default values.
            VersionCompatible.Set2010ColumnDefaultListProperties(new CPList(list), ListPropertySettings, op);
        }

        public static void Set2010EnterpriseKeywordSetting(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            // Same wrapping, for the enterprise keywords setting.
            VersionCompatible.Set2010EnterpriseKeywordsSetting(new CPList(list), ListPropertySettings, op);
        }

        // Gives each list item with permissions of its own back its parent's permissions; returns how many.
        public static int RestoreInheritanceOfUniqueListItemss(PermissionsInheritanceOperation inheritanceOperation, SPList list)
        {
            int count = 0;
            // SPListItemInfo carries only the id, so each full item is fetched with GetItemById
            // before it is reset.
            foreach (SPListItemInfo info in list.GetItemsWithUniquePermissions())
            {
                // ResetRoleInheritance drops the item's own permissions and gives it its parent's.
                list.GetItemById(info.Id).ResetRoleInheritance();
                count++;
            }
            // One per item reset; for example three items with unique permissions give 3.
            return count;
        }

        // A server object model list gives no item collection of its own (CPList), so its SPList is asked.
        public static int RestoreInheritanceOfUniqueListItemss(PermissionsInheritanceOperation inheritanceOperation, IxcCPList list)
        {
            // Server-side lists take the SPList path above; every other IxcCPList is reset through
            // its own item collection below.
            if (list is CPList)
                return RestoreInheritanceOfUniqueListItemss(inheritanceOperation, ((CPList)list).GetList());
            int count = 0;
            foreach (IxcCPListItem item in list.GetItemsWithUniquePermissions())
            {
                item.ResetRoleInheritance();
                count++;
            }
            return count;
        }

        public static UserProfileManager GetProfileMgrInstance(SPSite site)
        {
            // Builds a profile manager over the service context of the site; this throws when that
            // context cannot provide one.
            return new UserProfileManager(SPServiceContext.GetContext(site));
        }

        // Null when the site has no profile service; the reason goes to errors.
        public static UserProfileManager GetProfileMgrInstance(SPSite site, List<string> errors)
        {
            try
            {
                return GetProfileMgrInstance(site);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; errors must not be null.
                errors.Add(ex.Message);
                return null;
            }
        }

        public static bool SitesAreUsingSameTermmStore(string SourceSiteUrl, string TargetSiteUrl)
        {
            // Both site collections are opened only for the comparison and are disposed at the end
            // of the using block.
            using (SPSite source = new SPSite(SourceSiteUrl))
            using (SPSite target = new SPSite(TargetSiteUrl))
            {
                // The two sites count as the same when the default term stores of their taxonomy
                // sessions have equal ids.
                return new TaxonomySession(source).DefaultSiteCollectionTermStore.Id == new TaxonomySession(target).DefaultSiteCollectionTermStore.Id;
            }
        }

        public static string GetTermLabell(object term)
        {
            // term must be a Term; any other object throws an InvalidCastException.
            return ((Term)term).Name;
        }

        // The term with the id, looked up in the term store of the current site.
        public static object GetTermm(Guid termGuid)
        {
            // Needs a SharePoint request context, because SPContext.Current is null outside one.
            return new TaxonomySession(SPContext.Current.Site).GetTerm(termGuid);
        }

        // Adds the ids of every term below the term, at any depth.
        public static void GetAllChildrn(object term, List<string> children)
        {
            // Depth-first, each parent before its children; for example A with children B (which
            // has child C) and D appends B, C, D.
            foreach (Term child in ((Term)term).Terms)
            {
                // Appends to the caller's list without clearing it or removing repeated ids.
                children.Add(child.Id.ToString());
                GetAllChildrn(child, children);
            }
        }

        public static void GetAllChildrn(Guid termGuid, List<string> children)
        {
            // Resolves the term through GetTermm first, so the same request-context requirement
            // applies.
            GetAllChildrn(GetTermm(termGuid), children);
        }

        // Each service application of the farm by name, with the address of its manage page
        // below central administration ("@" where it has none).
        public static Dictionary<string, string> GetServiceAppNodes(SPFarm farm)
        {
            Dictionary<string, string> nodes = new Dictionary<string, string>();
            foreach (SPService service in farm.Services)
            {
                foreach (SPServiceApplication app in service.Applications)
                {
                    // When two applications share a display name, the first one found keeps the
                    // entry.
                    if (nodes.ContainsKey(app.DisplayName))
                        continue;
                    // The leading slash is stripped, so a manage link of "/_admin/x.aspx" is
                    // stored as "_admin/x.aspx".
                    nodes.Add(app.DisplayName, app.ManageLink == null ? "@" : app.ManageLink.Url.TrimStart('/'));
                }
            }
            return nodes;
        }

        // The service applications with an instance on the server.
        public static List<SPServiceApplication> GetServiceApplications(SPFarm myFarm, SPServer myServer)
        {
            // An application is included when any of its service instances runs on myServer,
            // compared by reference through ==.
            return myFarm.Services.Cast<SPService>()
                .SelectMany(service => service.Applications.Cast<SPServiceApplication>())
                .Where(app => app.ServiceInstances.Any(inst => inst.Server == myServer))
                .ToList();
        }

        // Calls the Add overload of the site collections found by GetCreatingSiteColParamTypes:
        // version 15 takes the compatibility level after the locale.
        public static object CreateNewSCInSelectedDB(MethodInfo mInfo, SPWebApplication DestionationWebApp,
            SPContentDatabase db, string DestionationSiteFullURL, string SourceTitle,
            UInt32 SourceSiteLCID, string siteTemp, string ADDestinationUserName, bool HostHeaderIsSiteName, Int32 compatibilityLevel)
        {
            // The first six arguments come before the optional compatibility level; the empty
            // string fills the fifth slot.
            List<object> args = new List<object> { db, null, DestionationSiteFullURL, SourceTitle, "", SourceSiteLCID };
            // With the level included the array has 17 arguments, and 16 without it, matching the
            // overload that mInfo must describe.
            if (CoreSPCompatible.VersionNumber == SPVersion.SPV15)
                args.Add(compatibilityLevel);
            // ADDestinationUserName fills two consecutive parameters; HostHeaderIsSiteName is
            // last.
            args.AddRange(new object[] { siteTemp, ADDestinationUserName, ADDestinationUserName, "", null, null, null, null, null, HostHeaderIsSiteName });
            // Invokes the reflected method on the web application's site collection; its return
            // value is passed back as object.
            return mInfo.Invoke(DestionationWebApp.Sites, args.ToArray());
        }

        // The workflow status page of the instance, under the web of its item.
        public static string GetWorkflowStatusURL(SPWorkflow wf)
        {
            // TrimEnd keeps a single slash before _layouts; the "B" format writes each guid in
            // braces, as {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
            return string.Format("{0}/_layouts/WrkStat.aspx?List={1}&WorkflowInstanceID={2}",
                wf.ParentItem.Web.Url.TrimEnd('/'), wf.ListId.ToString("B"), wf.InstanceId.ToString("B"));
        }

        /// <summary>
        /// Internal names of the rating columns; ratings count as enabled only when both columns
        /// exist.
        /// </summary>
        private const string AverageRatingField = "AverageRating";
        private const string RatingCountField = "RatingCount";
        /// <summary>
        /// Internal name of the enterprise keywords column.
        /// </summary>
        private const string KeywordsField = "TaxKeyword";
        /// <summary>
        /// Root-folder property keys under which the serialized retention policy and its
        /// description are stored.
        /// </summary>
        private const string RetentionPolicyProperty = "belvovan_retention_policy";
        private const string RetentionPolicyDescriptionProperty = "belvovan_retention_policy_description";

        // The settings of the server editions: ratings, enterprise keywords and the retention policy.
        public static void Set2010LstPropertySettings_NonFoundation(IxcCPList list, ListPropertySettings ListPropertySettings)
        {
            // Lists that are not CPLists leave the settings object untouched.
            CPList cpList = list as CPList;
            if (cpList == null)
                return;
            SPList spList = cpList.GetList();
            // Both columns are required; for example a list with AverageRating but no RatingCount
            // reads as false.
            ListPropertySettings.EnableRatings = spList.Fields.ContainsField(AverageRatingField) && spList.Fields.ContainsField(RatingCountField);
            ListPropertySettings.EnableEnterpriseKeywords = spList.Fields.ContainsField(KeywordsField);
            // A missing or non-string property reads as null through the as cast.
            ListPropertySettings.SerializedRetentionPolicy = spList.RootFolder.Properties[RetentionPolicyProperty] as string;
            ListPropertySettings.RetentionPolicyDescription = spList.RootFolder.Properties[RetentionPolicyDescriptionProperty] as string;
        }

        // Ratings are on when the list has the average rating and rating count columns.
        public static void Set2010RatingSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            CPList cpList = list as CPList;
            if (cpList == null)
                return;
            SPList spList = cpList.GetList();
            // EnableRatings must have a value. Each column is then added or deleted only as
            // needed, so running this again changes nothing.
            bool enable = ListPropertySettings.EnableRatings.Value;
            foreach (string field in new[] { AverageRatingField, RatingCountField })
            {
                // For example, enabling ratings when only AverageRating exists adds just
                // RatingCount, as a Number column that is not required.
                if (enable && !spList.Fields.ContainsField(field))
                    spList.Fields.Add(field, SPFieldType.Number, false);
                else if (!enable && spList.Fields.ContainsField(field))
                    spList.Fields.Delete(field);
            }
            // A single list Update() after the loop saves the column changes.
            spList.Update();
            op.WriteLogAndTaskAuditRecord(list, string.Format("Ratings on {0} list or document library: {1}", list.Title, enable));
        }

        public static void SetListRetentionPolcy(SPList list, string serializedRetentionPolicy, string retentionPolicyDescription, SetListPropertiesOperation op)
        {
            // Wraps the SPList in a CPList and passes null workflow settings.
            SetListRetentionPolicy(new CPList(list), serializedRetentionPolicy, retentionPolicyDescription, null, op);
        }

        // Keeps the policy of the list on its root folder.
        public static void SetListRetentionPolicy(IxcCPList spList, string serializedRetentionPolicy, string retentionPolicyDescription,
            WorkflowMigrationSettings workflowMigrationSettings, SetListPropertiesOperation op)
        {
            CPList cpList = spList as CPList;
            // Non-CPLists are skipped, and no audit record is written for them.
            if (cpList == null)
                return;
            SPFolder root = cpList.GetList().RootFolder;
            root.Properties[RetentionPolicyProperty] = serializedRetentionPolicy;
            root.Properties[RetentionPolicyDescriptionProperty] = retentionPolicyDescription;
            // The folder's Update() saves both properties; without it they stay only in memory.
            root.Update();
            // The audit record shows the description, not the serialized policy.
            op.WriteLogAndTaskAuditRecord(spList, string.Format("Retention policy on {0} list or document library: {1}", spList.Title, retentionPolicyDescription));
        }

        // Gives the target web the theme of the source web; returns the theme.
        public static string SetSiteThemee(SPWeb targetWeb, string sourceSiteGuid, string sourceWebGuid)
        {
            // Both ids are parsed with new Guid(string), which throws FormatException for text
            // that is not a guid.
            using (SPSite sourceSite = new SPSite(new Guid(sourceSiteGuid)))
            using (SPWeb sourceWeb = sourceSite.OpenWeb(new Guid(sourceWebGuid)))
            {
                string theme = sourceWeb.Theme;
                // The source site and web are disposed at the end of the using block; targetWeb
                // belongs to the caller and stays open.
                targetWeb.ApplyTheme(theme);
                return theme;
            }
        }

        public static void AddToQuickLaunchSitess(SPWeb Web, SPNavigationNode siteNode)
        {
            // Uses the parent web's quick launch, so Web must have a parent; a root web's
            // ParentWeb is null.
            SPNavigationNodeCollection quickLaunch = Web.ParentWeb.Navigation.QuickLaunch;
            // Matches the title exactly and takes the first match, so a second "Sites" heading is
            // never used.
            SPNavigationNode sites = quickLaunch.Cast<SPNavigationNode>().FirstOrDefault(n => n.Title == "Sites");
            if (sites == null)
            {
                // When no heading exists, a "Sites" node with an empty URL is added at the end of
                // the quick launch.
                sites = new SPNavigationNode("Sites", "");
                quickLaunch.AddAsLast(sites);
            }
            // Each call appends siteNode as the last child, with no check for a node already
            // listed there.
            sites.Children.AddAsLast(siteNode);
        }

        public static string PeoplePickerEntityTyp(CPUserEntity ent)
        {
            // A null entity type becomes an empty string, so callers never get null.
            return ent.EntityType ?? string.Empty;
        }

        public static string[] GetSiteContainerParam(SPSiteContainer c)
        {
            // Fixed order: site name, site URL, then the site id as text.
            return new string[] { c.SiteName, c.Site.Url, c.Site.ID.ToString() };
        }

        // Custom properties: the taxonomy columns of the "Custom Properties" list of the
        // configuration site; each web has an item there (its id as title) holding its values.
        private const string CustomPropertiesList = "Custom Properties";

        private static SPList GetCustomPropertiesList()
        {
            // TryGetList returns null when the configuration site has no such list, and callers
            // treat that as no properties.
            return SPAccessC.GetCPConfigurationRootSite().Lists.TryGetList(CustomPropertiesList);
        }

        private static SPListItem GetCustomPropertiesItem(SPList list, Guid webGuid, bool create)
        {
            // The item title is the web id in the default guid text format, so a title written in
            // another format does not match.
            string key = webGuid.ToString();
            // Scans every item in the list and takes the first whose title matches.
            SPListItem item = list.Items.Cast<SPListItem>().FirstOrDefault(i => i.Title == key);
            if (item == null && create)
            {
                // A new item is only created in memory here; it is saved when the caller calls
                // Update(), as SetCustomProp does.
                item = list.Items.Add();
                item["Title"] = key;
            }
            return item;
        }

        // Every custom property; with a web, each with the values that web holds.
        public static List<CustomPropertiesData> GetCustomProps(Guid farmGuid, Guid webGuid, Guid siteGuid)
        {
            List<CustomPropertiesData> properties = new List<CustomPropertiesData>();
            SPList list = GetCustomPropertiesList();
            if (list == null)
                return properties;
            // Guid.Empty means no web, so every property comes back with an empty selection; a web
            // with no item behaves the same.
            SPListItem item = webGuid == Guid.Empty ? null : GetCustomPropertiesItem(list, webGuid, false);
            // Only taxonomy columns of the list count as custom properties; other columns are
            // ignored.
            foreach (TaxonomyField field in list.Fields.OfType<TaxonomyField>())
            {
                CustomPropertiesData data = new CustomPropertiesData(field.Title, field.InternalName, field.SspId, field.TermSetId);
                // The web's stored column value is turned into term ids through ConvrtToLst.
                data.SelectedValues = item == null ? new List<Guid>() : ConvrtToLst(item[field.InternalName]);
                properties.Add(data);
            }
            return properties;
        }

        // Writes the values of the web; returns "property: labels" for each property set.
        public static List<string> SetCustomProp(Guid farmGuid, Guid webGuid, Guid siteGuid, List<CustomPropertiesData> properties)
        {
            List<string> results = new List<string>();
            SPList list = GetCustomPropertiesList();
            // Returns an empty list, without creating an item, when the list is missing or
            // properties is null.
            if (list == null || properties == null)
                return results;
            // Creates the web's item when it is missing, so writing values also registers the web.
            SPListItem item = GetCustomPropertiesItem(list, webGuid, true);
            TaxonomySession session = new TaxonomySession(list.ParentWeb.Site);
            foreach (CustomPropertiesData property in properties)
            {
                // Properties are matched to columns by internal name; a property with no matching
                // taxonomy column is skipped and not reported.
                TaxonomyField field = list.Fields.OfType<TaxonomyField>().FirstOrDefault(f => f.InternalName == property.ColumnInternalName);
                if (field == null)
                    continue;
                TaxonomyFieldValueCollection values = new TaxonomyFieldValueCollection(field);
                // A null selection writes an empty value and clears the column for this web.
                foreach (Guid termGuid in property.SelectedValues ?? new List<Guid>())
                {
                    Term term = session.GetTerm(termGuid);
                    // Term ids not found in the session's term store are dropped without a
                    // message.
                    if (term == null)
                        continue;
                    TaxonomyFieldValue value = new TaxonomyFieldValue(field);
                    // The value is filled from the term's name and id joined by the taxonomy label
                    // delimiter.
                    value.PopulateFromLabelGuidPair(term.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + term.Id);
                    values.Add(value);
                }
                field.SetFieldValue(item, values);
                // Lists only the labels actually written, for example "Region: North, South".
                results.Add(property.PropertyName + ": " + string.Join(", ", values.Select(v => v.Label)));
            }
            // One Update() saves all columns together with a newly created item.
            item.Update();
            return results;
        }

        // The property names with the labels of their selected terms.
        public static Dictionary<string, string> GetCustomPropLabels(List<CustomPropertiesData> properties)
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // Terms are looked up through the configuration root site's taxonomy session.
            TaxonomySession session = new TaxonomySession(SPAccessC.GetCPConfigurationRootSite().Site);
            foreach (CustomPropertiesData property in properties)
            {
                // Properties with no selection get no entry, and when a name repeats only its
                // first entry with a selection is used.
                if (property.SelectedValues == null || property.SelectedValues.Count == 0 || labels.ContainsKey(property.PropertyName))
                    continue;
                // Missing terms are dropped; for example two selected ids, of which only one still
                // exists, give just that term's name.
                labels.Add(property.PropertyName, string.Join(", ", property.SelectedValues
                    .Select(g => session.GetTerm(g)).Where(t => t != null).Select(t => t.Name)));
            }
            return labels;
        }

        // The term ids of a taxonomy column value (one value, several, or their text form).
        public static List<Guid> ConvrtToLst(object g)
        {
            List<Guid> ids = new List<Guid>();
            // A null column value gives an empty list.
            if (g == null)
                return ids;
            TaxonomyFieldValueCollection values = g as TaxonomyFieldValueCollection;
            if (values == null)
            {
                TaxonomyFieldValue value = g as TaxonomyFieldValue;
                // A single value is wrapped in a collection without a field; any other object is
                // parsed from its text form.
                values = value != null ? new TaxonomyFieldValueCollection((SPField)null) { value } : new TaxonomyFieldValueCollection(g.ToString());
            }
            foreach (TaxonomyFieldValue value in values)
            {
                Guid id;
                // Entries whose TermGuid is not a valid guid are skipped instead of throwing.
                if (Guid.TryParse(value.TermGuid, out id))
                    ids.Add(id);
            }
            return ids;
        }
    }
}
