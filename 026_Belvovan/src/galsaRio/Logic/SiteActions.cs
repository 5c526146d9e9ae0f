/*
 * Copies, moves, backs up and creates SharePoint sites, lists and items. Each public entry point
 * takes an XML string, deserializes it into MovingSiteParameters, does the work and returns the
 * same object serialized back, with TaskDetails messages reporting the result. File imports go
 * through a placeholder: ImportSite(string) adds a file or item to the destination list, exports
 * it, runs the import body, re-imports the exported package, then deletes the placeholder and
 * removes the package and logs. List, file, item and folder imports are redirected to the chosen
 * list or folder by a Started handler that reads CpyLstItmListId and CpyLstItmFolderId, which the
 * import methods set before SPImport.Run. Content database moves use either SPContentDatabase.Move
 * or an internal copier type reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using System.IO;
using System.Xml;
using System.Threading;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.WebControls;
using System.Web;
using Microsoft.SharePoint.Administration;
using System.Reflection;
using Belvovan.Core.Logic.Details;
using System.Diagnostics;
using System.Security.Principal;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;

namespace galsaRio.Logic
{
    public partial class SiteActions : IDisposable
    {
        #region Global Variables
        private bool disposed = false;

        private const string MOVE_SITE_ACTION = "MoveSite";
        private const string COPY_SITE_ACTION = "CopySite";
        private const string MOVE_LIST_ACTION = "MoveList";
        private const string COPY_LIST_ACTION = "CopyList";
        private const string MOVE_LIST_ITEM_ACTION = "MoveListItem";
        private const string COPY_LIST_ITEM_ACTION = "CopyListItem";
        private const string DELETE_SITE = "DeleteSite";

        public const string FOLDER_IMG = "/_layouts/belvovan/images/Folder.png";
        /// <summary>
        /// Same string that CreateSite(MovingSiteParameters) falls back to when a blank template is
        /// requested or no source template is given.
        /// </summary>
        internal const string BLANK_SITE_TEMPLATE = "STS#1";
        internal const string ERROR = "@@@ERROR@@@";
        const string SQL_ID = "SQL";

        /// <summary>
        /// Destination list id read by OnImportListStartedForSingleItem; while it is Guid.Empty
        /// that handler returns without changing where imported content lands.
        /// </summary>
        public System.Guid CpyLstItmListId { get; set; }
        /// <summary>
        /// Destination folder id read by the same handler; Guid.Empty or the list's root folder id
        /// sends content to the root folder. Only the private ImportSite sets it, so
        /// ImportSingleListItem uses whatever value this instance already holds.
        /// </summary>
        public System.Guid CpyLstItmFolderId { get; set; }
        public string SourceListBaseTemplate { get; set; }
        public Dictionary<Guid, Guid> sourceTargetListItemPairs { get; set; }
        public Dictionary<Guid, Guid> ListItemPairs { get; set; }
        public List<string> DestSiteColAllUsersBeforeImprt { get; set; }
        /// <summary>
        /// Filled by the Error handler of the private ImportSite and by exceptions from its Run;
        /// cleared at the start of each import and turned into task details afterwards.
        /// </summary>
        private List<string> importErrors { get; set; }
        private List<string> exportErrors { get; set; }
        public SiteActions.xcMappedListItems[][] MappedListItems;
        public SiteActions.xcListItems[] ListItems;
        #endregion

        /// <summary>
        /// Creates the pair dictionaries and error lists empty, so the import methods can clear
        /// them and add to them without null checks.
        /// </summary>
        public SiteActions()
        {
            sourceTargetListItemPairs = new Dictionary<Guid, Guid>();
            ListItemPairs = new Dictionary<Guid, Guid>();
            importErrors = new List<string>();
            exportErrors = new List<string>();
        }

        //Implementing Dispose pattern..     
        protected virtual void Dispose(bool cleanAll)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Import
        /// <summary>
        /// Runs a whole import request and returns the updated parameters as XML. For file sources
        /// it wraps the import body in a setup and cleanup that add a placeholder to the
        /// destination list and remove it again, and that cleanup runs even when the import body
        /// throws.
        /// </summary>
        public string ImportSite(string xmlParam)
        {
            string rtn = "";

            // Deserializing the request, the import and serializing the result all happen inside
            // the elevated delegate; rtn is assigned there and returned after the delegate
            // completes.
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));

                MovingSiteParameters returnParam = new MovingSiteParameters() { };

                // itmGuid and url identify the placeholder, so the finally block can find and
                // delete it; they keep their empty values unless the source is a file.
                Guid itmGuid = Guid.Empty;
                String url = "";

                // Document and form library items need a file to be added before the import
                if (param.SourceObjectType == SPDeploymentObjectType.File)
                {
                    // A placeholder is only added for file sources; other source types go straight
                    // to the import body.
                    using (SPSite SPSiteTarget = new SPSite(param.DestionationSiteFullURL))
                    {
                        // Holds what DisableWebAppDigest returned, so RestoreWAPDigest in finally
                        // gets it back; it stays false when the condition skips the disable.
                        bool IsWapDigestEnabled = false;

                        // The web application digest is changed only for the same farm or outside
                        // a Belvovan subsite. The same condition guards the restore in finally, so
                        // each change is paired with a restore.
                        if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                            IsWapDigestEnabled = Details1.DisableWebAppDigest(SPSiteTarget);

                        try
                        {
                            using (SPWeb SPWebTarget = SPSiteTarget.OpenWeb(GetDestRelativeUrl(param.DestionationSiteFullURL, SPSiteTarget.ServerRelativeUrl)))
                            {
                                // Lets the object model writes below go ahead on this web during
                                // the request.
                                SPWebTarget.AllowUnsafeUpdates = true;

                                // Add a placeholder file if this is a document library
                                if (SPWebTarget.Lists[param.DestionationObjectGuid] is SPDocumentLibrary)
                                {
                                    SPDocumentLibrary library = (SPDocumentLibrary)SPWebTarget.Lists[param.DestionationObjectGuid];
                                    string fileAddingFullUrl = "";

                                    // With no folder chosen, or the root folder chosen, the
                                    // placeholder goes under the root folder, inside a "1"
                                    // subfolder when SPAccessC.AddFolder1 returns true. Otherwise
                                    // it goes in the chosen folder, under the web URL. For
                                    // example, a root folder "/sites/a/Docs" with AddFolder1 true
                                    // gives the host plus "/sites/a/Docs/1/xcDocItem_xyz0".
                                    if (param.CopyListItemDestFolderId == Guid.Empty || param.CopyListItemDestFolderId == library.RootFolder.UniqueId)
                                        if (SPAccessC.AddFolder1(library))
                                            fileAddingFullUrl = SPSiteTarget.MakeFullUrl(library.RootFolder.ServerRelativeUrl) + "/" + 1 + "/xcDocItem_xyz0";
                                        else
                                            fileAddingFullUrl = SPSiteTarget.MakeFullUrl(library.RootFolder.ServerRelativeUrl) + "/" + "xcDocItem_xyz0";
                                    else
                                        fileAddingFullUrl = SPWebTarget.Url.TrimEnd('/') + "/" + library.Folders[param.CopyListItemDestFolderId].Url + "/xcDocItem_xyz0";

                                    // The placeholder's content is the single character written
                                    // below; Files.Add is called with overwrite true, so an
                                    // existing file at the same URL is replaced.
                                    Stream strm = new MemoryStream();
                                    StreamWriter sw = new StreamWriter(strm);
                                    sw.Write("5");
                                    sw.Flush();

                                    SPFile file = SPWebTarget.Files.Add(fileAddingFullUrl, strm, true);
                                    file.Update();

                                    // With versioning on, the file is checked in as a major
                                    // version. It is checked out first only when its status is
                                    // None, because a check-in needs a checkout.
                                    if (library.EnableVersioning)
                                    {
                                        // code to commit the changes applied to the file (like when modifiying an item via Lists.asmx or the object model).
                                        if (file.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                                        {
                                            file.CheckOut();
                                            file.CheckIn("", SPCheckinType.MajorCheckIn);
                                            file.Update();
                                        }
                                        else
                                        {
                                            file.CheckIn("", SPCheckinType.MajorCheckIn);
                                            file.Update();
                                        }
                                    }
                                    // The file's UniqueId is the placeholder id passed to
                                    // ExportSingleItemBeforeImport; url is kept for deleting the
                                    // file from a non-root folder later.
                                    itmGuid = file.UniqueId;
                                    url = file.Url;

                                    SPWebTarget.Update();
                                }
                                else
                                {
                                    // For lists that are not document libraries, an empty item is
                                    // added and its UniqueId becomes the placeholder id.
                                    SPListItem newItem = SPWebTarget.Lists[param.DestionationObjectGuid].AddItem();

                                    newItem.Update();
                                    itmGuid = newItem.UniqueId;

                                    SPWebTarget.Lists[param.DestionationObjectGuid].Update();

                                    SPWebTarget.Update();
                                }

                                ExportSingleItemBeforeImport(xmlParam, "xc_" + FilterIllegalCharFromFileName(param.DestionationSiteFullURL.Replace("/", "_")) + ".CAB", param.DestinationBackupFileLocation, false, itmGuid);
                            }
                        }
                        finally
                        {
                            // Same condition as the disable above, so the restore runs exactly
                            // when the disable ran.
                            if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                                Details1.RestoreWAPDigest(SPSiteTarget, IsWapDigestEnabled);
                        }
                    }
                }

                // The finally block below runs the cleanup even when ImportSiteBody throws; the
                // exception still leaves the delegate afterwards and the result is not serialized.
                try
                {
                    returnParam = ImportSiteBody(param);
                }
                finally
                {
                    // Remove the placeholder file or item added before the import
                    if (param.SourceObjectType == SPDeploymentObjectType.File)
                    {
                        // Imports the package that was exported before the body ran, using the
                        // same name and DestinationBackupFileLocation, before the placeholder is
                        // deleted.
                        ImportSingleListItem(param, "xc_" + FilterIllegalCharFromFileName(param.DestionationSiteFullURL.Replace("/", "_")) + ".CAB", param.DestinationBackupFileLocation);

                        using (SPSite SPSiteTarget = new SPSite(param.DestionationSiteFullURL))
                        {
                            // A new SPSite and digest disable/restore pair are used for the
                            // deletion, mirroring the setup block.
                            bool IsWapDigestEnabled = false;

                            if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                                IsWapDigestEnabled = Details1.DisableWebAppDigest(SPSiteTarget);

                            try
                            {
                                using (SPWeb SPWebTarget = SPSiteTarget.OpenWeb(GetDestRelativeUrl(param.DestionationSiteFullURL, SPSiteTarget.ServerRelativeUrl)))
                                {
                                    // Failures while deleting are only traced, so the digest
                                    // restore and the log cleanup that follow still run.
                                    try
                                    {
                                        // Delete the item.
                                        if (SPWebTarget.Lists[param.DestionationObjectGuid] is SPDocumentLibrary)
                                        {
                                            SPWebTarget.AllowUnsafeUpdates = true;
                                            // AllowDeletion is saved, forced on for the delete and
                                            // put back afterwards, so the list keeps its own
                                            // setting.
                                            Boolean allowDeletion = SPWebTarget.Lists[param.DestionationObjectGuid].AllowDeletion;

                                            SPWebTarget.Lists[param.DestionationObjectGuid].AllowDeletion = true;

                                            // This branch uses the same root-folder check as
                                            // when the file was added. With any other folder id,
                                            // the file is found by its stored URL within that
                                            // folder.
                                            if (param.CopyListItemDestFolderId == Guid.Empty || param.CopyListItemDestFolderId == SPWebTarget.Lists[param.DestionationObjectGuid].RootFolder.UniqueId)
                                                SPWebTarget.Lists[param.DestionationObjectGuid].GetItemByUniqueId(itmGuid).File.Delete();
                                            else
                                                SPWebTarget.Lists[param.DestionationObjectGuid].Folders[param.CopyListItemDestFolderId].Folder.Files[url].Delete();

                                            // The list is updated with deletion still allowed,
                                            // then the saved flag is written back.
                                            SPWebTarget.Lists[param.DestionationObjectGuid].Update();
                                            SPWebTarget.Lists[param.DestionationObjectGuid].AllowDeletion = allowDeletion;

                                            SPWebTarget.Update();
                                            // Unsafe updates are switched off again once the
                                            // placeholder is gone.
                                            SPWebTarget.AllowUnsafeUpdates = false;
                                        }
                                        else
                                        {
                                            SPWebTarget.AllowUnsafeUpdates = true;
                                            Boolean allowDeletion = SPWebTarget.Lists[param.DestionationObjectGuid].AllowDeletion;
                                            SPWebTarget.Lists[param.DestionationObjectGuid].AllowDeletion = true;

                                            // Removes the placeholder item through the UniqueId
                                            // stored when it was added.
                                            SPWebTarget.Lists[param.DestionationObjectGuid].GetItemByUniqueId(itmGuid).Delete();

                                            SPWebTarget.Lists[param.DestionationObjectGuid].Update();
                                            SPWebTarget.Lists[param.DestionationObjectGuid].AllowDeletion = allowDeletion;

                                            SPWebTarget.Update();
                                            SPWebTarget.AllowUnsafeUpdates = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 690);
                                    }
                                }
                            }
                            finally
                            {
                                if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                                    Details1.RestoreWAPDigest(SPSiteTarget, IsWapDigestEnabled);
                            }
                        }
                    }

                    // Removes the export log, the import log and the package from FileLocation;
                    // any failure is traced and not rethrown.
                    if (param.SourceObjectType == SPDeploymentObjectType.File)
                    {
                        // Delete the logfile of import
                        try
                        {
                            xcSecurity.RunWithElevatedPrivileges(delegate ()
                            {
                                // Paths are "<FileLocation without trailing slash or
                                // backslash>\xc_<filtered name>.CAB", with ".export.log" or
                                // ".import.log" appended for the logs; File.Delete does not throw
                                // when a file is absent.
                                File.Delete(param.FileLocation.TrimEnd('/', '\\') + "\\xc_" + FilterIllegalCharFromFileName(param.DestionationSiteFullURL.Replace("/", "_")) + ".CAB" + ".export" + ".log");
                                File.Delete(param.FileLocation.TrimEnd('/', '\\') + "\\xc_" + FilterIllegalCharFromFileName(param.DestionationSiteFullURL.Replace("/", "_")) + ".CAB" + ".import" + ".log");
                                File.Delete(param.FileLocation.TrimEnd('/', '\\') + "\\xc_" + FilterIllegalCharFromFileName(param.DestionationSiteFullURL.Replace("/", "_")) + ".CAB");
                            });
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 691);
                        }
                    }
                }

                // The parameters returned by ImportSiteBody are serialized; when there is no file
                // placeholder, this is the only step after the body.
                rtn = Common.SerializeObjectToXML(returnParam, typeof(MovingSiteParameters));
            });

            return rtn;
        }

        /// <summary>
        /// Imports a package into the destination list through OnImportListStartedForSingleItem:
        /// fileName at fileLoc, or FileName at FileLocation from param when these are empty.
        /// Compression is on, object identities are not kept and versions are overwritten. Every
        /// exception is traced and none is returned or rethrown.
        /// </summary>
        public void ImportSingleListItem(MovingSiteParameters param, string fileName, string fileLoc)
        {
            // Clears errors left on this instance by an earlier import.
            importErrors.Clear();

            List<TaskDetailMessages> messages = new List<TaskDetailMessages>();

            bool IsBelvovanWapDigestEnabled = false;
            bool IsWapDigestEnabled = false;

            try
            {
                if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                {
                    // Impersonating IntPtr.Zero reverts to the process identity for the digest
                    // validation; Undo in finally brings back the caller's identity even if
                    // validation throws.
                    WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero);
                    try
                    {
                        SPUtility.ValidateFormDigest();
                    }
                    finally
                    {
                        if (ctx != null)
                            ctx.Undo();
                    }

                    // Failures while disabling either digest are swallowed; the flags then stay
                    // false, and false is what gets passed to the restores in finally.
                    try
                    {
                        IsBelvovanWapDigestEnabled = Details1.DisableWebAppDigest(param.DestionationFarmBelvovanWebApplication, true);
                        IsWapDigestEnabled = Details1.DisableWebAppDigest(param.DestionationFarmWebApplication, true);
                    }
                    catch (Exception)
                    {

                    }
                }

                SPImportSettings importSettings = new SPImportSettings();
                // COPYMETADATA equal to "false" in any letter case selects ImportAll, and any
                // other value selects ReplaceAll; SUPPRESSAFTEREVENTS must be "true" in any case
                // to suppress after-events.
                importSettings.UserInfoDateTime = CoreCommon.getAppSettings("COPYMETADATA").ToLower() == "false" ? SPImportUserInfoDateTimeOption.ImportAll : SPImportUserInfoDateTimeOption.ReplaceAll;
                importSettings.SuppressAfterEvents = (CoreCommon.getAppSettings("SUPPRESSAFTEREVENTS").ToLower() == "true");
                if (param.SourceObjectType == SPDeploymentObjectType.List || param.SourceObjectType == SPDeploymentObjectType.File)
                {
                    importSettings.SiteUrl = param.DestionationSiteURL.TrimEnd('/', '\\') + "/" + param.DestinationRelativeURL.TrimStart('/', '\\');
                    importSettings.WebUrl = param.DestinationRelativeURL;
                    // Only the list id is set here; the folder id used by the Started handler is
                    // whatever this instance already holds.
                    this.CpyLstItmListId = param.CopyListItemDestListId;
                }

                // Empty or null arguments fall back to the location and base name carried in
                // param.
                if (string.IsNullOrEmpty(fileLoc))
                    importSettings.FileLocation = param.FileLocation;
                else
                    importSettings.FileLocation = fileLoc;

                if (string.IsNullOrEmpty(fileName))
                    importSettings.BaseFileName = param.FileName;
                else
                    importSettings.BaseFileName = fileName;

                importSettings.FileCompression = true;
                importSettings.RetainObjectIdentity = false;
                importSettings.CommandLineVerbose = false;
                importSettings.UpdateVersions = SPUpdateVersions.Overwrite;
                // The log path is built from the arguments as given:
                // "<fileLoc>\<fileName>.import.log".
                importSettings.LogFilePath = fileLoc + "\\" + fileName + ".import.log";

                SPImport import = new SPImport(importSettings);
                // The handler redirects the package's root objects into the list whose id was
                // stored just above.
                EventHandler<SPDeploymentEventArgs> started = new EventHandler<SPDeploymentEventArgs>(OnImportListStartedForSingleItem);
                import.Started += started;

                // Run and Dispose share one try, so an exception from either is traced here, and
                // the outer catch only sees failures from building the settings.
                try
                {
                    import.Run();
                    import.Dispose();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 692);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 693);
            }
            finally
            {
                // Same condition as the disable, so both web applications get their saved digest
                // state back even after a failure.
                if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                {
                    Details1.RestoreWAPDigest(param.DestionationFarmBelvovanWebApplication, IsBelvovanWapDigestEnabled, true);
                    Details1.RestoreWAPDigest(param.DestionationFarmWebApplication, IsWapDigestEnabled, true);
                }
            }
        }


        /// <summary>
        /// Imports the package param names (FileLocation, FileName) into the destination: a site
        /// or web into DestionationSiteFullURL, a list or items into the destination web (items into
        /// the list and folder chosen, through OnImportListStartedForSingleItem). Import errors are
        /// returned as error task details.
        /// </summary>
        private MovingSiteParameters ImportSite(MovingSiteParameters param)
        {
            // Errors from an earlier run on this instance are dropped before this import collects
            // its own.
            importErrors.Clear();
            List<TaskDetailMessages> messages = new List<TaskDetailMessages>();
            // List, file, item and folder sources are imported into the destination web and
            // redirected to a list; sites and webs are imported at DestionationSiteFullURL.
            bool intoList = param.SourceObjectType == SPDeploymentObjectType.List || param.SourceObjectType == SPDeploymentObjectType.File
                || param.SourceObjectType == SPDeploymentObjectType.ListItem || param.SourceObjectType == SPDeploymentObjectType.Folder;

            SPImportSettings importSettings = new SPImportSettings();
            importSettings.UserInfoDateTime = CoreCommon.getAppSettings("COPYMETADATA").ToLower() == "false" ? SPImportUserInfoDateTimeOption.ImportAll : SPImportUserInfoDateTimeOption.ReplaceAll;
            importSettings.SuppressAfterEvents = (CoreCommon.getAppSettings("SUPPRESSAFTEREVENTS").ToLower() == "true");
            if (intoList)
            {
                importSettings.SiteUrl = param.DestionationSiteURL.TrimEnd('/', '\\') + "/" + param.DestinationRelativeURL.TrimStart('/', '\\');
                importSettings.WebUrl = param.DestinationRelativeURL;
                this.CpyLstItmListId = param.CopyListItemDestListId;
                this.CpyLstItmFolderId = param.CopyListItemDestFolderId;
            }
            else
            {
                // For site or web sources, the full destination URL is the import target and the
                // Started handler is not attached.
                importSettings.SiteUrl = param.DestionationSiteFullURL;
            }
            importSettings.FileLocation = param.FileLocation;
            importSettings.BaseFileName = param.FileName;
            importSettings.FileCompression = param.Compress;
            // Object identities are kept only when they are both requested and marked available.
            importSettings.RetainObjectIdentity = param.RetainObjectIds && param.IsRetainObjectIdsAvaliable;
            importSettings.CommandLineVerbose = false;
            importSettings.UpdateVersions = param.ImportVersion;
            importSettings.IncludeSecurity = param.IncludeSecurity;
            // For example, FileLocation "C:\Exp\" and FileName "pkg.cmp" give
            // "C:\Exp\pkg.cmp.import.log".
            importSettings.LogFilePath = param.FileLocation.TrimEnd('/', '\\') + "\\" + param.FileName + ".import.log";

            SPImport import = new SPImport(importSettings);
            if (intoList)
                import.Started += new EventHandler<SPDeploymentEventArgs>(OnImportListStartedForSingleItem);
            import.Error += delegate (object sender, SPDeploymentErrorEventArgs e) { importErrors.Add(e.ErrorMessage); };
            try
            {
                import.Run();
            }
            catch (Exception ex)
            {
                // An exception from Run is added as one more error instead of propagating; Dispose
                // runs in finally either way.
                importErrors.Add(ex.Message);
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 694);
            }
            finally
            {
                import.Dispose();
            }

            // Every collected error becomes an error message, and the success message is added
            // only when none were collected.
            foreach (string err in importErrors)
                messages.Add(new TaskDetailMessages(err, param.DestionationObjectType, SPAuditEventType.Copy.ToString(), true));
            if (importErrors.Count == 0)
                messages.Add(new TaskDetailMessages(xcAdminResources.Source + " \"" + param.SourceTitle + "\" " + xcAdminResources.iscopiedtodestination + " (" + param.DestionationSiteFullURL + ")", param.DestionationObjectType, SPAuditEventType.Copy.ToString(), false));

            param.TaskDetails = messages.ToArray();
            // The cross-reference is always returned as a new, empty dictionary.
            param.ListItemGuidXref = new SerializableDictionary<Guid, Guid>();
            return param;
        }

        /// <summary>
        /// Places the imported list content under the destination list, or the folder chosen in
        /// it.
        /// </summary>
        private void OnImportListStartedForSingleItem(object sender, SPDeploymentEventArgs e)
        {
            // With no destination list stored, the import keeps its own target parents.
            if (this.CpyLstItmListId == Guid.Empty)
                return;
            // The site URL comes from the running import's settings, which ImportSite or
            // ImportSingleListItem set to the destination web URL.
            SPImportSettings settings = ((SPImport)sender).Settings;
            // OpenWeb() without arguments opens the web that the SPSite URL points to, so the list
            // id is resolved in the destination web.
            using (SPSite site = new SPSite(settings.SiteUrl))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.Lists[this.CpyLstItmListId];
                string target = list.RootFolder.ServerRelativeUrl;
                // Guid.Empty or the root folder's own id keeps the root folder; any other id is
                // looked up as a folder in the web.
                if (this.CpyLstItmFolderId != Guid.Empty && this.CpyLstItmFolderId != list.RootFolder.UniqueId)
                    target = web.GetFolder(this.CpyLstItmFolderId).ServerRelativeUrl;
                // Every root object in the package is re-parented to the same folder URL.
                foreach (SPImportObject root in e.RootObjects)
                    root.TargetParentUrl = target;
            }
        }

        #endregion
        #region Backup

        /// <summary>
        /// Creates the destination under elevated privileges, then waits three seconds inside the
        /// same delegate before serializing the updated parameters.
        /// </summary>
        public static string CreateSite(string xmlParam)
        {
            string rtn = "";
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                MovingSiteParameters ret = CreateSite((MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters)));

                Thread.Sleep(3000);

                rtn = Common.SerializeObjectToXML(ret, typeof(MovingSiteParameters));
            });

            return rtn;
        }
        /// <summary>
        /// Backs up the destination site collection to a .BAK file in
        /// DestinationBackupFileLocation. When updateDigest is true, digests are disabled and
        /// restored around the backup under the same farm or subsite condition. The returned
        /// parameters carry no task messages, so the result is judged by exceptions.
        /// </summary>
        public static string BackupSite(string xmlParam, bool updateDigest)
        {
            List<TaskDetailMessages> messages = new List<TaskDetailMessages>();
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));

            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // The SPSite is only needed to run ValidateUser and is disposed right after it.
                using (SPSite SPSiteTarget = new SPSite(param.DestionationSiteFullURL))
                {
                    ValidateUser(SPSiteTarget, param.ADDestinationUserName);
                }

                bool IsBelvovanWapDigestEnabled = false;
                bool IsWapDigestEnabled = false;
                // Lookup takes the web application from the destination URL; a null result is
                // thrown as FileNotFoundException with the platform's lookup-failed text.
                SPWebApplication webApp = SPWebApplication.Lookup(new Uri(param.DestionationSiteFullURL));

                if (webApp == null)
                {
                    throw new FileNotFoundException(SPResource.GetString("WebApplicationLookupFailed", new object[] { param.DestionationSiteFullURL }));
                }

                if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                {
                    try
                    {
                        // With updateDigest false, both flags stay false and the restore below is
                        // skipped too.
                        if (updateDigest)
                        {
                            IsBelvovanWapDigestEnabled = Details1.DisableWebAppDigest(param.DestionationFarmBelvovanWebApplication, true);
                            IsWapDigestEnabled = Details1.DisableWebAppDigest(param.DestionationFarmWebApplication, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 694);
                    }
                }

                // TrimEnd removes any trailing run of C, A and B characters: "xc_site.CAB" becomes
                // "xc_site." and then "xc_site.BAK", while a name with no extension such as "SLAB"
                // becomes "SLBAK".
                string fileName = param.FileName.TrimEnd(new char[] { 'C', 'A', 'B' }) + "BAK";

                // Backs up to "<backup location without trailing \>\<name>.BAK", overwriting any
                // existing file. The digest restore below runs even if Backup throws.
                try
                {
                    // The third argument overwrites an existing file at "<location without
                    // trailing backslash>\<name>.BAK".
                    webApp.Sites.Backup(param.DestionationSiteFullURL, param.DestinationBackupFileLocation.TrimEnd(new char[] { '\\' }) + "\\" + fileName, true);
                }
                finally
                {
                if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                {
                    try
                    {
                        if (updateDigest)
                        {
                            Details1.RestoreWAPDigest(param.DestionationFarmBelvovanWebApplication, IsBelvovanWapDigestEnabled, true);
                            Details1.RestoreWAPDigest(param.DestionationFarmWebApplication, IsWapDigestEnabled, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 695);
                    }
                }
                }
            });

            // No messages are added on this path, so TaskDetails is an empty array.
            param.TaskDetails = messages.ToArray();

            //Wait till there is no file lock on backup file
            Thread.Sleep(2500);

            return Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Looks up the copier constructor that takes source and target content databases, a site
        /// list and a deleted-site list; GetConstructor returns null when no constructor has that
        /// signature.
        /// </summary>
        public static ConstructorInfo GetSiteCopierConstructor(Type sccType)
        {
            return sccType.GetConstructor(new Type[] { typeof(SPContentDatabase), typeof(SPContentDatabase), typeof(List<SPSite>), typeof(List<SPDeletedSite>) });
        }
        /// <summary>
        /// Builds the copier for a single site, with an empty deleted-site list.
        /// </summary>
        public static Object GetSiteCopierObject(ConstructorInfo sccConstructor, SPContentDatabase FromContentDatabase, SPContentDatabase ToContentDatabase, SPSite site)
        {
            var mySites = new List<SPSite> { site };
            return sccConstructor.Invoke(new Object[] { FromContentDatabase, ToContentDatabase, mySites, new List<SPDeletedSite>() });
        }
        /// <summary>
        /// Reflection Invoke copies by-reference results back into this array, which is where
        /// MoveToAnotherContentDBInvoke reads its failure list after the call.
        /// </summary>
        public static Object[] GetSiteCopierArgs()
        {
            return new Object[] { 0, null, null, null };
        }

        /// <summary>
        /// Uses the public API path; the reflection path is reached only by calling
        /// MoveToAnotherContentDBInvoke directly.
        /// </summary>
        public static string MoveToAnotherContentDB(string xmlParam)
        {
            return MoveToAnotherContentDBAPI(xmlParam);
        }

        /// <summary>
        /// Moves a site collection between content databases by creating an internal copier type by
        /// reflection and calling its Move method. Failures, including a missing type or database,
        /// end up as error task messages, and the method waits 2.5 seconds before returning.
        /// </summary>
        public static string MoveToAnotherContentDBInvoke(string xmlParam)
        {
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));

            List<TaskDetailMessages> messages = new List<TaskDetailMessages>();

            try
            {
                // The assembly is loaded from the full path that CoreCommon.GetDLLFullPath gives
                // for Microsoft.SharePoint.dll.
                Assembly a = Assembly.LoadFile(CoreCommon.GetDLLFullPath("Microsoft.SharePoint.dll"));

                // GetType returns null when the type name is absent; the calls that follow then
                // throw, and the outer catch reports that as a task message.
                Type sccType = a.GetType("Microsoft.SharePoint.Upgrade.SPSiteCollectionCopier");
                SPContentDatabase FromContentDatabase = GetContentDB(param.SourceSiteURL, param.SourceContentDBName);
                SPContentDatabase ToContentDatabase = GetContentDB(param.DestionationSiteFullURL, param.DestinationContentDBName);

                SPSite site = new SPSite(param.SourceSiteURL);
                var sccConstructor = GetSiteCopierConstructor(sccType);
                var sccClassObject = GetSiteCopierObject(sccConstructor, FromContentDatabase, ToContentDatabase, site);
                var args = GetSiteCopierArgs();
                var sccMethod = sccType.GetMethod("Move");

                // When COPYIMPERSONATEUSER is "true", the move runs as the destination AD user;
                // otherwise it runs with elevated privileges.
                if (CoreCommon.getAppSettings("COPYIMPERSONATEUSER").ToLower() == "true")
                {
                    WindowsImpersonationContext ctx = CoreCommon.Impersonate(param.ADDestinationUserName);
                    try
                    {
                        if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                            SPUtility.ValidateFormDigest();
                        // If Invoke throws, Undo still runs and the exception is recorded as a task
                        // message by the outer catch.
                        sccMethod.Invoke(sccClassObject, args);
                    }
                    finally
                    {
                        if (ctx != null)
                            ctx.Undo();
                    }
                }
                else
                {
                    // The digest is validated before elevating, under the same farm or subsite
                    // condition as the impersonated branch.
                    if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                        SPUtility.ValidateFormDigest();
                    xcSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        sccMethod.Invoke(sccClassObject, args);
                    });
                }

                // With the four-slot array from GetSiteCopierArgs, the args.Length > 2 branch is
                // the one taken, and it reads args[2].
                var failedSites = new Dictionary<SPSite, string>();
                if (args.Length == 1)
                {
                    failedSites = (Dictionary<SPSite, string>)args[0];
                }
                if (args.Length == 2)
                {
                    failedSites = (Dictionary<SPSite, string>)args[1];
                }
                if (args.Length > 2)
                {
                    failedSites = (Dictionary<SPSite, string>)args[2];
                }

                // An empty failure list produces the success message and the IIS reset notice;
                // otherwise each failure's text becomes one error message.
                if (failedSites.Count <= 0)
                {
                    messages.Add(new TaskDetailMessages(xcAdminResources.Source + " \"" + param.SourceTitle + "\" " + xcAdminResources.Site.ToLower() + " " + xcAdminResources.iscopiedtodestination + " (" + param.DestionationSiteFullURL + ")", param.DestionationObjectType, SPAuditEventType.SecGroupMemberDel.ToString(), false));
                    messages.Add(new TaskDetailMessages("IIS Reset may be required in order to view completion of Move to Content DB", SPAuditEventType.SecRoleDefCreate.ToString(), false));
                }
                else
                {
                    foreach (KeyValuePair<SPSite, string> failItem in failedSites)
                    {
                        messages.Add(new TaskDetailMessages(failItem.Value, SPAuditEventType.SecRoleDefCreate.ToString(), true));
                    }
                }
            }
            catch (Exception ex)
            {
                // Reflection Invoke wraps the copier's own exception, so the inner exception is
                // reported when there is one.
                messages.Add(new TaskDetailMessages((ex.InnerException ?? ex).ToString(), SPAuditEventType.SecRoleDefCreate.ToString(), true));
            }

            param.TaskDetails = messages.ToArray();

            // Serialized before the pause, so the wait only delays the return.
            string ret = Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));

            //Wait till there is no file lock on backup file
            Thread.Sleep(2500);

            return ret;
        }

        /// <summary>
        /// Moves the source site collection to the named content database through
        /// SPContentDatabase.Move, as the destination user or with elevated privileges. Success is
        /// judged afterwards by which database the site reports, not by the failure list.
        /// </summary>
        public static string MoveToAnotherContentDBAPI(string xmlParam)
        {
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));

            List<TaskDetailMessages> messages = new List<TaskDetailMessages>();

            try
            {
                Dictionary<SPSite, string> failedSites = new Dictionary<SPSite, string>();
                // GetContentDB throws ArgumentException when no database has that name; the catch
                // below turns it into an error message.
                SPContentDatabase ToContentDatabase = GetContentDB(param.DestionationSiteFullURL, param.DestinationContentDBName);

                // The source SPSite is disposed after the move, and a fresh one is opened below to
                // read its database.
                using (var site = new SPSite(param.SourceSiteURL))
                {
                    var sites = new List<SPSite>();
                    sites.Add(site);

                    if (CoreCommon.getAppSettings("COPYIMPERSONATEUSER").ToLower() == "true")
                    {
                        WindowsImpersonationContext ctx = CoreCommon.Impersonate(param.ADDestinationUserName);
                        try
                        {
                            if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                                SPUtility.ValidateFormDigest();
                            // Move fills failedSites through its out parameter, and the finally
                            // block undoes the impersonation even if Move throws.
                            site.ContentDatabase.Move(ToContentDatabase, sites, out failedSites);
                        }
                        finally
                        {
                            if (ctx != null)
                                ctx.Undo();
                        }
                    }
                    else
                    {
                        if (param.IsDestinationFarmSame || !SPAccessC.IsBelvovanSubSite())
                            SPUtility.ValidateFormDigest();
                        xcSecurity.RunWithElevatedPrivileges(delegate ()
                        {
                            site.ContentDatabase.Move(ToContentDatabase, sites, out failedSites);
                        });
                    }
                }

                // Reopens the source URL and compares database names: if "DB2" is requested and
                // the site now reports "DB2", the copy counts as successful.
                bool IsCopySuccess = false;
                using (SPSite SPSiteTarget = new SPSite(param.SourceSiteURL))
                {
                    if (SPSiteTarget.ContentDatabase.Name == ToContentDatabase.Name)
                        IsCopySuccess = true;
                }

                // When the names differ, each entry in failedSites becomes an error message; with
                // an empty failure list, no message is added at all.
                if (IsCopySuccess)
                {
                    messages.Add(new TaskDetailMessages(xcAdminResources.Source + " \"" + param.SourceTitle + "\" " + xcAdminResources.Site.ToLower() + " " + xcAdminResources.iscopiedtodestination + " (" + param.DestionationSiteFullURL + ")", param.DestionationObjectType, SPAuditEventType.SecGroupMemberDel.ToString(), false));
                    messages.Add(new TaskDetailMessages("IIS Reset is Required in order to view completion of Move to Content DB", SPAuditEventType.SecRoleDefCreate.ToString(), false));
                }
                else
                {
                    foreach (KeyValuePair<SPSite, string> failItem in failedSites)
                    {
                        messages.Add(new TaskDetailMessages(failItem.Value, SPAuditEventType.SecRoleDefCreate.ToString(), true));
                    }
                }
            }
            catch (Exception ex)
            {
                messages.Add(new TaskDetailMessages((ex.InnerException ?? ex).ToString(), SPAuditEventType.SecRoleDefCreate.ToString(), true));
            }

            param.TaskDetails = messages.ToArray();

            string ret = Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));

            //Wait till there is no file lock on backup file
            Thread.Sleep(2500);

            return ret;
        }

        /// <summary>
        /// Finds a content database by exact, case-sensitive name among the content databases of
        /// the web application that serves SiteFullURL.
        /// </summary>
        public static SPContentDatabase GetContentDB(string SiteFullURL, string dbName)
        {
            SPWebApplication webApp = SPWebApplication.Lookup(new Uri(SiteFullURL));

            object SPWebApp = webApp.GetType().GetProperty("ConfigurationDatabase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(webApp, null);

            SPContentDatabase db = new SPContentDatabase();

            //Loop through all the content databases in the current web application
            foreach (SPContentDatabase contentDB in webApp.ContentDatabases)
            {
                // The loop stops at the first name match; without a match, db is left on the last
                // database scanned.
                db = contentDB;
                if (dbName == db.Name)
                    break;
            }

            // Any name mismatch after the loop is thrown as ArgumentException, so callers never
            // get a different database back.
            if (dbName != db.Name)
                throw new ArgumentException("Content database not found: " + dbName, "dbName");

            return db;
        }
        /// <summary>
        /// Creates the destination of a copy or move: a site collection when the destination is a
        /// web application (or a site collection to overwrite), otherwise a site at
        /// DestionationSiteFullURL, from the source template (or the blank one) with unique
        /// permissions. The result is reported in the task details.
        /// </summary>
        public static MovingSiteParameters CreateSite(MovingSiteParameters param)
        {
            // A web application destination, or an existing site collection to overwrite, is
            // handled by CreateSiteCollection instead of adding a web.
            if (param.DestionationObjectType == "WAP" || (param.DestionationObjectType == "SITE" && param.DestinationOverwrite))
                return CreateSiteCollection(param);

            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            string fullUrl = param.DestionationSiteFullURL.TrimEnd('/');
            string leaf = fullUrl.Substring(fullUrl.LastIndexOf('/') + 1);
            // The blank template is used when it is requested or when the source template is null
            // or empty.
            string template = param.UseBlankSiteTemplate || string.IsNullOrEmpty(param.SourceWebTemplate) ? "STS#1" : param.SourceWebTemplate;
            // An empty destination title falls back to the source title.
            string title = string.IsNullOrEmpty(param.DestinationSiteTitle) ? param.SourceTitle : param.DestinationSiteTitle;
            try
            {
                using (SPSite site = new SPSite(param.DestionationSiteURL))
                using (SPWeb parent = site.OpenWeb(GetDestRelativeUrl(param.DestionationSiteURL, site.ServerRelativeUrl)))
                {
                    parent.AllowUnsafeUpdates = true;
                    // The web is added under the parent at DestionationSiteURL with an empty
                    // description and unique permissions; a source LCID of 0 takes the parent
                    // web's language.
                    using (SPWeb web = parent.Webs.Add(leaf, title, "", param.SourceSiteLCID == 0 ? (uint)parent.Language : param.SourceSiteLCID, template, true, false))
                    {
                        // The new web's id is stored in the parameters returned to the caller.
                        param.DestionationObjectGuid = web.ID;
                    }
                    parent.AllowUnsafeUpdates = false;
                }
                // The success message names the title actually used and the full destination URL.
                tsk.Add(new TaskDetailMessages(xcAdminResources.Site + " \"" + title + "\" (" + param.DestionationSiteFullURL + ")", param.DestionationObjectType, SPAuditEventType.Copy.ToString(), false));
            }
            catch (Exception ex)
            {
                // Creation failures are traced and reported as an error message instead of
                // propagating.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 696);
                tsk.Add(new TaskDetailMessages(ex.Message, param.DestionationObjectType, SPAuditEventType.Copy.ToString(), true));
            }
            param.TaskDetails = tsk.ToArray();
            return param;
        }

        /// <summary>
        /// The login names of the site collection administrators of the web's site collection.
        /// </summary>
        public static List<string> GetSiteCollectionAdmins(SPWeb web)
        {
            List<string> admins = new List<string>();
            // Only users flagged IsSiteAdmin are kept; an empty list means no user in SiteUsers
            // has that flag.
            foreach (SPUser user in web.SiteUsers)
            {
                if (user.IsSiteAdmin)
                    admins.Add(user.LoginName);
            }
            return admins;
        }
        #endregion
    }
}
