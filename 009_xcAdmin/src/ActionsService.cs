/*
 * Exposes a WCF service whose operations turn a caller's request into a background SharePoint
 * permission or site job and return a new GUID identifying it. Most operations follow the same
 * path. They validate each requested object and build a PTTreeNode for it inside the delegate
 * passed to xcSecurity.RunWithElevatedPrivileges. They then pack the nodes into an action data
 * object, resolve the GUID and type of the scope the nodes share, hand the job to Actions or
 * ActionManager, and finally write a PDF task audit report if an audit path was given. Argument
 * errors are rethrown as typed SOAP faults so clients can tell them apart.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Belvovan.Core.Logic.Operations;
using xcAdmin.Logic;
using Belvovan.SPAccessAdmin;
using System.IO;
using galsaRio.Logic;
using Belvovan.Core.Logic.Selection;
using System.Xml;
using Belvovan.Core.Logic;
using xcAdmin.xcAdminService;
using Belvovan.Core.Logic.Operations.Actions;
using System.Web;
using System.Globalization;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.ServiceModel.Activation;
using Belvovan.Services;
using Belvovan.AdminBridge.Logic.Bridge;
using galsaRio.Validation;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Client.Services;

namespace xcAdmin
{
    /// <summary>
    /// ASP.NET compatibility mode is required because every operation reads HttpContext.Current,
    /// which stays null under plain WCF hosting. IncludeExceptionDetailInFaults sends exception
    /// details of unhandled errors to the client.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
    [ServiceBehaviorAttribute(IncludeExceptionDetailInFaults = true)]
    public class ActionsService : IActionsService
    {
        #region Permission Backup

        /// <summary>
        /// Backup Permissions
        /// </summary>
        /// <param name="backupPermissionsProperties">The objects whose permissions are backed up and the login of the administrator</param>       
        /// <returns>The identifier of the operation</returns>
        public Guid BackupPermissions(BackupPermissionsContract backupPermissionsProperties)
        {
            // The id is created before any work and is returned even when SharePointObjects is
            // null and nothing is submitted.
            Guid taskId = Guid.NewGuid();
            try
            {
                // A null object list is not an error: the method skips everything and still
                // returns the fresh task id.
                if (backupPermissionsProperties.SharePointObjects != null)
                {
                    List<PTTreeNode> selectionNodes = new List<PTTreeNode>();
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        // Every object is validated before its node is built, and the backup is
                        // only submitted after the loop. So an invalid third object aborts the
                        // call before any object is backed up.
                        foreach (SharePointObject spObject in backupPermissionsProperties.SharePointObjects)
                        {
                            BackupPermissionsValidator backupPermissionsValidator = new BackupPermissionsValidator(spObject.SPHierarchyLevel, spObject.Url);
                            backupPermissionsValidator.Validate();
                            // The include-children flag comes from
                            // BackupPermissionsValidator.ProcessIncludeChildren for this object's
                            // hierarchy level, converted with Convert.ToBoolean, so the factory
                            // decides whether the node covers its children.
                            GenericNodeFactory spNodeFactory = new GenericNodeFactory(spObject.SPHierarchyLevel,
                                                                 spObject.Url,
                                                                 Convert.ToBoolean(BackupPermissionsValidator.ProcessIncludeChildren(spObject.IncludeChildren, spObject.SPHierarchyLevel)));
                            PTTreeNode selectedNode = spNodeFactory.FactoryMethod();
                            selectionNodes.Add(selectedNode);
                        }
                    });
                    // Runs after the elevated delegate, with the collected nodes in request order
                    // and the task id as a string, so the backup and its audit report share one
                    // id.
                    new Actions(HttpContext.Current).BackupPermission(taskId.ToString(),
                        backupPermissionsProperties.AdminLoginName,
                        selectionNodes);

                    // With an empty object list, selectionNodes is empty and the audit export
                    // writes nothing, because it needs at least one node.
                    ExportTaskAuditReport(backupPermissionsProperties, taskId, selectionNodes);
                }
            }
            catch (System.ArgumentException ex)
            {
                // Wrapping as FaultException<ArgumentException> gives clients a typed fault for
                // validation errors. Other exception types leave this method unwrapped.
                throw new FaultException<System.ArgumentException>(ex);
            }
            return taskId;
        }

        #endregion

        #region Site Delete

        /// <summary>
        /// Delete site(s), backup, and export options
        /// 
        /// if selection contain many sites, and one of them it is the current site collection
        /// there isnt any problem, because the current site will be deleted once the other sites modifications was done
        /// </summary>
        /// <param name="deleteSiteProperties">An Each SiteOperationProperties buffer is optional in place of this will take 
        /// the selection which is saved in the deleteProperties</param>
        /// <returns></returns>
        public Guid DeleteSite(DeleteSiteContract deleteSiteProperties)
        {
            // The same id is passed to Actions.DeleteSite and to the audit export so both refer to
            // one task.
            Guid taskId = Guid.NewGuid();           
            try
            {
                if (deleteSiteProperties.SharePointObjects != null)
                {
                    List<PTTreeNode> selectionNodes = new List<PTTreeNode>();
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        foreach (SharePointObject spObject in deleteSiteProperties.SharePointObjects)
                        {
                            // The inner try only translates FileNotFoundException. The new
                            // exception carries the object's Url as its FileName so the client
                            // learns which site was not found, and it keeps the original as inner
                            // exception.
                            try
                            {
                                DeleteSiteValidator deleteSiteValidator = new DeleteSiteValidator(spObject.Url, spObject.SPHierarchyLevel);
                                deleteSiteValidator.Validate();
                                GenericNodeFactory spNodeFactory = new GenericNodeFactory(
                                    spObject.SPHierarchyLevel,
                                    spObject.Url,
                                    Convert.ToBoolean(DeleteSiteValidator.ProcessIncludeChildren(spObject.IncludeChildren, spObject.SPHierarchyLevel)));
                                PTTreeNode selectedNode = spNodeFactory.FactoryMethod();
                                selectionNodes.Add(selectedNode);
                            }
                            catch (FileNotFoundException ex)
                            {
                                // FaultException<T> is not an ArgumentException, so this fault
                                // passes through the outer catch unchanged.
                                throw new FaultException<FileNotFoundException>(new FileNotFoundException(ex.Message, spObject.Url, ex));
                            }
                        }
                    });

                    // BackupSecurity selects the WSSOnly security level for the backup taken
                    // before deletion, and otherwise None.
                    SiteDelete.SecurityLevel securityLevel = deleteSiteProperties.BackupSecurity ? SiteDelete.SecurityLevel.WSSOnly : SiteDelete.SecurityLevel.None;
                    // SiteDeleteFactory turns the nodes plus compression, backup and export
                    // settings into the SiteDelete job object. Its selection is what
                    // GetObjectGuidAndType reads when only one node was chosen.
                    SiteDelete sdp = new SiteDeleteFactory(
                        deleteSiteProperties.Compress,
                        deleteSiteProperties.DoBackup,
                        deleteSiteProperties.ExportPath,
                        securityLevel).FactoryMethod(selectionNodes) as SiteDelete;

                    string objectGuid;
                    string internalType;
                    // Resolves the scope the job is registered against. Several nodes yield their
                    // common ancestor, and one node yields its site collection unless it is a farm
                    // or web application.
                    GetObjectGuidAndType(selectionNodes, sdp, out internalType, out objectGuid);

                    // The admin login, job object and resolved scope are submitted together. The
                    // audit export below only runs once this call has returned.
                    new Actions(HttpContext.Current).DeleteSite(taskId.ToString(),
                        deleteSiteProperties.AdminLoginName, sdp,
                        objectGuid,
                        internalType);

                    ExportTaskAuditReport(deleteSiteProperties, taskId, selectionNodes);
                }
            }
            catch (System.ArgumentException ex)
            {
                throw new FaultException<System.ArgumentException>(ex);
            }
            return taskId;
        }

        /// <summary>
        /// Delete site(s), backup, and export options
        /// 
        /// if selection contain many sites, and one of them it is the current site collection
        /// there isnt any problem, because the current site will be deleted once the other sites modifications was done
        /// </summary>
        /// <param name="deleteSiteProperties">An Each SiteOperationProperties buffer is optional in place of this will take 
        /// the selection which is saved in the deleteSiteProperties</param>
        /// <returns></returns>
        public Guid DeleteSite(SiteDelete deleteSiteProperties)
        {
            // This overload takes an already built SiteDelete. It skips validation, the elevated
            // node building and the audit export, and uses the given selection as it is.
            Guid jobId = Guid.NewGuid();
            try
            {
                if (deleteSiteProperties.selection != null)
                {
                    List<PTTreeNode> selectionNodes = new List<PTTreeNode>();

                    selectionNodes = deleteSiteProperties.selection;

                    // Here the security level follows DoBackup: WSSOnly when a backup is
                    // requested, otherwise None.
                    SiteDelete.SecurityLevel securityLevel = deleteSiteProperties.DoBackup ? SiteDelete.SecurityLevel.WSSOnly : SiteDelete.SecurityLevel.None;
                    SiteDelete sdp = new SiteDeleteFactory(
                        deleteSiteProperties.compress,
                        deleteSiteProperties.DoBackup,
                        deleteSiteProperties.path,
                        securityLevel).FactoryMethod(selectionNodes) as SiteDelete;

                    string objectGuid;
                    string internalType;
                    GetObjectGuidAndType(selectionNodes, sdp, out internalType, out objectGuid);

                    // The job is submitted under deleteSiteProperties.user rather than an admin
                    // login field.
                    new Actions(HttpContext.Current).DeleteSite(jobId.ToString(), deleteSiteProperties.user, sdp, objectGuid, internalType);
                }
            }
            catch (System.ArgumentException ex)
            {
                throw new FaultException<System.ArgumentException>(ex);
            }
            return jobId;
        }

        #endregion

        #region Delete User Permissions

        /// <summary>
        /// Delete User Permissions
        /// 
        /// an action/case is obviously selection, taskID/xml, actions, adminlogin, and so on       
        /// 
        /// We created this functions, in order to add more features to our actions options
        /// </summary>
        /// <param name="deleteUserPermissionsProperties"></param>
        /// <returns></returns>
        public Guid DeleteUserPermissions(DeleteUserPermissionsContract deleteUserPermissionsProperties)
        {
            // One task id covers both ManageUsers calls below, so the duplicate pass and the
            // delete pass are recorded under the same task.
            Guid taskId = Guid.NewGuid();
            try
            {
                if (deleteUserPermissionsProperties.SharePointObjects != null)
                {
                    List<PTTreeNode> selectionNodes = new List<PTTreeNode>();
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        foreach (SharePointObject spObject in deleteUserPermissionsProperties.SharePointObjects)
                        {
                            // The validator gets both the users to remove and the users to
                            // reassign to, so both lists are checked for every object before any
                            // node is built.
                            DeleteUserPermissionsValidator deleteUserPermissionsValidator
                                = new DeleteUserPermissionsValidator(
                                    deleteUserPermissionsProperties.UserLoginNames,
                                    deleteUserPermissionsProperties.ReassignToUserNames,
                                    spObject.SPHierarchyLevel,
                                    spObject.Url);

                            deleteUserPermissionsValidator.Validate();

                            GenericNodeFactory spNodeFactory = new GenericNodeFactory(
                                spObject.SPHierarchyLevel,
                                spObject.Url,
                                Convert.ToBoolean(UserPermissionsValidator.ProcessIncludeChildren(spObject.IncludeChildren,
                                    spObject.SPHierarchyLevel)));

                            PTTreeNode selectedNode = spNodeFactory.FactoryMethod();
                            selectionNodes.Add(selectedNode);
                        }
                    });

                    // UserActionDataFactory builds the UsrMgrData from the source users, the
                    // reassignment targets and the nodes. The flags set next are copied from the
                    // contract afterwards.
                    UsrMgrData userManagement = new UserActionDataFactory(
                        deleteUserPermissionsProperties.UserLoginNames,
                        deleteUserPermissionsProperties.ReassignToUserNames).FactoryMethod(selectionNodes) as UsrMgrData;

                    userManagement.blnDeleteProfile = deleteUserPermissionsProperties.DeleteFromAllPeople;
                    userManagement.blnDeleteAlerts = deleteUserPermissionsProperties.DeleteAlerts;

                    // prepare wildcards
                    string inWildCardSourceUsers = this.CreateUserString(deleteUserPermissionsProperties.UserLoginNames);

                    // A single ActionManager serves both the duplicate and the delete call.
                    ActionManager actionManager = new ActionManager();

                    string objectGuid;
                    string internalType;
                    // Must run after the factory, because with one node the scope is read from
                    // userManagement.selection rather than from selectionNodes.
                    GetObjectGuidAndType(selectionNodes, userManagement, out internalType, out objectGuid);

                    // prepare data to cover other ui functions - copy user and delete with main data
                    userManagement.InWildcardSource = inWildCardSourceUsers;

                    // InWildcardTarget is set only when reassignment users were given. With none,
                    // it keeps whatever the factory left in it.
                    if ((deleteUserPermissionsProperties.ReassignToUserNames != null) && (deleteUserPermissionsProperties.ReassignToUserNames.Count > 0))
                    {
                        userManagement.InWildcardTarget = this.CreateUserString(deleteUserPermissionsProperties.ReassignToUserNames);
                    }

                    //first a Duplicate
                    userManagement.TaskName = "DuplicateUser";
                    userManagement.bDontWriteLog = true;
                    // The task name passed here and TaskName on the data object are both
                    // "DuplicateUser" and are kept in step.
                    actionManager.ManageUsers("DuplicateUser", taskId.ToString(), inWildCardSourceUsers,
                                                objectGuid,
                                                internalType,
                                                deleteUserPermissionsProperties.AdminLoginName, userManagement);

                    //then a delete
                    userManagement.usersto.Clear();
                    userManagement.TaskName = "DeleteUser";
                    userManagement.blnReplicate = false;
                    userManagement.bDontWriteLog = false;
                    // The delete pass uses the same task id, scope and source wildcard as the
                    // duplicate pass. Only the task name and the flags reset above differ.
                    actionManager.ManageUsers("DeleteUser", taskId.ToString(), inWildCardSourceUsers,
                                                objectGuid,
                                                internalType,
                                                deleteUserPermissionsProperties.AdminLoginName, userManagement);

                    // The audit report is exported once for the whole task, after both passes.
                    ExportTaskAuditReport(deleteUserPermissionsProperties, taskId, selectionNodes);
                }
            }
            catch (System.ArgumentException ex)
            {
                throw new FaultException<System.ArgumentException>(ex);
            }
            return taskId;
        }

        #endregion

        #region Duplicate User Permissions 

        /// <summary>
        /// Duplicate User Permissions from source to many users/groups
        /// </summary>
        /// <param name="duplicateUserPermissionsProperties"></param>
        /// <returns></returns>
        public Guid DuplicateUserPermissions(DuplicateUserPermissionsContract duplicateUserPermissionsProperties)
        {
            Guid taskId = Guid.NewGuid();
            try
            {
                if (duplicateUserPermissionsProperties.SharePointObjects != null)
                {
                    List<PTTreeNode> selectionNodes = new List<PTTreeNode>();
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        foreach (SharePointObject spObject in duplicateUserPermissionsProperties.SharePointObjects)
                        {
                            // The validator checks the model user and all destination users
                            // against each object before its node is built.
                            DuplicateUserPermissionsValidator duplicateUserPermissionsValidator = new DuplicateUserPermissionsValidator(
                                spObject.Url,
                                duplicateUserPermissionsProperties.ModelUserName,
                                spObject.SPHierarchyLevel,
                                duplicateUserPermissionsProperties.DestinationUserNames);
                            duplicateUserPermissionsValidator.Validate();
                            // The extra true argument is passed only in this operation among those
                            // shown.
                            GenericNodeFactory spNodeFactory = new GenericNodeFactory(
                                spObject.SPHierarchyLevel,
                                spObject.Url,
                                Convert.ToBoolean(DuplicateUserPermissionsValidator.ProcessIncludeChildren(spObject.IncludeChildren, spObject.SPHierarchyLevel)), true);

                            PTTreeNode selectedNode = spNodeFactory.FactoryMethod();
                            // The FARMNAME entry is removed from the node's auxRsc and the node is
                            // marked allEditable before it joins the selection.
                            selectedNode.auxRsc.Remove("FARMNAME");
                            selectedNode.allEditable = true;
                            selectionNodes.Add(selectedNode);
                        }
                    });

                    // Here the factory gets the destination users, the model user and an empty
                    // string, unlike the two-argument forms used by the other user operations.
                    UsrMgrData userManagement = new UserActionDataFactory(duplicateUserPermissionsProperties.DestinationUserNames, duplicateUserPermissionsProperties.ModelUserName, string.Empty)
                        .FactoryMethod(selectionNodes) as UsrMgrData;

                    // sPermission is cleared after the factory has run.
                    userManagement.sPermission = string.Empty;

                    // Semicolons are stripped from the model user, so "domain\model;" becomes
                    // "domain\model". The same stripped value is passed to ManageUsers below.
                    userManagement.InWildcardSource = duplicateUserPermissionsProperties.ModelUserName.Replace(";", string.Empty);
                    // Destinations are joined as "a;b" with no trailing separator.
                    userManagement.InWildcardTarget = this.CreateUserString(duplicateUserPermissionsProperties.DestinationUserNames);

                    ActionManager actionManager = new ActionManager();

                    string objectGuid;
                    string internalType;
                    GetObjectGuidAndType(selectionNodes, userManagement, out internalType, out objectGuid);

                    // Only a single "DuplicateUser" pass runs here. The flags that
                    // DeleteUserPermissions sets before the same task name are left as the factory
                    // produced them.
                    actionManager.ManageUsers("DuplicateUser", taskId.ToString(),
                        duplicateUserPermissionsProperties.ModelUserName.Replace(";", string.Empty),
                        objectGuid,
                        internalType,
                        duplicateUserPermissionsProperties.AdminLoginName, userManagement);

                    ExportTaskAuditReport(duplicateUserPermissionsProperties, taskId, selectionNodes);
                }
            }
            catch (System.ArgumentException ex)
            {
                throw new FaultException<System.ArgumentException>(ex);
            }
            return taskId;
        }

        #endregion

        #region Discovery 

        /// <summary>
        /// Has no try/catch, so any failure reaches the client as an unwrapped exception, with
        /// details because of IncludeExceptionDetailInFaults.
        /// </summary>
        public Guid RunDiscovery(DiscoveryContract discoveryProperties, out string message)
        {
            Guid taskId = Guid.NewGuid();
            string sLocalFarmUrl = HttpContext.Current.Request.Url.ToString();
            sLocalFarmUrl = sLocalFarmUrl.Substring(0, sLocalFarmUrl.LastIndexOf('/'));
            // The admin service client is built from that base address with -1 as the second
            // argument. The contract's Timeout is then applied before the call.
            xcAdminService.xcActionSvc actionSvc = Actions.InitializeAdminService(sLocalFarmUrl, -1); 
            actionSvc.Timeout = discoveryProperties.Timeout;
            // Discovery runs under the new task id. The message is read only after this call has
            // returned.
            actionSvc.FullDiscovery(taskId.ToString());
            // The out message comes from the "PowerShellMessage" entry in the ASP.NET cache and is
            // empty when there is no context or no entry.
            message = (HttpContext.Current != null && HttpContext.Current.Cache["PowerShellMessage"] != null) ? HttpContext.Current.Cache["PowerShellMessage"].ToString() : string.Empty;
            return taskId;
        }

        #endregion

        #region Set User Direct Permissions

        /// <summary>
        /// Add User Permissions [Direct]
        /// 
        /// if the permissions of the object doesnt have uniquePermissions, then handle into Logic.Traverse - GrantUserPermissionsToRef
        /// </summary>
        /// <param name="setUserPermissionsProperties"></param>
        /// <returns></returns>
        public Guid SetUserDirectPermissions(SetUserDirectPermissionsContract setUserPermissionsProperties)
        {
            // The id is returned even when SharePointObjects is null and nothing runs.
            Guid taskId = Guid.NewGuid();
            try
            {
                if (setUserPermissionsProperties.SharePointObjects != null)
                {
                    List<PTTreeNode> selectionNodes = new List<PTTreeNode>();
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        foreach (SharePointObject spObject in setUserPermissionsProperties.SharePointObjects)
                        {
                            // Each object is validated with the user logins and its own hierarchy
                            // level before its node is built.
                            UserPermissionsValidator userPermissionsValidator = new UserPermissionsValidator(
                                spObject.Url, setUserPermissionsProperties.UserLoginNames, spObject.SPHierarchyLevel);
                            userPermissionsValidator.Validate();
                            GenericNodeFactory spNodeFactory = new GenericNodeFactory(spObject.SPHierarchyLevel,
                                                            spObject.Url,
                                                            Convert.ToBoolean(UserPermissionsValidator.ProcessIncludeChildren(spObject.IncludeChildren, spObject.SPHierarchyLevel)));
                            PTTreeNode selectedNode = spNodeFactory.FactoryMethod();
                            selectionNodes.Add(selectedNode);
                        }
                    });

                    // The factory receives the logins together with the requested PermissionsType.
                    UsrMgrData userManagement = new UserActionDataFactory(setUserPermissionsProperties.UserLoginNames, setUserPermissionsProperties.PermissionsType)
                        .FactoryMethod(selectionNodes) as UsrMgrData;

                    // prepare wildcards
                    string inWildCardSourceUsers = this.CreateUserString(setUserPermissionsProperties.UserLoginNames, userManagement.usersto);
                    ActionManager actionManager = new ActionManager();
                    string objectGuid;
                    string internalType;
                    GetObjectGuidAndType(selectionNodes, userManagement, out internalType, out objectGuid);

                    // prepare data to cover other ui functions - copy user and delete with main data
                    userManagement.InWildcardSource = inWildCardSourceUsers;
                    // Replication is switched on for the "AddUser" job, after the factory and
                    // wildcard setup.
                    userManagement.blnReplicate = true;
                    actionManager.ManageUsers("AddUser", taskId.ToString(), inWildCardSourceUsers,
                                                objectGuid,
                                                internalType,
                                                setUserPermissionsProperties.AdminLoginName, userManagement);

                    ExportTaskAuditReport(setUserPermissionsProperties, taskId, selectionNodes);
                }
            }
            catch (System.ArgumentException ex)
            {
                throw new FaultException<System.ArgumentException>(ex);
            }
            return taskId;
        }

        #endregion

        #region Execute Xml

        /// <summary>
        /// Execute Xml ("Actions, Backup, Resources, AuditSecurity, Discovery, Reports")
        /// </summary>
        /// <param name="executeXmlProperties"></param>
        /// <returns></returns>
        public Guid ExecuteXml(ExecuteXmlContract executeXmlProperties)
        {
            // The new id replaces any TaskID stored in the XML, so the job runs under the id
            // returned to the caller.
            Guid taskId = Guid.NewGuid();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no XmlResolver, external entities and DTDs in the file are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(executeXmlProperties.XMLPath);
                xcJobDataContract jobData = xcScheduleA.DeSerializeOperationFromXML(doc);
                jobData.TaskID = taskId.ToString();
                // The scope XML stored in the job is turned back into nodes so it can be filtered
                // for the job's operation code.
                List<PTTreeNode> selection = xcSchedule.DeserializeSelection(jobData.sJobScopeXml);
                int originalSelectionCount = selection.Count;

                // An empty selection skips filtering and the job goes ahead with its scope as
                // stored.
                if (originalSelectionCount > 0)
                {
                    selection = SelectionCommon.FilterSelection4Operation(selection, jobData.sJobCode);
                    // If filtering removes every node, the failure is only traced and Guid.Empty
                    // is returned instead of throwing. Callers must check for that value.
                    if (selection.Count == 0)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error executing Xml from PowerShell: No valid selection found.", Traverse.TraverseTimingSwitch);
                        return Guid.Empty;
                    }
                    // The scope XML is rewritten only when filtering dropped nodes, so an
                    // unchanged selection keeps its original XML.
                    if (originalSelectionCount != selection.Count)
                    {
                        jobData.sJobScopeXml = xcSchedule.SerializeSelection(selection);
                    }
                }

                // A job without a type is not processed, yet the generated task id is still
                // returned.
                if (!string.IsNullOrEmpty(jobData.sJobType))
                {
                    // The caller's admin login replaces any user stored in the XML.
                    jobData.sUser = executeXmlProperties.AdminLoginName;
                    if (jobData.sJobType != "Report")
                    {
                        //to use the version logic for actions
                        ProtoActions.AdjustParameters(jobData);
                    }
                    else
                    {
                        // Without an explicit output path the report is written next to the XML
                        // file. "C:\jobs\r.xml" gives "C:\jobs\r.csv", and a path with no dot,
                        // such as "C:\jobs\r", gives "C:\jobs\r.csv".
                        if (string.IsNullOrEmpty(executeXmlProperties.FileOutputPath))
                        {
                            //Same as xml or inputted in the XML + '.csv'
                            int dotpos = executeXmlProperties.XMLPath.LastIndexOf(".");
                            if (dotpos > 0)
                            {
                                executeXmlProperties.FileOutputPath = executeXmlProperties.XMLPath.Substring(0, dotpos + 1) + "csv";
                            }
                            else
                            {
                                executeXmlProperties.FileOutputPath = executeXmlProperties.XMLPath + ".csv";
                            }
                        }
                        // The format comes from the output file's extension, upper-cased. "pdf"
                        // gives PDF, any "xl…" extension such as "xlsx" gives EXCEL, "csv" stays
                        // CSV, and anything else falls back to CSV.
                        jobData.sOutputFileName = executeXmlProperties.FileOutputPath.Trim();
                        int outputDotPos = jobData.sOutputFileName.LastIndexOf(".");
                        if (outputDotPos > 0)
                        {
                            jobData.sReportFormat = jobData.sOutputFileName.Substring(outputDotPos + 1).ToUpper();
                            if ((jobData.sReportFormat != "PDF") && (!jobData.sReportFormat.StartsWith("XL")) && (jobData.sReportFormat != "CSV"))
                            {
                                jobData.sReportFormat = "CSV";
                            }
                            else if (jobData.sReportFormat.StartsWith("XL"))
                            {
                                jobData.sReportFormat = "EXCEL";
                            }
                            // The extension is removed from the file name once the format is
                            // known, so "out.xlsx" leaves "out" with format EXCEL.
                            jobData.sOutputFileName = jobData.sOutputFileName.Substring(0, outputDotPos);
                        }
                        // With no usable extension the name is kept whole. The format from the XML
                        // is kept, or becomes CSV if the XML had none.
                        if (string.IsNullOrEmpty(jobData.sReportFormat))
                        {
                            jobData.sReportFormat = "CSV";
                        }
                    }

                    new xcAdmin.Services.Scheduling();
                    // Runs the job, passing along the job's own IsFromScheduler flag.
                    xcSchedule.ProcessJob(jobData, jobData.IsFromScheduler);
                    // Reports produce their own output file, so the task audit report is exported
                    // only for other job types.
                    if (jobData.sJobType != "Report")
                    {
                        ExportTaskAuditReport(executeXmlProperties, taskId, selection);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is traced with its full text and rethrown with the original stack,
                // without a fault wrapper.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error executing Xml from PowerShell: " + ex.ToString(), Traverse.TraverseTimingSwitch);
                throw;
            }
            return taskId;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Appends each login followed by ";" and adds a CPUserEntity with that login to the
        /// caller's list. For ["a","b"] it returns "a;b;" and adds two entities. An empty input
        /// returns an empty string and adds nothing.
        /// </summary>
        private string CreateUserString(IList<string> usersLoginNames, List<CPUserEntity> users)
        {
            string c_renameto = string.Empty;

            foreach (string user in usersLoginNames)
            {
                c_renameto = String.Format("{0}{1}{2}", c_renameto, user, ";");

                CPUserEntity userLogic = new CPUserEntity();
                userLogic.Login = user;
                users.Add(userLogic);
            }
            return c_renameto;
        }

        /// <summary>
        /// Joins logins with ";" between them and no trailing separator. For ["a","b","c"] it
        /// returns "a;b;c".
        /// </summary>
        private string CreateUserString(IList<string> usersLoginNames)
        {
            string retVal = string.Empty;

            foreach (string user in usersLoginNames)
            {
                if (retVal.Length > 0)
                {
                    retVal += ";";
                }
                retVal += user;
            }
            return retVal;
        }

        /// <summary>
        /// The audit export is optional and is skipped when the contract has no TaskAuditPath.
        /// </summary>
        private void ExportTaskAuditReport(ActionsContract actionsProperties, Guid taskId, List<PTTreeNode> selectionNodes)
        {
            if (!string.IsNullOrEmpty(actionsProperties.TaskAuditPath))
            {
                this.ExportTaskAuditReport(actionsProperties.AdminLoginName, actionsProperties.TaskAuditPath, taskId, selectionNodes);
            }
        }

        /// <summary>
        /// Export the Task Audit Report using an action properties
        /// </summary>
        /// <param name="adminLoginName"></param>
        /// <param name="taskAuditPath"></param>
        /// <param name="taskId"></param>
        /// <param name="nodes"></param>
        private void ExportTaskAuditReport(string adminLoginName, string taskAuditPath, Guid taskId, List<PTTreeNode> nodes)
        {
            try
            {
                // Only the first node is passed to the report, so with several objects the report
                // is built for nodes[0]. With no nodes the method does nothing.
                if (nodes != null && nodes.Count > 0)
                {
                    byte[] report = xcSchedule.RunTaskAuditReport(nodes[0], taskId, adminLoginName);
                    if (report != null)
                    {
                        xcSecurity.RunWithElevatedPrivileges(delegate
                        {
                            // Passing IntPtr.Zero to WindowsIdentity.Impersonate reverts the
                            // thread to the process identity before the file is created.
                            WindowsIdentity.Impersonate(IntPtr.Zero);
                            CultureInfo inv = CultureInfo.InvariantCulture;
                            // The time-stamp pattern uses dots instead of colons because colons
                            // are not allowed in Windows file names. The invariant culture keeps
                            // the digits and separators the same on every server locale.
                            FileStream fs = new FileStream(String.Format("{0}\\TaskAuditReport {1}.pdf", taskAuditPath, System.DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", inv)), FileMode.Create);
                            fs.Write(report, 0, report.Length);
                            fs.Close();
                        });
                    }
                    else
                    {
                        // A null report is turned into an exception naming the task id and path.
                        // The general catch below then wraps it as a fault.
                        throw new Exception(String.Format("Error at moment to Export TaskAuditReport. TaskId : {0} -  TaskAuditPath : {1}", taskId, taskAuditPath));
                    }
                }
            }
            catch (DirectoryNotFoundException fex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error at moment to Export TaskAuditReport" + fex.ToString(), BelvovanWCFFactory.WCFTraceSwitch);
                throw new FaultException<DirectoryNotFoundException>(fex);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), BelvovanWCFFactory.WCFTraceSwitch);
                throw new FaultException<Exception>(ex);
            }
        }

        /// <summary>
        /// With several nodes, the type and GUID come from their common scope. With one node they
        /// are read from the action data's own selection: its SITEGUID and type "SITE", unless the
        /// node is a FARM or WAP, which keeps its own type and GUID. For example, a single web node
        /// is reported as SITE with its site collection GUID.
        /// </summary>
        private void GetObjectGuidAndType(List<PTTreeNode> selectionNodes, ActionDataHolder siteDelete,
                                          out string internalType, out string objectGuid)
        {
            internalType = string.Empty;
            objectGuid = string.Empty;

            if (selectionNodes.Count > 1)
            {
                PTTreeNode commonNode = GetCommonNode(selectionNodes);
                internalType = commonNode.type;
                objectGuid = commonNode.guid.ToString();
            }
            else
            {
                internalType = "SITE";
                objectGuid = siteDelete.selection[0].SITEGUID.ToString();

                if (siteDelete.selection[0].type == "FARM" || siteDelete.selection[0].type == "WAP")
                {
                    internalType = siteDelete.selection[0].type;
                    objectGuid = siteDelete.selection[0].guid.ToString();
                }
            }
        }

        /// <summary>
        /// With several nodes it returns SelectionCommon.getCommonScope's result, and with one it
        /// returns that node.
        /// </summary>
        private PTTreeNode GetCommonNode(List<PTTreeNode> selectionNodes)
        {
            PTTreeNode commonNode = null;

            if (selectionNodes.Count > 1)
            {
                commonNode = SelectionCommon.getCommonScope(selectionNodes);
            }
            else
            {
                commonNode = selectionNodes[0];
            }

            return commonNode;
        }


        #endregion
    }
}
