/*
 * Runs the site-move steps of a migration task, where each public entry point takes a
 * MovingSiteParameters object serialized as XML, does its work under elevated privileges or an
 * impersonated identity, and returns the same parameters re-serialized with TaskDetails filled in.
 * RestoreSiteCollection calls non-public configuration-database and SPSite methods through
 * reflection to create an empty site collection and restore a .BAK file into it. If that fails, it
 * removes the new site and falls back to the public Sites.Restore. It also turns web-application
 * form digest settings off beforehand and restores them in a finally block. It then records the
 * old and new site IDs in the admin database. The delete entry points validate the user and hand
 * off to DeleteSite; DeleteExportFiles removes numbered CAB chunks or an export folder; and
 * ImportSiteBody chooses elevation or impersonation before calling ImportSite.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Datalayer;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Utilities;
using quaveRex.Logic.CommonProcessing;

#endregion

namespace galsaRio.Logic
{
    /// <summary>
    /// SiteActions class
    /// </summary>
    /// <remarks></remarks>
    public partial class SiteActions : IDisposable
    {
        #region Site Content Migration
        /// <summary>
        /// Restores the site collection.
        /// </summary>
        /// <param name="xmlParam"> </param>
        /// <returns> string </returns>
        /// <remarks></remarks>
        public static string RestoreSiteCollection(string xmlParam)
        {
            // Messages gathered here are only returned if the whole elevated block finishes,
            // because any exception inside it propagates out of this method.
            List<TaskDetailMessages> msgs = new List<TaskDetailMessages>();

            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters), false);

            // All site creation, restore, rollback and database work runs inside this delegate
            // under elevated privileges.
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // These hold whatever DisableWebAppDigest returned, so the finally block can hand
                // the same values back to RestoreWAPDigest; they stay false if disabling threw.
                bool belvovanWapDigestOriginal = false;
                bool wapDigestOriginal = false;

                // The destination URL must resolve to a web application before any site is
                // created; otherwise the SharePoint resource message for a failed lookup is
                // thrown.
                if (SPWebApplication.Lookup(new Uri(param.DestionationSiteFullURL)) == null)
                    throw new FileNotFoundException(SPResource.GetString("WebApplicationLookupFailed", new object[] { param.DestionationSiteFullURL }));

                // The same condition guards the digest restore in the finally block, so settings
                // are only put back for web applications whose settings were changed here.
                if (param.IsDestinationFarmSame || !Belvovan.SPAccessCore.SPAccessC.IsBelvovanSubSite())
                {
                    try
                    {
                        belvovanWapDigestOriginal = Details1.DisableWebAppDigest(param.DestionationFarmBelvovanWebApplication, false);
                        wapDigestOriginal = Details1.DisableWebAppDigest(param.DestionationFarmWebApplication, false);
                    }
                    catch(Exception ex)
                    {
                        // Failure to change the digest setting is only traced, and the restore
                        // continues.
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 696);
                    }
                }

                // newGuid is declared outside the try so the ID insert after the finally can use
                // it; that insert is reached only when creation and restore succeed, because every
                // failure here is rethrown.
                Guid newGuid = Guid.Empty;
                // The backup name is derived by trimming trailing C, A and B characters and
                // appending BAK, so "Site.CAB" becomes "Site." and then "Site.BAK".
                try
                {
                // Find out the name or the sitecollection backup file to be restored
                string fileToRestore = param.FileName.TrimEnd('C', 'A', 'B') + "BAK";

                //Webapp
                SPWebApplication webapp = SPWebApplication.Lookup(new Uri(param.DestionationSiteFullURL));

                //Find the correct SPConfigurationDatabase
                object spConfigDB = webapp.GetType().GetProperty("ConfigurationDatabase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(webapp, null);
                // A modifier for four parameters together with the type array selects the
                // CreateSite overload taking web application, content database, server-relative
                // URL and bool.
                ParameterModifier paramModifier = new ParameterModifier(4);
                ParameterModifier[] modifiers = new ParameterModifier[] { paramModifier };
                Type[] types = new Type[] { typeof(SPWebApplication), typeof(SPContentDatabase), typeof(string), typeof(bool) };
                //Content DB
                SPContentDatabase contentDB = new SPContentDatabase();
                // Picks the content database whose Name equals DestinationContentDBName; when none
                // match, contentDB is left as the last database enumerated, or the empty instance
                // if the collection is empty.
                foreach (SPContentDatabase cdb in webapp.ContentDatabases)
                {
                    contentDB = cdb;
                    if (param.DestinationContentDBName == contentDB.Name)
                        break;
                }


                // The non-public CreateSite is invoked with the source's server-relative URL and
                // false, and its return value is the ID of the new, empty site collection.
                newGuid = (Guid)spConfigDB.GetType().GetMethod("CreateSite",
                        BindingFlags.NonPublic | BindingFlags.Instance,
                        Type.DefaultBinder, types, modifiers).Invoke(spConfigDB, new object[] { webapp, contentDB,
                            param.SourceServerRelativeUrl, false });

                // Records the site creation before the restore is attempted.
                msgs.Add(new TaskDetailMessages(param.DestionationSiteFullURL + " " + xcAdminResources.created, "SITE", SPAuditEventType.Copy.ToString(), false));
                try
                {
                    // The new site is opened by the ID returned from CreateSite so the backup is
                    // restored into that exact collection.
                    using (SPSite site = new SPSite(newGuid))
                    {
                        ParameterModifier restoreParamModifier;
                        Type[] restoreTypes;
                        // Newer versions expose a four-parameter Restore whose last two parameters
                        // are by-ref bools, while SPV14 and earlier use the two-parameter form;
                        // the signature chosen here must match the invocation below.
                        if (VersionCompatible.VersionNumber > SPVersion.SPV14)
                        {
                            restoreParamModifier = new ParameterModifier(4);
                            restoreTypes = new Type[] { typeof(string), typeof(bool), typeof(bool).MakeByRefType(), typeof(bool).MakeByRefType() };
                        }
                        else
                        {
                            restoreParamModifier = new ParameterModifier(2);
                            restoreTypes = new Type[] { typeof(string), typeof(bool) };
                        }


                        ParameterModifier[] restoreModifiers = new ParameterModifier[] { restoreParamModifier };

                        // The non-public Restore overload is looked up on the runtime SPSite type
                        // with the signature chosen above.
                        MethodInfo method = site.GetType().GetMethod("Restore",
                                BindingFlags.NonPublic | BindingFlags.Instance,
                                Type.DefaultBinder, restoreTypes, restoreModifiers);
                        // Restore the processed site collection backup file to the new destination site collection
                        if (VersionCompatible.VersionNumber > SPVersion.SPV14)
                        {
                            // These locals only seed the by-ref arguments; Invoke writes any
                            // results back into the argument array, not into these variables.
                            bool masterPage = false;
                            bool customAction = false;
                            // The path joins the backup folder, with any trailing backslash
                            // removed, and the BAK name, so "D:\Backups\" plus "Site.BAK" gives
                            // "D:\Backups\Site.BAK"; the farm web service's
                            // CreateActiveDirectoryAccounts setting is passed as the second
                            // argument.
                            method.Invoke(site, new object[]{param.DestinationBackupFileLocation.TrimEnd('\\') + "\\" + fileToRestore
                                     ,site.WebApplication.Farm.Services.GetValue<SPWebService>().CreateActiveDirectoryAccounts,
                                    masterPage,customAction});
                        }
                        else
                        {
                            method.Invoke(site, new object[]{param.DestinationBackupFileLocation.TrimEnd('\\') + "\\" + fileToRestore
                                ,site.WebApplication.Farm.Services.GetValue<SPWebService>().CreateActiveDirectoryAccounts});
                        }
                        // Adds a user-facing message that the source site was copied to the
                        // destination URL, tagged with the destination object type.
                        msgs.Add(new TaskDetailMessages(xcAdminResources.Source + " \"" + param.SourceTitle + "\" " + xcAdminResources.Site.ToLower() + " " + xcAdminResources.iscopiedtodestination + " (" + param.DestionationSiteFullURL + ")", param.DestionationObjectType, SPAuditEventType.Copy.ToString(), false));
                    }

                }
                catch (Exception ex)
                {
                    // Get the Recently Created Site
                    webapp = SPWebApplication.Lookup(new Uri(param.DestionationSiteFullURL));
                    //Find the correct SPConfigurationDatabase
                    spConfigDB = webapp.GetType().GetProperty("ConfigurationDatabase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(webapp, null);
                    // In the failure path, the reflection setup is rebuilt for a one-parameter
                    // method that takes the site Guid.
                    paramModifier = new ParameterModifier(1);
                    modifiers = new ParameterModifier[] { paramModifier };
                    types = new Type[] { typeof(Guid) };
                    //Remove the Recently Created Site
                    if (newGuid != Guid.Empty)
                    {
                        // Newer than SPV12, the public RemoveSite is used; otherwise the method
                        // named by DELETE_SITE is searched among both public and non-public
                        // members.
                        if (VersionCompatible.VersionNumber > SPVersion.SPV12)
                            spConfigDB.GetType().GetMethod("RemoveSite", BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, types, modifiers).Invoke(spConfigDB, new object[] { newGuid });
                        else
                            spConfigDB.GetType().GetMethod(DELETE_SITE, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, types, modifiers).Invoke(spConfigDB, new object[] { newGuid });
                    }
                    // Restore the Site from the backup file
                    webapp.Sites.Restore(param.DestionationSiteFullURL, param.DestinationBackupFileLocation.TrimEnd('\\') + "\\" + fileToRestore, true);
                    // After the partially created site is removed, the backup is restored with the
                    // public Sites.Restore using overwrite true, and only then is the original
                    // error traced; if this fallback restore throws, that exception propagates
                    // instead and the trace is skipped.
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 697);
                    // The rethrown exception carries only the original message, so the original
                    // stack trace survives only in the trace log.
                    throw new Exception(ex.Message);
                }
                }
                finally
                {
                    if (param.IsDestinationFarmSame || !Belvovan.SPAccessCore.SPAccessC.IsBelvovanSubSite())
                    {
                        try
                        {
                            // Each web application gets back the value stored before the restore,
                            // and this runs whether the restore succeeded or threw.
                            Details1.RestoreWAPDigest(param.DestionationFarmBelvovanWebApplication, belvovanWapDigestOriginal, true);
                            Details1.RestoreWAPDigest(param.DestionationFarmWebApplication, wapDigestOriginal, true);
                        }
                        catch(Exception ex)
                        {
                            // Errors while restoring digest settings are traced and not rethrown,
                            // so they never hide the restore's own exception.
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 698);
                        }
                    }
                }
                //Write the entry so that the Core will come to know what are the ID generated for the Site Collection
                Belvovan.Lib.WebDataManager DataManager = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");
                // Stores the new site ID with the local farm ID against the source site ID through
                // the INSERT_SITE_ID_INTO_SITEINFO statement; the connection is closed in the
                // finally block even when the insert fails.
                try
                {
                    Dictionary<string, object> Params = new Dictionary<string, object>();
                    Params.Add("@NewSiteGuid", newGuid);
                    Params.Add("@FarmGuid", SPFarm.Local.Id);
                    Params.Add("@OldSiteGuid", param.SourceObjectGuid);
                    DataManager.ExecuteSQL("DBCONN", SQL_ID, "INSERT_SITE_ID_INTO_SITEINFO", Params);
                }
                finally
                {
                    if (DataManager != null)
                    {
                        DataManager.CloseAll();
                    }
                }
            });
                        
            // The messages are attached only after the elevated block returns without an
            // exception.
            param.TaskDetails = msgs.ToArray();

            return Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));
        }



        /// <summary>
        /// Deletes the destination site.
        /// </summary>
        /// <param name="xmlParam"> </param>
        /// <returns> string </returns>
        /// <remarks></remarks>
        public static string DeleteDestinationSite(string xmlParam)
        {
            // If DestinationOverwrite is false, this empty list is returned and nothing is
            // deleted.
            List<TaskDetailMessages> msgs = new List<TaskDetailMessages>();

            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters), false);
            // These defaults go back to the caller unchanged when no overwrite happens.
            bool IsOverwriteSiteUsingHostHeader = false;
            string destwebAppUrl = string.Empty;
            if (param.DestinationOverwrite)
            {
                // The configuration root site ID is read before elevation and passed on to
                // DeleteSite.
                Guid currentWebGuid = Belvovan.SPAccessCore.SPAccessC.GetCPConfigurationRootSite().ID;

                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(param.DestionationSiteFullURL))
                    {
                        // Only a "SITE" object type can carry the host-header flag; for webs it is
                        // false.
                        IsOverwriteSiteUsingHostHeader = param.DestionationObjectType == "SITE" && param.DestinationOverwrite ? site.HostHeaderIsSiteName : false;
                        // For host-named site collections, the default-zone URL of the web
                        // application is returned to the caller; otherwise the URL is empty.
                        destwebAppUrl = IsOverwriteSiteUsingHostHeader ? site.WebApplication.GetResponseUri(SPUrlZone.Default).AbsoluteUri : string.Empty;
                        // ValidateUser runs before any deletion, so if it throws, nothing is
                        // removed.
                        ValidateUser(site, param.ADDestinationUserName);
                    }
                    // Both branches make the same DeleteSite call and pass DestinationBackup
                    // through as an argument.
                    if (param.DestinationBackup)
                    {
                        // A "SITE" type maps to SPDeploymentObjectType.Site and any other value
                        // maps to Web; the list returned by DeleteSite replaces msgs.
                        msgs = DeleteSite(param.DestinationBackupFileLocation, param.DestionationObjectGuid.ToString(), param.DestionationSiteURL, param.DestionationObjectType == "SITE" ? SPDeploymentObjectType.Site : SPDeploymentObjectType.Web, param.DestinationBackup,param.TaskID.ToString(),currentWebGuid);
                    }
                    else
                    {
                        msgs = DeleteSite(param.DestinationBackupFileLocation, param.DestionationObjectGuid.ToString(), param.DestionationSiteURL, param.DestionationObjectType == "SITE" ? SPDeploymentObjectType.Site : SPDeploymentObjectType.Web, param.DestinationBackup,param.TaskID.ToString(),currentWebGuid);
                    }
                });
            }
            // The host-header flag and web application URL are copied into the parameters so later
            // steps receive them in the returned XML.
            param.DestinationHostHeaderIsSiteName = IsOverwriteSiteUsingHostHeader;
            param.DestinationFarmWebAppUrl = destwebAppUrl;
            param.TaskDetails = msgs.ToArray();
            // Waits 2.5 seconds before returning, even when nothing was deleted.
            Thread.Sleep(2500);
            return Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Delete Source Site
        /// </summary>
        /// <param name="xmlObject">XML Parameters</param>
        /// <returns></returns>
        public static string DeleteSourceSite(string xmlObject)
        {
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(MovingSiteParameters), false);

            // As in DeleteDestinationSite, the root site ID is read outside the elevated block.
            Guid currentWebGuid = Belvovan.SPAccessCore.SPAccessC.GetCPConfigurationRootSite().ID;

            List<TaskDetailMessages> msgs = new List<TaskDetailMessages>();
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(param.SourceSiteURL))
                {
                    // The site owner login is validated against the source site before DeleteSite
                    // runs.
                    ValidateUser(site, param.SiteOwnerLogin);
                }
                // Source deletion passes the stored object type and BackupBeforeDelete straight to
                // DeleteSite.
                msgs = DeleteSite(param.BackupFileLocation, param.SourceObjectGuid.ToString(), param.SourceSiteURL, param.SourceObjectType, param.BackupBeforeDelete,param.TaskID.ToString(),currentWebGuid);
            });
            param.TaskDetails = msgs.ToArray();
            return Common.SerializeObjectToXML(param, typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Delete Exported Files from Export Destination location
        /// </summary>
        /// <param name="fullPath"> </param>
        /// <param name="compress"> </param>
        /// <remarks></remarks>
        public static void DeleteExportFiles(string fullPath, bool compress)
        {
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Compressed exports are deleted as a chain of CAB files, starting with fullPath
                // and stopping at the first name that does not exist.
                if (compress)
                {
                    int i = 1;
                    while (File.Exists(fullPath))
                    {
                        File.Delete(fullPath);
                        // Each next name keeps everything up to the last ")" and appends a counter
                        // from 1, so "Export(1).CAB" is followed by "Export(1)1.CAB" and then
                        // "Export(1)2.CAB"; the name must contain ")" for the inner loop to stop.
                        string tempFullPath = fullPath.TrimEnd('.', 'C', 'A', 'B');
                        while (!tempFullPath.EndsWith(")", true, CultureInfo.InvariantCulture))
                        {
                            tempFullPath = tempFullPath.Remove(tempFullPath.Length - 1);
                        }
                        fullPath = tempFullPath + i.ToString() + ".CAB";
                        i++;
                    }
                }
                else
                {
                    // Uncompressed exports are one folder deleted recursively; errors here are
                    // only traced, whereas file errors in the compressed branch propagate.
                    try
                    {
                        if (Directory.Exists(fullPath))
                            Directory.Delete(fullPath, true);
                    }
                    catch(Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 699);
                    }
                }
            });
        }

        /// <summary>
        /// Sets Sub Site Permission
        /// </summary>
        /// <param name="xmlParam"> What?parameters </param>
        /// <returns>string</returns>
        public static string DestinationSubSitePermSettings(string xmlParam)
        {
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters), false);

            // Deserializes the parameters, lets SetSubSitePermissionSettings update them, and
            // returns the result as XML.
            return Common.SerializeObjectToXML(SetSubSitePermissionSettings(param), typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Destinations the navigation settings.
        /// </summary>
        /// <param name="xmlParam">The XML param.</param>
        /// <returns>A string of the XML serialized navigation settings</returns>
        public static string DestinationNavigationSettings(string xmlParam)
        {
            MovingSiteParameters siteParams = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters), false);

            // Same pattern as DestinationSubSitePermSettings, with SetNavigationSettings doing the
            // work.
            return Common.SerializeObjectToXML(SetNavigationSettings(siteParams), typeof(MovingSiteParameters));
        }

        /// <summary>
        /// Site Import
        /// </summary>
        /// <param name="xmlParam"> What?parameters </param>
        /// <returns> true </returns>
        /// <remarks></remarks>
        public bool MoveList(string xmlParam)
        {
            MovingSiteParameters Param =
                (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters), false);
            // Waits five seconds before importing; the result of ImportSiteBody is discarded, and
            // true is returned whenever no exception escapes.
            Thread.Sleep(5000);
            ImportSiteBody(Param);
            return true;
        }

        /// <summary>
        /// Import Site Body and Migrate all objects
        /// </summary>
        /// <param name="param"> Param </param>
        /// <returns>SiteActionsParam </returns>
        /// <remarks></remarks>
        public MovingSiteParameters ImportSiteBody(MovingSiteParameters param)
        {
            //Importing site
            MovingSiteParameters par = new MovingSiteParameters();
            // The form digest is validated only under the same farm and subsite condition that
            // RestoreSiteCollection uses for its digest changes.
            if (param.IsDestinationFarmSame|| !Belvovan.SPAccessCore.SPAccessC.IsBelvovanSubSite())
            {
                SPUtility.ValidateFormDigest();
            }

            // An empty COPYIMPERSONATEUSER setting, or "false" in any case, runs the import
            // elevated; any other value impersonates the destination AD user.
            if (CoreCommon.getAppSettings("COPYIMPERSONATEUSER").ToLower() == "false" || CoreCommon.getAppSettings("COPYIMPERSONATEUSER") == "")
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    par = ImportSite(param);
                });
            }
            else
            {
                // Under impersonation, the digest check is repeated inside the try so it runs as
                // the impersonated identity.
                WindowsImpersonationContext impContext = CoreCommon.Impersonate(param.ADDestinationUserName);
                try
                {
                    if (param.IsDestinationFarmSame || !Belvovan.SPAccessCore.SPAccessC.IsBelvovanSubSite())
                    {
                        SPUtility.ValidateFormDigest();
                    }
                    par = ImportSite(param);
                }
                finally
                {
                    // Undo runs even when ImportSite throws, so the thread does not keep the
                    // impersonated identity.
                    if (impContext != null)
                    {
                        impContext.Undo();
                    }
                }
            }
            // Returns the result from ImportSite, or the empty parameters object if ImportSite
            // never assigned one.
            return par;

        }

        #endregion
    }
}
