using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Workflow;

namespace galsaRio.Logic
{
    // The SharePoint 2010 code path that VersionCompatible calls: the members SPAccess already holds.
    public static class SPAccess14
    {
        public static Dictionary<string, string> getAllSSPConnStrings()
        {
            return SPAccess.GetAllSSPConnectionStrings();
        }

        public static void LoadWebWorkflowAssociationDetails(SPWeb web, bool includeListWorkflowAssociations, bool includeSubsitesWorkflowAssociations, out List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData, out List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData, out List<string> reusableWorkflowNames, out List<WebsiteWorkflowAssociationMigrationData> websiteMigrationData)
        {
            SPAccess.LoadWebWorkflowAssociationDetails(web, includeListWorkflowAssociations, includeSubsitesWorkflowAssociations, out OOTB_WorkflowAssociationData, out Designer_WorkflowAssociationData, out reusableWorkflowNames, out websiteMigrationData);
        }

        public static List<WebsiteWorkflowAssociationMigrationData> LoadListAssociationMigrationData(SPWeb web, WorkflowHierarchyLevel level, string subsiteUrl, out List<string> reusableWorkflowNames)
        {
            return SPAccess.LoadListAssociationMigrationData(web, level, subsiteUrl, out reusableWorkflowNames);
        }

        public static SPContentType UpdateContentTypePolicy(SPContentType sourceCT, SPContentType targetCT)
        {
            return SPAccess.UpdateContentTypePolicy(sourceCT, targetCT);
        }

        public static bool CanMigrateThreeStateWorkflow(string associationData, SPList list, string listName, string choiceColumnName)
        {
            return SPAccess.CanMigrateThreeStateWorkflow(associationData, list, listName, choiceColumnName);
        }

        public static string IsWorkflowFeatureActive(SPSite site, string templateId)
        {
            return SPAccess.IsWorkflowFeatureActive(site.Url, templateId);
        }

        public static void UpdateOfflineClientAvailablity(SPWeb web, bool availability)
        {
            web.ExcludeFromOfflineClient = !availability;
            web.Update();
        }

        public static void UpdateVisualUpdateSettingss(SPWeb web, int UIVersion, bool UIVersionConf)
        {
            web.UIVersion = UIVersion;
            web.UIVersionConfigurationEnabled = UIVersionConf;
            web.Update();
        }

        public static bool IsWebLvlEvent(SPEventReceiverType eventType)
        {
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
            return wf.ParentItem.Name;
        }

        public static SPWorkflowAssociation GetWFAssociations(SPList list, SPWorkflow wf)
        {
            return list.WorkflowAssociations[wf.AssociationId];
        }

        public static bool Get2010GridPrptySettings(SPList list)
        {
            return !list.DisableGridEditing;
        }

        public static List<int> GetUnqueItems(SPList list, List<int> itemids)
        {
            var unique = list.GetItemsWithUniquePermissions().Select(i => i.Id);
            return itemids.Where(unique.Contains).ToList();
        }

        public static void RegsterPolicyEventWebAdding(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            web.AllowUnsafeUpdates = true;
            web.EventReceivers.Add(SPEventReceiverType.WebAdding, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void RegsterPolicyEventWebProvisioned(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            web.AllowUnsafeUpdates = true;
            web.EventReceivers.Add(SPEventReceiverType.WebProvisioned, ASSEMBLY_NAME, CLASS_NAME);
        }

        public static void RegsterPolicyEventListAdded(SPWeb web, string ASSEMBLY_NAME, string CLASS_NAME)
        {
            web.AllowUnsafeUpdates = true;
            web.EventReceivers.Add(SPEventReceiverType.ListAdded, ASSEMBLY_NAME, CLASS_NAME);
        }

        // The event types a policy rule needs its receiver for.
        public static void RegisterPolicyEventss(List<SPEventReceiverType> eventReceivers, PolicyRules rule)
        {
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
            ListPropertySettings.ValidationFormula = list.ValidationFormula;
            ListPropertySettings.ValidationMessage = list.ValidationMessage;
            ListPropertySettings.OfflineClientAvailable = !list.ExcludeFromOfflineClient;
            ListPropertySettings.LaunchFormDialogs = !list.NavigateForFormsPages;
            ListPropertySettings.EnableGridEditing = VersionCompatible.Get2010GridPropertySettings(list);
        }

        public static void Set2010FormDialogSettings(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            list.NavigateForFormsPages = !ListPropertySettings.LaunchFormDialogs.Value;
            op.WriteLogAndTaskAuditRecord(list, string.Format("Launch forms in a dialog on {0} list or document library: {1}", list.Title, ListPropertySettings.LaunchFormDialogs.Value));
        }

        public static void Set2010DataSheetEditSetting(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            list.DisableGridEditing = !ListPropertySettings.EnableGridEditing.Value;
            op.WriteLogAndTaskAuditRecord(list, string.Format("Datasheet editing on {0} list or document library: {1}", list.Title, ListPropertySettings.EnableGridEditing.Value));
        }

        public static void Set2010OfflineClientSettings(IxcCPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            list.ExcludeFromOfflineClient = !ListPropertySettings.OfflineClientAvailable.Value;
            op.WriteLogAndTaskAuditRecord(list, string.Format("Offline client availability on {0} list or document library: {1}", list.Title, ListPropertySettings.OfflineClientAvailable.Value));
        }

        public static void Set2010ValidatnListProperties(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            VersionCompatible.Set2010ValidationListProperties((IxcCPList)new CPList(list), ListPropertySettings, op);
        }

        public static void Set2010ColumnDefaultLstProperties(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            VersionCompatible.Set2010ColumnDefaultListProperties((IxcCPList)new CPList(list), ListPropertySettings, op);
        }

        public static void Set2010EnterpriseKeywordSetting(SPList list, ListPropertySettings ListPropertySettings, SetListPropertiesOperation op)
        {
            VersionCompatible.Set2010EnterpriseKeywordsSetting((IxcCPList)new CPList(list), ListPropertySettings, op);
        }

        // Gives each list item with permissions of its own back its parent's permissions; returns how many.
        public static int RestoreInheritanceOfUniqueListItemss(PermissionsInheritanceOperation inheritanceOperation, SPList list)
        {
            int count = 0;
            foreach (SPListItemInfo info in list.GetItemsWithUniquePermissions())
            {
                list.GetItemById(info.Id).ResetRoleInheritance();
                count++;
            }
            return count;
        }

        public static int RestoreInheritanceOfUniqueListItemss(PermissionsInheritanceOperation inheritanceOperation, IxcCPList list)
        {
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
                errors.Add(ex.Message);
                return null;
            }
        }

        public static bool SitesAreUsingSameTermmStore(string SourceSiteUrl, string TargetSiteUrl)
        {
            using (SPSite source = new SPSite(SourceSiteUrl))
            using (SPSite target = new SPSite(TargetSiteUrl))
            {
                return new TaxonomySession(source).DefaultSiteCollectionTermStore.Id == new TaxonomySession(target).DefaultSiteCollectionTermStore.Id;
            }
        }

        public static string GetTermLabell(object term)
        {
            return ((Term)term).Name;
        }

        // The term with the id, looked up in the term store of the current site.
        public static object GetTermm(Guid termGuid)
        {
            return new TaxonomySession(SPContext.Current.Site).GetTerm(termGuid);
        }

        // Adds the ids of every term below the term, at any depth.
        public static void GetAllChildrn(object term, List<string> children)
        {
            foreach (Term child in ((Term)term).Terms)
            {
                children.Add(child.Id.ToString());
                GetAllChildrn(child, children);
            }
        }

        public static void GetAllChildrn(Guid termGuid, List<string> children)
        {
            GetAllChildrn(GetTermm(termGuid), children);
        }
    }
}
