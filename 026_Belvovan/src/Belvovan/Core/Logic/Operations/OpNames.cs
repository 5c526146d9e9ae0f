/*
 * Maps operation names to the classes that implement them. A static constructor fills one shared
 * dictionary on first use of OpNames, first with fixed upper-case names and then through a
 * version-specific call. GetOperationType upper-cases the name a caller passes and returns the
 * matching Type, or throws if there is none. Callers get only a Type, since nothing here creates
 * an instance. Several names share one class, so the class alone does not show which name selected
 * it.
 */
using System;
using System.Collections.Generic;
using Belvovan.Core.Logic.Operations.Analysis;

namespace Belvovan.Core.Logic.Operations
{
    public static class OpNames
    {
        /// <summary>
        /// Every caller in the process shares this dictionary, and any code in the assembly can
        /// read it. The field is not readonly, so it can be reassigned. It uses the default
        /// case-sensitive string comparer, which is why lookups upper-case their input.
        /// </summary>
        internal static Dictionary<string, Type> OperationClasses;

        /// <summary>
        /// The CLR runs this once, before the first access to any static member, and other threads
        /// wait until it finishes. An exception here, such as a duplicate key from Add, surfaces as
        /// a TypeInitializationException, and every later use of OpNames throws the same way.
        /// </summary>
        static OpNames()
        {
            OperationClasses = new Dictionary<string, Type>();
            // The dictionary must exist before this call, because PopulateDictionaries adds to it
            // directly.
            PopulateDictionaries();
        }

        /// <summary>
        /// Resolves a name without regard to case by upper-casing it with the current culture and
        /// matching exact keys. For example, "auditLog" becomes "AUDITLOG" and returns
        /// AuditLogOperation. A null name throws NullReferenceException from ToUpper. An unknown
        /// name throws ControlPointException, and the message quotes the name as the caller gave
        /// it.
        /// </summary>
        public static Type GetOperationType(string sOperationName)
        {
            // ContainsKey and the indexer each do their own lookup, and the name is upper-cased
            // twice. Both conversions give the same string, so the key that was checked is the key
            // that is read.
            if (OperationClasses.ContainsKey(sOperationName.ToUpper()))
                return OperationClasses[sOperationName.ToUpper()];
            else
                throw new Belvovan.CommonCore.ControlPointException(string.Format("The operation type {0} does not have a corresponding type stored", sOperationName));
        }

        /// <summary>
        /// Each name is registered with Dictionary.Add, which throws ArgumentException if the key
        /// is already present. A new name must therefore not repeat an existing one, even when it
        /// maps to a class already listed. Literal keys are written in upper case because
        /// GetOperationType upper-cases every name it looks up, so a key with a lower-case letter
        /// could never be returned.
        /// </summary>
        private static void PopulateDictionaries()
        {
            #region PopulateDictionaries

            OperationClasses.Add("ACTIVITYBYPROFILE", typeof(ActivityByProfileOperation));
            OperationClasses.Add("ACTIVITYBYPOST", typeof(ActivityByPostOperation));
            // This key comes from a shared constant rather than a literal. GetOperationType finds
            // it only if the constant's value is already upper case.
            OperationClasses.Add(Belvovan.CommonCore.OpNamesC.SCMRESULT, typeof(SCMResultOperations));
            OperationClasses.Add("ACTIVITYBYDOC", typeof(ActivityByDocOperation));
            OperationClasses.Add("ACTIVITYBYUSER", typeof(ActivityByUserOperation));
            OperationClasses.Add("AUTOADDUSERSTOCP", typeof(AutoAddUsersToCPOperation));
            OperationClasses.Add("ASSOCIATEWORKFLOWS", typeof(AssociationWorkflowsOperation));
            OperationClasses.Add("ACTIVITYBYUSER_MOSTLEASTUSAGE", typeof(ActivityByUser_MostLeastUsageOperation));
            OperationClasses.Add("ADDUSER", typeof(AddUsersOperation));
            OperationClasses.Add("AUDITLOG", typeof(AuditLogOperation));
            OperationClasses.Add("BROKENLINKS", typeof(BrokenLinksOperation));
            OperationClasses.Add("CDBSTORAGE", typeof(ContentDBStorageOperation));
            OperationClasses.Add("CHANGELOG", typeof(ChangeLogOperation));
            OperationClasses.Add("CHANGESPALERT", typeof(UpdateSPAlertOperation));
            OperationClasses.Add("CHECKEDOUTDOC", typeof(CheckedOutDocOperation));
            OperationClasses.Add("CONTENTTYPES", typeof(ContentTypesOperation));
            OperationClasses.Add("ADDUSERS2GROUP", typeof(AddUsersToGroupOperation));
            OperationClasses.Add("ADDUSERS2GROUPCLEAN", typeof(AddUsersToGroupCleanUp));
            OperationClasses.Add("DELETEAUDITLOGS", typeof(DeleteAuditLogsOperation));
            OperationClasses.Add("DELETELISTS", typeof(DeleteListsOperation));
            OperationClasses.Add("DELETESITE", typeof(DeleteSiteOperation));
            OperationClasses.Add("DELETEUSER", typeof(DeleteUsersOperation));
            OperationClasses.Add("DELETEGROUPS", typeof(DeleteGroupsOperation));
            OperationClasses.Add("DELETESPALERTS", typeof(DeleteSPAlertOperation));
            // Two names can point to one class, as DELETEUSER and DELETEWAPUSERS do here, and both
            // return the same Type.
            OperationClasses.Add("DELETEWAPUSERS", typeof(DeleteUsersOperation));
            OperationClasses.Add("DISCOVERY", typeof(DiscoveryOperation));
            OperationClasses.Add("DUPLICATESITEPERMISSIONS", typeof(DuplicateSitePermissionsOperation));
            OperationClasses.Add("DUPLICATEPERMLEVELS", typeof(DuplicatePermLevelsOperation));
            OperationClasses.Add("COPYUSER", typeof(DuplicateUsersOperation));
            OperationClasses.Add("FILETYPESTORAGE", typeof(FileTypeStorageOperation));
            OperationClasses.Add("GETSPALERTS", typeof(GetSPAlertsOperation));
            OperationClasses.Add("GETTOPSITES", typeof(GetTopSitesOperation));
            OperationClasses.Add("GETFILES", typeof(GetFilesOperation));
            OperationClasses.Add("GETTASKTYPES", typeof(GetTaskTypesOperation));
            OperationClasses.Add("GETTASKUSERS", typeof(GetTaskTypesOperation));
            OperationClasses.Add("FARMHIERARCHY", typeof(FarmHierarchyOperation));
            OperationClasses.Add("FARMSOLUTIONS", typeof(FarmSolutionsOperation));
            OperationClasses.Add("FARMUSERCOUNT", typeof(Belvovan.Core.Logic.Operations.Actions.GetFarmUserCountOperation));
            OperationClasses.Add(" GRANTACCESSRIGHTS", typeof(Belvovan.Core.Logic.Operations.Actions.GrantAccessRightsOperation));
            OperationClasses.Add("LISTPROPERTIESREPORT", typeof(ListPropertiesReportOperation));
            OperationClasses.Add("LISTSTORAGE", typeof(ListStorageOperation));
            OperationClasses.Add("BACKUPPERMISSIONS", typeof(PermissionBackupOperation));
            OperationClasses.Add("RECBIN", typeof(RecycleBinOperation));
            OperationClasses.Add("SANDBOXEDSOLUTIONS", typeof(SandboxedSolutionsOperation));
            OperationClasses.Add("SERVERS", typeof(ServersOperation));
            OperationClasses.Add("SITEACTIVITY", typeof(SiteActivityOperation));
            OperationClasses.Add("SITEACTIVITYDTL", typeof(SiteActivityDtlOperation));
            OperationClasses.Add("SETAUDIT", typeof(SetAuditOperation));
            OperationClasses.Add("SETLISTPROPERTIES", typeof(SetListPropertiesOperation));
            OperationClasses.Add("SUBMITPII", typeof(PersonallyIdentifiableInfoOperation));
            OperationClasses.Add("DUPLICATELISTPROPERTIES", typeof(SetListPropertiesOperation));
            OperationClasses.Add("SETCOLLECTION", typeof(SetSiteCollectionPropertiesOperation));
            OperationClasses.Add("SETSITE", typeof(SetSitePropertiesOperation));
            OperationClasses.Add("DUPLICATESITE", typeof(SetSitePropertiesOperation));
            // ToUpper stores "SITEFEATURES", so the mixed-case spelling in the source still yields
            // an upper-case key. SiteFeatures and WebFeatures both resolve to
            // SetFeaturesOperation.
            OperationClasses.Add("SiteFeatures".ToUpper(), typeof(SetFeaturesOperation));
            OperationClasses.Add("SETSPALERTS".ToUpper(), typeof(SetSPAlertOperation));
            OperationClasses.Add("WebFeatures".ToUpper(), typeof(SetFeaturesOperation));
            OperationClasses.Add("SITESTORAGE", typeof(SiteStorageOperation));
            OperationClasses.Add("SITESTORAGEDTL", typeof(SiteStorageDTLOperation));
            OperationClasses.Add("SITECOLLECTIONAUDIT", typeof(SiteCollectionAuditOperation));
            OperationClasses.Add("SITECOLLECTIONSUMMARY", typeof(SiteCollectionSummaryOperation));
            OperationClasses.Add("SITESUMMARY", typeof(SiteSummaryOperation));
            OperationClasses.Add("SITESTORAGETREND", typeof(SiteStorageTrendOperation));
            OperationClasses.Add("SUMMARYWAP", typeof(SummaryWapOperation));
            OperationClasses.Add("SYNCHRONIZEGROUPS", typeof(SynchronizeGroupsOperation));
            OperationClasses.Add("SHAREDWITHDOCUMENTS", typeof(SharedWithDocumentsOperation));
            OperationClasses.Add("SHAREDWITHMEDOCUMENTS", typeof(SharedWithMeDocumentsOperation));
            OperationClasses.Add("USERRIGHTS", typeof(UserRightsOperation));
            OperationClasses.Add("UPDATESPALERTS", typeof(UpdateSPAlertOperation));
            OperationClasses.Add("WAPPOLICIES", typeof(WAPPoliciesOperation));
            OperationClasses.Add("WEBPARTSUSED", typeof(WebPartsOperation));
            OperationClasses.Add("WEBPARTS", typeof(WebPartsOperation));
            OperationClasses.Add("WORKFLOWS", typeof(WorkflowOperation));
            OperationClasses.Add("INACTIVEUSER", typeof(InactiveUsersOperation));
            OperationClasses.Add("PERMITTEDUSERS", typeof(PermittedUsersOperation));
            OperationClasses.Add("MOVESITE", typeof(MoveSiteOperation));
            OperationClasses.Add("COPYSITE", typeof(CopySiteOperation));
            OperationClasses.Add("MOVETOANOTHERCONTENTDB", typeof(MoveSiteToContentDBOperation));
            OperationClasses.Add("MOVELIST", typeof(MoveListOperation));
            OperationClasses.Add("COPYLIST", typeof(CopyListOperation));
            OperationClasses.Add("MOVELISTITEM", typeof(MoveListItemOperation));
            OperationClasses.Add("COPYLISTITEM", typeof(CopyListItemOperation));
            OperationClasses.Add("RESTOREPERMISSIONS", typeof(RestorePermissionsOperation));
            OperationClasses.Add("PERMISSIONSINHERITANCE", typeof(PermissionsInheritanceOperation));
            OperationClasses.Add("MIGRATEUSER", typeof(MigrateUserOperation));
            OperationClasses.Add("COMPREHENSIVEDOCUMENT", typeof(ComprehensiveDocumentReport));
            OperationClasses.Add("COMPREHENSIVEWORKFLOW", typeof(ComprehensiveUserWorkflowAndTasks));
            OperationClasses.Add("COMPREHENSIVEUSERGROUPS", typeof(ComprehensiveUserGroups));
            OperationClasses.Add("SETGROUPPERMISSION", typeof(ManageSPGroupsPermissionOperation));
            // SETGROUPPERMISSION and DELGROUPPERMISSION both return
            // ManageSPGroupsPermissionOperation, so the returned Type alone does not tell the two
            // names apart.
            OperationClasses.Add("DELGROUPPERMISSION", typeof(ManageSPGroupsPermissionOperation));
            OperationClasses.Add("GETCONTROLPOINTPOLICIES", typeof(GetControlPointPoliciesOperation));
            OperationClasses.Add("POLICYEVENTRECEIVER", typeof(PolicyOperation));
            OperationClasses.Add("EXPLODEREPORTS", typeof(ScheduledReportExplosionOperation));
            OperationClasses.Add("WORKFLOWANALYSIS", typeof(WorkflowAnalysisOperation));
            #endregion
            // This runs last and once, during type initialization, after the fixed entries are in
            // place. Any exception it raises fails the static constructor, just as a duplicate Add
            // would.
            Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddVersionSpecificOperations();

        }
    }
}
