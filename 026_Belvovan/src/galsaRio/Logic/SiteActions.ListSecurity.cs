/*
 * Handles the list-level steps of a site or list copy or move. These steps back up and delete
 * source or destination lists and items, check that a user may run the operation and has full
 * control of a folder, read folder and item permissions from a source list, write permissions to a
 * destination list, and rewrite item metadata and author fields. Most public entry points take a
 * MovingSiteParameters object serialized as XML, deserialize it, act on it, store the outcome as
 * TaskDetailMessages on its TaskDetails, and return it serialized again. The
 * GetListFolderPermsCollection and GetListItemPermsCollection methods build ListItemPermissions
 * records from a source list. CopyListSecurity runs CopyListSecurityBody either elevated or as the
 * destination user, and that body merges the error strings returned by the Insert methods into
 * de-duplicated task messages. The delete methods can export the target to a CAB file first, and
 * they refuse to delete when that export reports an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

using System.ServiceModel;
using System.DirectoryServices;
using System.Xml;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Web.UI;

using Belvovan;
using Microsoft.SharePoint.Administration;

using Microsoft.SharePoint.Client;
using Belvovan.CommonCore;

using mivaTec;
using System.Web.Services;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.Logic.CommonProcessing;
using Brabefen.Licensing;
using System.Security;
using Microsoft.SharePoint.Deployment;
using System.IO.Compression;
using System.Security.AccessControl;

namespace galsaRio.Logic
{
    public partial class SiteActions : IDisposable
    {
        /// <summary>
        /// Delete destination list
        /// </summary>
        public static string DeleteDestinationList(string xmlParam)
        {
            // MSP is both the input and the object returned, so whatever the finally block stores
            // in TaskDetails is what a caller sees when no exception escapes.
            MovingSiteParameters MSP = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            // isTaskError becomes true when the backup export reports any error, and it alone
            // decides between deleting the list and throwing.
            bool isTaskError = false;

            try
            {
                // With DestinationBackup set, the destination is exported to a CAB file under
                // DestinationBackupFileLocation before anything is deleted.
                if (MSP.DestinationBackup)
                {
                    // Serializing and then deserializing gives an independent copy, so the object
                    // type, GUID and security changes below go only into the export request and
                    // MSP still carries the caller's values when it is returned.
                    MovingSiteParameters MSP_Backup = (MovingSiteParameters)Common.DeserializeXMLToObject(Common.SerializeObjectToXML(MSP, typeof(MovingSiteParameters)), typeof(MovingSiteParameters));
                    // A destination that is the root web is exported as a whole web; any other
                    // destination is exported as a single list.
                    if (MSP_Backup.IsDestinationRootWeb)
                    {
                        MSP_Backup.SourceObjectType = SPDeploymentObjectType.Web;
                    }
                    else
                    {
                        MSP_Backup.SourceObjectType = SPDeploymentObjectType.List;
                    }

                    MSP_Backup.SourceObjectGuid = MSP_Backup.DestinationSiteGuidListItems; //Used new varibale DestinationSiteGuidListItems to fix the issue since this attribute was used for poinitng to the Backup location.
                    // Security is forced to All so the backup keeps role assignments, whatever
                    // IncludeSecurity the caller sent.
                    MSP_Backup.IncludeSecurity = SPIncludeSecurity.All;
                    string movingParamsBackup = Common.SerializeObjectToXML(MSP_Backup, typeof(MovingSiteParameters));
                    string ReturnedBackUpXmlParam = null;
                    SiteActions SA = new SiteActions();
                    // The file name is the object type, an underscore, and the destination URL
                    // with each '/' replaced by '_' and then passed through
                    // FilterIllegalCharFromFileName, followed by '.CAB'. For a list it therefore
                    // starts with 'List_'. The last argument is false here and true in
                    // DeleteSourceList.
                    ReturnedBackUpXmlParam = SA.ExportObject(movingParamsBackup, MSP_Backup.SourceObjectType.ToString() + "_" + FilterIllegalCharFromFileName(MSP_Backup.DestionationSiteFullURL.Replace("/", "_")) + ".CAB", MSP_Backup.DestinationBackupFileLocation, false);
                    if (ReturnedBackUpXmlParam != null)
                    {
                        // The result of SetTaskDetail sets the starting value of isTaskError
                        // before the individual messages are read.
                        isTaskError = SetTaskDetail(ReturnedBackUpXmlParam, false);
                    }
                    MovingSiteParameters retBackupMSP = (MovingSiteParameters)Common.DeserializeXMLToObject(ReturnedBackUpXmlParam, typeof(MovingSiteParameters));
                    // The loop ends with isTaskError true if it was already true or if any
                    // returned message has TaskError set, and it stops at the first error.
                    // Example: flags false, true, false give false after the first message, true
                    // after the second, and a break before the third.
                    foreach (TaskDetailMessages TDM in retBackupMSP.TaskDetails)
                    {
                        if (isTaskError)
                        {
                            break;
                        }
                        isTaskError = TDM.TaskError;
                    }
                }
                if (!isTaskError)
                {
                    // DeleteList finds the list by the title passed as its last argument. It
                    // returns true only when that list was found and then deleted or, if deletion
                    // threw, emptied. A false result records the DestinationListIsRenamed message
                    // instead of DestinationListIsDeleted.
                    if (DeleteList(MSP.DestionationSiteFullURL, MSP.DestinationRelativeURL, MSP.DestionationObjectGuid, MSP.SourceTitle))
                    {
                        tsk.Add(new TaskDetailMessages(Belvovan.CommonCore.xcAdminResources.DestinationListIsDeleted, "LIST", false));
                    }
                    else
                    {
                        tsk.Add(new TaskDetailMessages(Belvovan.CommonCore.xcAdminResources.DestinationListIsRenamed, "LIST", false));
                    }                    
                }
                else
                {
                    
                    // Deletion is refused when the backup reported an error; the catch below
                    // records this text as an error entry.
                    throw new Exception("Backup destination list cab file has some errors! Please check you export log file.");

                }
            }
            catch (System.Exception exc)
            {
                tsk.Add(new TaskDetailMessages(exc.Message, "LIST", true));
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exc.ToString(), SiteActionsSwitch, 722);
                // Unlike DeleteSourceList, the exception is rethrown after logging, so the caller
                // gets the exception and not the serialized parameters, even though the finally
                // block still fills TaskDetails.
                throw;
            }
            finally
            {
                MSP.TaskDetails = tsk.ToArray();
            }

            return Common.SerializeObjectToXML(MSP, typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Delete Source list
        /// </summary>
        public static string DeleteSourceList(string xmlParam)
        {
            // Same shape as DeleteDestinationList, but it changes MSP itself rather than a copy,
            // so the returned XML carries the altered object type, object GUID, security setting
            // and backup file name.
            MovingSiteParameters MSP = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            bool isTaskError = false;

            try
            {
                // BackupBeforeDelete decides whether the source is exported to BackupFileLocation
                // before it is deleted.
                if (MSP.BackupBeforeDelete)
                {
                    if (MSP.IsSourceRootWeb)
                    {
                        MSP.SourceObjectType = SPDeploymentObjectType.Web;
                    }
                    else
                    {
                        MSP.SourceObjectType = SPDeploymentObjectType.List;
                    }

                    // SourceObjectGuid is overwritten with SourceSiteGuidListItems for the export,
                    // and DeleteList below receives this same value as its GUID argument.
                    MSP.SourceObjectGuid = MSP.SourceSiteGuidListItems; //Used new varibale SourceSiteGuidListItems to fix the issue since this attribute was used for poinitng to the Backup location.
                    MSP.IncludeSecurity = SPIncludeSecurity.All;
                    // movingParams is serialized before BackupFileName is assigned, so the file
                    // name reaches ExportObject only through its own argument.
                    string movingParams = Common.SerializeObjectToXML(MSP, typeof(MovingSiteParameters));
                    string returnedXmlParam = null;

                    MSP.BackupFileName = CreateFileName(MSP.SourceObjectType, MSP.SourceTitle);
                    SiteActions SA = new SiteActions();
                    returnedXmlParam = SA.ExportObject(movingParams, MSP.BackupFileName, MSP.BackupFileLocation, true);
                    if (returnedXmlParam != null)
                    {
                        isTaskError = SetTaskDetail(returnedXmlParam, false);
                    }
                    MovingSiteParameters retBackupMSP = (MovingSiteParameters)Common.DeserializeXMLToObject(returnedXmlParam, typeof(MovingSiteParameters));
                    foreach (TaskDetailMessages TDM in retBackupMSP.TaskDetails)
                    {
                        if (isTaskError)
                        {
                            break;
                        }
                        isTaskError = TDM.TaskError;
                    }
                }
                if (!isTaskError)
                {
                    // The result of DeleteList is not checked here, so SourceListIsDeleted is
                    // recorded whether the list was deleted, emptied or not found by its title.
                    DeleteList(MSP.SourceSiteURL, MSP.SourceWebURL, MSP.SourceObjectGuid, MSP.SourceTitle);
                    tsk.Add(new TaskDetailMessages(Belvovan.CommonCore.xcAdminResources.SourceListIsDeleted, "LIST", false));
                }
                else
                {
                    throw new Exception("Backup source list cab file has some errors! Please check you export log file.");
                }
                    
            }
            catch (System.Exception exc)
            {
                // The error is logged and recorded but not rethrown, so a failure inside the try
                // reaches the caller only through TaskDetails in the returned XML.
                tsk.Add(new TaskDetailMessages(exc.Message, "LIST", true));
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("'{0}' - '{1}'", exc.Message, exc.StackTrace), SiteActionsSwitch, 723);
            }
            finally
            {
                MSP.TaskDetails = tsk.ToArray();
            }

            return Common.SerializeObjectToXML(MSP, typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Compares each list's Title with listName using ordinary case-sensitive string equality,
        /// so 'Tasks' and 'tasks' differ; a web with no lists gives false.
        /// </summary>
        public static bool ListExists(SPWeb web, string listName)
        {
            bool ret = false;
            if (web.Lists.Cast<SPList>().FirstOrDefault(l => l.Title == listName) != null)
                ret = true;

            return ret;
        }

        /// <summary>
        /// Works with elevated privileges on the web at relativeURL inside siteUrl and removes the
        /// list titled SourceListTitle, returning whether that list was found and then deleted or
        /// emptied.
        /// </summary>
        public static bool DeleteList(string siteUrl, string relativeURL, Guid listGuid, string SourceListTitle)
        {
            bool ListAtDestination = false;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (SPSite siteAtDest = new SPSite(siteUrl))
                {
                    // Leading and trailing slashes and backslashes are trimmed, so '/sites/team/'
                    // opens 'sites/team' and '/' becomes the empty string.
                    using (SPWeb webAtDest = siteAtDest.OpenWeb(relativeURL.TrimStart(new char[] { '/', '\\' }).TrimEnd(new char[] { '/', '\\' })))
                    {
                        try
                        {
                            
                            ListAtDestination = ListExists(webAtDest, SourceListTitle);
                            if (ListAtDestination)
                            {
                                SPList listAtDestination = webAtDest.Lists[SourceListTitle];
                                // Unsafe updates are switched on only around the delete and web
                                // update. AllowDeletion is set first because SharePoint refuses
                                // Delete on a list that forbids deletion.
                                webAtDest.AllowUnsafeUpdates = true;
                                listAtDestination.AllowDeletion = true;
                                listAtDestination.Delete();
                                webAtDest.AllowUnsafeUpdates = false;
                                webAtDest.Update();
                            }

                        }
                        catch (System.Exception)
                        {
                            // When the delete throws, the fallback checks again that the list
                            // exists and removes all its items through ListItemsCommon, so the
                            // list remains but empty and true is returned. If the fallback also
                            // throws, the result is false.
                            try
                            {
                                ListAtDestination = ListExists(webAtDest, SourceListTitle);
                                if (ListAtDestination)
                                    ListItemsCommon.DeleteAllListItemsFromList(new Belvovan.SPAccessCore.CPList(webAtDest.Lists[SourceListTitle]));
                            }
                            catch (System.Exception)
                            {
                                ListAtDestination = false;
                            }
                        }                        
                    }
                }
            });

            return ListAtDestination;
        }

        /// <summary>
        /// The context argument is not used; the result comes from the two-argument overload.
        /// </summary>
        [Obsolete]
        public static bool IsUserRelaxed(SPWeb web, string usrName, System.Web.HttpContext context)
        {
            return IsUserRelaxed(web, usrName);
        }

        /// <summary>
        /// A user counts as relaxed when their CPUserValues carry the plain override flag. A user
        /// also counts as relaxed when they carry the permission-checked override and
        /// Details1.isSiteAccessible accepts them for this web, with the result of
        /// SPAccessC.IsUserFarmAdministrator passed along.
        /// </summary>
        public static bool IsUserRelaxed(SPWeb web, string usrName)
        {
            CPUserValues cpUserVals = RelaxedS.GetCPUserValues(usrName);

            bool isUserRelaxed = false;

            // Because && short-circuits, isSiteAccessible runs only when the plain override is off
            // and the checked override is on.
            if (cpUserVals.isActionSecurityOverride)
                isUserRelaxed = true;
            else if (cpUserVals.isASOverrideWithPermChecked &&
                Belvovan.Core.Logic.Details.Details1.isSiteAccessible(web, usrName, false,
                      Belvovan.SPAccessCore.SPAccessC.IsUserFarmAdministrator(), true, true))
                isUserRelaxed = true;

            return isUserRelaxed;
        }

        /// <summary>
        /// To validate user. Whether user is Site Collection Admin or WAP policy set to Include Audit Administrator.
        /// </summary>
        public static void ValidateUser(SPSite site, string user)
        {
            // A null site passes without any check. A relaxed user returns at once. Otherwise,
            // with elevated privileges, a site collection administrator passes, then a user
            // accepted by isUserInWAPPolicyWithFC for the web application passes, and anyone else
            // gets an exception carrying UserSCAdminOrWAPFC.
            if (site != null)
            {
                if (IsUserRelaxed(site.RootWeb, user))
                    return;
                else
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    if (Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(site.RootWeb, user))
                    {
                        // RootWeb is disposed on both branches before the policy test, which uses
                        // site.WebApplication and not the web.
                        site.RootWeb.Dispose();
                    }
                    else
                    {
                        site.RootWeb.Dispose();
                        if(Belvovan.Core.Logic.Details.Details1.isUserInWAPPolicyWithFC(site.WebApplication, user))
                        { }
                        else

                            throw new Exception(xcAdminResources.UserSCAdminOrWAPFC);
                    }
                });
            }
        }

        public static void ValidateUser(SPSite site, string user, out bool IsRelaxedUser)
        {
            // IsRelaxedUser stays false when site is null or the user is not relaxed. The
            // remaining checks and the exception match the two-argument overload.
            IsRelaxedUser = false;
            if (site != null)
            {
                IsRelaxedUser = IsUserRelaxed(site.RootWeb, user);
                if (IsRelaxedUser)
                    return;
                else
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        if (Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(site.RootWeb, user))
                        {
                            site.RootWeb.Dispose();
                        }
                        else
                        {
                            site.RootWeb.Dispose();
                            if (Belvovan.Core.Logic.Details.Details1.isUserInWAPPolicyWithFC(site.WebApplication, user))
                            { }
                            else
                                throw new Exception(xcAdminResources.UserSCAdminOrWAPFC);
                        }
                    });
            }
        }


        public static void ValidateUser(SPSite site, string user, List<string> validationMessages)
        {
            // A failed check does not throw here; UserSCAdminOrWAPFC is appended to
            // validationMessages so a caller can gather several problems before reporting them.
            if (site != null)
            {
                if (IsUserRelaxed(site.RootWeb, user))
                    return;
                else
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        if (Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(site.RootWeb, user))
                        {
                            site.RootWeb.Dispose();
                        }
                        else
                        {
                            site.RootWeb.Dispose();
                            if (Belvovan.Core.Logic.Details.Details1.isUserInWAPPolicyWithFC(site.WebApplication, user))
                            { }
                            else
                                validationMessages.Add(Belvovan.CommonCore.xcAdminResources.UserSCAdminOrWAPFC);
                        }
                    });

            }
        }

        /// <summary>
        /// ValidateSecurityCopyLocationForXML
        /// </summary>
        public static void ValidateSecurityCopyLocationForXML(string accountName, string location, bool tempLocal, List<string> validationMessages)
        {
            // Impersonating IntPtr.Zero reverts the thread to the process identity, so the
            // permission lookup below runs as the process account rather than the caller. The Undo
            // at the end restores the caller's identity.
            WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
            FileSystemRights dirPermByUser = 0;
            try
            {
                accountName = VersionCompatible.TryDecodeClaim(accountName);
                List<string> userName = accountName.Split(new string[] { "\\" }, StringSplitOptions.None).ToList();
                string user = userName.Count == 2 ? userName[1] : userName[0];
                string domain = userName.Count == 2 ? userName[0] : "";
                dirPermByUser = Common.GetDirectoryPermissions(user, domain, location);
            }
            catch (Exception exc)
            {
                // An exception leaves dirPermByUser at 0, so both checks below add their messages
                // as well, giving three messages for one failure.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exc.ToString(), SiteActionsSwitch, 724);
                validationMessages.Add(xcAdminResources.MakeSureLocationDoesExistAndInCorrectFormat);
            }

            // Zero means no rights were found; tempLocal picks the wording for the temporary
            // location or for the backup location.
            if (dirPermByUser == 0)
            {
                if (tempLocal)
                {
                    validationMessages.Add(xcAdminResources.MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForTemporarylocation);
                }
                else
                {
                    validationMessages.Add(xcAdminResources.MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForBackupLocation);
                }
            }

            // Only an exact FullControl value passes. A smaller set such as Modify adds one
            // message here, and a zero value gets this message in addition to the one above.
            if (FileSystemRights.FullControl != dirPermByUser)
            {
                if (tempLocal)
                {
                    validationMessages.Add(xcAdminResources.UserDoesNotHaveFullControlPermissionForTemporaryLocation);
                }
                else
                {
                    validationMessages.Add(xcAdminResources.UserDoesNotHaveFullControlPermissionForBackupLocation);
                }
            }
            if (impContext != null)
            {
                impContext.Undo();
            }
        }

        /// <summary>
        /// Deletes the selected items and folders of the source list one at a time with elevated
        /// privileges. It returns param serialized, with TaskDetails holding one error entry per
        /// failed item, or one entry for a failure outside the loop. Unlike the other entry points
        /// it takes the parameters object directly and changes its TaskDetails.
        /// </summary>
        public static string DeleteSourceListItems(MovingSiteParameters param)
        {
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();

            try
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (SPSite sourceSite = new SPSite(param.SourceSiteURL))
                    {
                        // When SourceSiteGuidListItems equals the site collection ID, the root web
                        // is used; otherwise that value is taken as the ID of a subweb to open.
                        SPWeb sourceWeb = sourceSite.ID == param.SourceSiteGuidListItems ? sourceSite.OpenWeb() : sourceSite.OpenWeb(param.SourceSiteGuidListItems);
                        sourceWeb.AllowUnsafeUpdates = true;
                        SPList sourceList = sourceWeb.Lists[param.SourceObjectGuid];

                        // Each entry has its own try, so a failing delete is logged and recorded
                        // while the remaining entries are still attempted.
                        foreach (xcListItems li in param.ListItems)
                        {
                            try
                            {
                                // Entries typed ListItem are looked up in the list by unique ID;
                                // any other type is treated as a folder and removed through the
                                // web by its GUID.
                                if (li.ListItemType == SPDeploymentObjectType.ListItem)
                                {
                                    sourceList.GetItemByUniqueId(li.ItemId).Delete();
                                }
                                else
                                {
                                    sourceWeb.GetFolder(li.ItemId).Delete();
                                }
                            }
                            catch (System.Exception exc)
                            {
                                tsk.Add(new TaskDetailMessages(exc.Message, "LIST", true));
                                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("'{0}' - '{1}'", exc.Message, exc.StackTrace), SiteActionsSwitch);
                            }
                        }
                        // The list and web are updated once after all deletes and unsafe updates
                        // are switched off again. sourceWeb is disposed by hand here because it is
                        // not in a using block.
                        sourceWeb.Lists[param.SourceObjectGuid].Update();
                        sourceWeb.Update();
                        sourceWeb.AllowUnsafeUpdates = false;
                        sourceWeb.Dispose();
                    }
                });
            }
            catch (System.Exception exc)
            {
                tsk.Add(new TaskDetailMessages(exc.Message, "LIST", true));
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("'{0}' - '{1}'", exc.Message, exc.StackTrace), SiteActionsSwitch);
            }
            finally
            {
                param.TaskDetails = tsk.ToArray();
            }
            return Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));
        }
        

        /// <summary>
        /// Appends each string of errList to msgs as an error entry of type destObjType, unless an
        /// entry with exactly the same text is already present, including one added earlier in the
        /// same call. Example: msgs holding 'A' and errList 'A', 'B', 'B' gain one 'B'. The list
        /// passed in is changed and then returned.
        /// </summary>
        public static List<TaskDetailMessages> CollectListSecurityMsgs(List<TaskDetailMessages> msgs, string[] errList, string destObjType)
        {
            foreach (string strErr in errList)
            {
                bool isAdd = true;
                // Every message added here is marked as an error.
                bool IsTaskError = true;
                foreach (TaskDetailMessages record in msgs)
                {
                    if (record.TaskDetailMsg == strErr)
                    {
                        isAdd = false;
                    }
                }
                if (isAdd)
                {
                    msgs.Add(new TaskDetailMessages(strErr, destObjType, IsTaskError));
                }
            }

            return msgs;
        }

        /// <summary>
        /// Writes the list, folder and item permissions held in the parameters to the destination
        /// and returns the parameters with the de-duplicated error texts as TaskDetails. It sets no
        /// identity itself; CopyListSecurity decides whether it runs elevated or impersonated.
        /// </summary>
        public string CopyListSecurityBody(string xmlParam)
        {
            List<TaskDetailMessages> tdColl = new List<TaskDetailMessages>();

            MovingSiteParameters MSP = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));
            string[] errorList = null;

            // For actions other than CopyListItem and MoveListItem, the list-level permissions are
            // written first. The item actions skip this step and leave errorList null.
            if (MSP.Action != MovingSiteParameters.ActionTypes.CopyListItem && MSP.Action != MovingSiteParameters.ActionTypes.MoveListItem)
            {
                errorList = InsertListPermissions(MSP.ListPerm.ListPerms, MSP.DestionationSiteFullURL, MSP.SourceTitle, MSP.ADDestinationUserName);
            }
            else
            {
                // For item actions, the destination URL is replaced by the URL of the target web:
                // the root web, or the subweb whose ID is DestinationSiteGuidListItems. The list
                // name switches to DestinationSiteTitle, so the folder and item calls below open
                // that web and list.
                using (SPSite site = new SPSite(MSP.DestionationSiteFullURL))
                {
                    if (MSP.IsDestinationRootWeb)
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            MSP.DestionationSiteFullURL = web.Url;
                        }
                    }
                    else
                    {
                        using (SPWeb web = site.OpenWeb(MSP.DestinationSiteGuidListItems))
                        {
                            MSP.DestionationSiteFullURL = web.Url;
                        }
                    }
                }

                MSP.SourceTitle = MSP.DestinationSiteTitle;
            }

            // Folder permissions are applied before item permissions, and both use the URL and
            // list name settled above.
            string[] folderErrors = InsertListFolderPermissions(MSP.ListFolderPerm.ListFolderPerms, MSP.DestionationSiteFullURL, MSP.SourceTitle, MSP.ADDestinationUserName);
            string[] itemErrors = InsertListItemPermissions(MSP.ListItemPerm.ListItemPerms, MSP.DestionationSiteFullURL, MSP.SourceTitle, MSP.ADDestinationUserName);

            // The same action test guards the merge of errorList, which is null for item actions.
            if (MSP.Action != MovingSiteParameters.ActionTypes.CopyListItem && MSP.Action != MovingSiteParameters.ActionTypes.MoveListItem)
            {
                tdColl = CollectListSecurityMsgs(tdColl, errorList, MSP.DestionationObjectType);
            }
            // Merging in the order list, folder, item means a text already reported at list level
            // is not repeated for folders or items.
            tdColl = CollectListSecurityMsgs(tdColl, folderErrors, MSP.DestionationObjectType);
            tdColl = CollectListSecurityMsgs(tdColl, itemErrors, MSP.DestionationObjectType);

            MSP.TaskDetails = tdColl.ToArray();

            return Common.SerializeObjectToXML(MSP, typeof(MovingSiteParameters));
        }

        public string CopyListSecurity(string xmlParam)
        {
            string returnValue = "";
            // MSP is deserialized here only to read ADDestinationUserName for impersonation; the
            // body receives the original XML and deserializes it again.
            MovingSiteParameters MSP = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));
            // With the setting missing, empty or "false", the copy runs with elevated privileges.
            // Otherwise it runs while impersonating the destination user, and the impersonation
            // is undone even if CopyListSecurityBody throws.
            if (CoreCommon.getAppSettings("COPYIMPERSONATEUSER").ToLower() == "false" || CoreCommon.getAppSettings("COPYIMPERSONATEUSER") == "")
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    returnValue = CopyListSecurityBody(xmlParam);
                });
            }
            else
            {
                WindowsImpersonationContext impContext = CoreCommon.Impersonate(MSP.ADDestinationUserName);
                try
                {
                    returnValue = CopyListSecurityBody(xmlParam);
                }
                finally
                {
                    if (impContext != null) impContext.Undo();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Running as the destination user, sets Author and Editor of every item and folder in the
        /// named destination list to that user. EnsureUser adds the account to the web if needed
        /// and returns it. The stored value is the user lookup form 'ID;#Name', so ID 15 with
        /// display name 'Name' gives '15;#Name'.
        /// </summary>
        public static void ListItemCreatedByUpdate(string DestionationSiteFullURL, string ListName, string ADDestinationUserName)
        {
            WindowsImpersonationContext impContext = CoreCommon.Impersonate(ADDestinationUserName);

            try
            {
            using (SPSite site = new SPSite(DestionationSiteFullURL))
            {
                using (SPWeb web = site.OpenWeb(GetDestRelativeUrl(DestionationSiteFullURL, site.ServerRelativeUrl)))
                {
                    SPUser user = web.EnsureUser(ADDestinationUserName);
                    string UserValue = user.ID + ";#" + user.Name;
                    SPList li = web.Lists[ListName];

                    // GetFolderItems hands collections of items to the callback, and each
                    // collection is updated through UpdateItemsAuthEd; folders are then updated
                    // separately through li.Folders.
                    SPAccess.GetFolderItems(li, null, (items) =>
                    {
                        UpdateItemsAuthEd(UserValue, items);
                    });

                    foreach (SPListItem fi in li.Folders)
                    {
                        UpdateItemAuthEditor(UserValue, fi);
                    }
                }
            }
            }
            finally
            {
                // The impersonation is undone in finally, so the caller's identity is restored
                // even when the list is missing or an update throws.
                if (impContext != null) impContext.Undo();
            }
        }

        private static void UpdateItemsAuthEd(string UserValue, SPListItemCollection items)
        {
            foreach (SPListItem li in items)
            {
                UpdateItemAuthEditor(UserValue, li);
            }
        }

        /// <summary>
        /// Author and Editor get the same value, and UpdateOverwriteVersion saves without adding a
        /// new version, so this change does not lengthen the item's version history.
        /// </summary>
        private static void UpdateItemAuthEditor(string UserValue, SPListItem item)
        {
            item["Author"] = item["Editor"] = UserValue;
            item.UpdateOverwriteVersion();
        }

        /// <summary>
        /// Passing null as the selection makes the three-argument overload collect every folder in
        /// the list.
        /// </summary>
        public static List<ListItemPermissions> GetListFolderPermsCollection(string sourceURL, string listName)
        {
            return GetListFolderPermsCollection(sourceURL, listName, null);
        }

        /// <summary>
        /// Builds folder permission records by giving each handled folder and the shared
        /// folderPermsList to GetListFolderPermissions. With no selection, a CAML query over the
        /// whole list and its subfolders (RecursiveAll) picks rows whose FSObjType is 1, the value
        /// SharePoint uses for folders. The query's RowLimit comes from GetQueryLimit. With a
        /// selection, only entries typed Folder are read and the others are ignored.
        /// </summary>
        public static List<ListItemPermissions> GetListFolderPermsCollection(string sourceURL, string listName, xcListItems[] listItems)
        {
            List<ListItemPermissions> folderPermsList = new List<ListItemPermissions>();

            using (SPSite siteAtSource = new SPSite(sourceURL))
            {
                using (SPWeb webAtSource = siteAtSource.OpenWeb(GetDestRelativeUrl(sourceURL, siteAtSource.ServerRelativeUrl)))
                {
                    SPList listAtSource = webAtSource.Lists[listName];

                    if (listItems == null)
                    {
                        SPQuery listQuery = new SPQuery();
                        listQuery.RowLimit = Belvovan.SPAccessCore.CoreSPCompatible.GetQueryLimit();
                        listQuery.Query = "<Where><Eq><FieldRef Name=\"FSObjType\"/><Value Type=\"Lookup\">1</Value></Eq></Where>";
                        listQuery.ViewAttributes = "Scope=\"RecursiveAll\"";
                        SPListItemCollection items = listAtSource.GetItems(listQuery);
                        foreach (SPListItem item in items)
                        {
                            // Each folder row is resolved to an SPFolder through its UniqueId.
                            SPFolder fldr = webAtSource.GetFolder(item.UniqueId);
                            GetListFolderPermissions(sourceURL, fldr, folderPermsList);
                        }
                    }
                    else
                    {
                        foreach (xcListItems curSelectedItem in listItems)
                        {
                            if (curSelectedItem.ListItemType == SPDeploymentObjectType.Folder)
                            {
                                SPFolder fldr = webAtSource.GetFolder(curSelectedItem.ItemId);
                                GetListFolderPermissions(sourceURL, fldr, folderPermsList);
                            }
                        }
                    }
                }
            }

            return folderPermsList;
        }

        /// <summary>
        /// With no selection, GetFolderItems walks the list with Scope Recursive, which returns
        /// items but not folders, and only items with unique role assignments are recorded. With a
        /// selection, each non-folder entry goes to GetListItemPermissions without that unique
        /// check here, and a null result is skipped.
        /// </summary>
        public static List<ListItemPermissions> GetListItemPermsCollection(string sourceURL, string listName, xcListItems[] listItems = null)
        {
            List<ListItemPermissions> listItemPerm = new List<ListItemPermissions>();

            using (SPSite siteAtSource = new SPSite(sourceURL))
            {
                using (SPWeb webAtSource = siteAtSource.OpenWeb(GetDestRelativeUrl(sourceURL, siteAtSource.ServerRelativeUrl)))
                {
                    SPList listAtSource = webAtSource.Lists[listName];

                    if (listItems == null)
                    {
                        SPAccess.GetFolderItems(listAtSource, null, (coll) =>
                        {
                            ProcessItemsWithUniquePerms(sourceURL, listName, listItemPerm, coll);
                        }, "Scope=\"Recursive\""); //Get only list items
                    }
                    else
                    {
                        foreach (xcListItems curSelectedItem in listItems)
                        {
                            if (curSelectedItem.ListItemType != SPDeploymentObjectType.Folder)
                            {
                                ListItemPermissions listItemPermission = GetListItemPermissions(sourceURL, listName, curSelectedItem.ItemId);
                                if (listItemPermission != null)
                                {
                                    listItemPerm.Add(listItemPermission);
                                }
                            }
                        }
                    }
                }
            }

            return listItemPerm;
        }

        /// <summary>
        /// Items that inherit permissions from their parent are skipped; each remaining item adds
        /// the record GetListItemPermissions returns.
        /// </summary>
        private static void ProcessItemsWithUniquePerms(string sourceURL, string listName, List<ListItemPermissions> listItemPerm, SPListItemCollection coll)
        {
            foreach (SPListItem item in coll)
            {
                if (item.HasUniqueRoleAssignments)
                {
                    ListItemPermissions listItemPermission = GetListItemPermissions(sourceURL, listName, item.UniqueId);
                    listItemPerm.Add(listItemPermission);
                }
            }
        }

        /// <summary>
        /// Applies folder permission records to the destination list. It returns messages for
        /// records that name no destination folder and for errors reported by InsertPermissions.
        /// DestListItemName must hold the destination folder's GUID as text.
        /// </summary>
        public string[] InsertListFolderPermissions(ListItemPermissions[] perms, string destinationURL, string listName, string user)
        {
            List<string> errorList = new List<string>();

            using (SPSite siteAtDest = new SPSite(destinationURL))
            {
                using (SPWeb webAtDest = siteAtDest.OpenWeb(GetDestRelativeUrl(destinationURL, siteAtDest.ServerRelativeUrl)))
                {
                    SPList destinationList = webAtDest.Lists[listName];
                    foreach (ListItemPermissions folderPerm in perms)
                    {
                        try
                        {
                            Guid folderId = Guid.Empty;
                            // A null or empty DestListItemName leaves folderId empty and yields
                            // the 'not added' message. A text that is not a GUID makes the Guid
                            // constructor throw, and the catch below only logs that case, so it
                            // returns no message.
                            if (folderPerm.DestListItemName != null && folderPerm.DestListItemName != "")
                            {
                                folderId = new Guid(folderPerm.DestListItemName);
                            }
                            if (folderId == Guid.Empty)
                            {
                                errorList.Add("Folder Permissions were not added for " + folderPerm.ListItemName);
                            }
                            else
                            {
                                SPListItem itemAtDest = webAtDest.GetFolder(folderId).Item;

                                // Folders whose record shows inherited permissions are left
                                // unchanged. For the others, BreakRoleInheritance(false) copies no
                                // assignments from the parent, so the folder ends up with only the
                                // assignments InsertPermissions adds.
                                if (folderPerm.HasUniquePermissions)
                                {
                                    itemAtDest.BreakRoleInheritance(false);
                                    {
                                        string[] listItemErrors = InsertPermissions(folderPerm.ItemPermissions, destinationURL, itemAtDest, user);
                                        foreach (string listItemError in listItemErrors)
                                        {
                                            errorList.Add(listItemError);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception exc)
                        {
                            // Errors are logged for the one folder and the loop moves on to the
                            // next record.
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exc.ToString(), SiteActionsSwitch, 725);
                        }
                    }
                    destinationList.Update();
                }
            }            
            
            return errorList.ToArray();
            
        }

        /// <summary>
        /// Updates destination list's list items metadata
        /// </summary>
        public void UpdateListItemMetaData(string xmlParam)
        {
            // The list name comes from DestinationSiteTitle and the association XML is passed as
            // an empty string.
            MovingSiteParameters MSP = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));
            UpdateListItemMetaData(MSP.DestionationSiteFullURL, MSP.DestinationSiteTitle, MSP.Metadata, MSP.CopyDocumentID, string.Empty);
        }

        /// <summary>
        /// Updates destination list's list items metadata
        /// </summary>
        public void UpdateListItemMetaData(string destinationURL, string listName, xcMetadata[] xcItems, bool copyDocId, string associationXml)
        {
            // Any failure in opening the site, web or list or in writing metadata is logged and
            // not rethrown, so the caller gets no signal of it.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                try
                {
                    using (SPSite siteAtDest = new SPSite(destinationURL))
                    {
                        using (SPWeb webAtDest = siteAtDest.OpenWeb(GetDestRelativeUrl(destinationURL, siteAtDest.ServerRelativeUrl)))
                        {
                            SPList listAtDestination = webAtDest.Lists[listName];

                            InsertMetadata(webAtDest, listAtDestination, xcItems, copyDocId);
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exc.ToString(), SiteActionsSwitch, 726);
                }
            });
        }

        private void InsertMetadata(SPWeb web, SPList list, xcMetadata[] xcItems, bool copyDocId)
        {
            // Metadata is copied unless the COPYMETADATA setting is 'false' in any letter case.
            if (CoreCommon.getAppSettings("COPYMETADATA").ToLower() != "false")
            {
                // Entries are handled in array order; a lookup or write that throws ends the loop,
                // leaving later entries unprocessed, and the caller's catch logs it.
                foreach (xcMetadata metaData in xcItems)
                {
                    SPListItem currentItem;
                    // ListItem entries are found by unique ID; every other type is treated as a
                    // folder and taken from the list's Folders collection by the same GUID.
                    if (metaData.ListItemType == SPDeploymentObjectType.ListItem)
                    {
                        currentItem = list.GetItemByUniqueId(metaData.ItemId);
                    }
                    else
                    {
                        currentItem = list.Folders[metaData.ItemId];
                    }

                    InsertMetadataCore(web, currentItem, metaData, copyDocId);
                }
            }
        }
              
        
    }
}
