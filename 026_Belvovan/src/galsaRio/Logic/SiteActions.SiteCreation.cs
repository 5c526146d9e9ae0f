/*
 * Creates the destination site for a site move or copy, either as a new web under an existing web
 * or as a new site collection, and then applies follow-up settings such as site admin, navigation
 * and permission messages. Both creation paths run elevated, turn off form digest on the two
 * destination web applications before creating, and restore it in a finally block. After creation
 * they remove child webs that SharePoint made from the template, and delete two named lists when
 * the root web's language is Dutch. GetDestRelativeUrl turns a full destination URL into a URL
 * relative to a parent web, and the creation, navigation, GUID lookup and delete paths all use it.
 * The creation and settings methods each replace param.TaskDetails with their own messages, so a
 * caller sees only the last step's messages.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Belvovan.CPCommon;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Linq;
using System.Security.Permissions;
using System.Diagnostics;
using Belvovan.Datalayer;
using Microsoft.SharePoint.Deployment;
using System.Resources;
using System.ComponentModel;
using Microsoft.SharePoint.Navigation;
using System.Security.Principal;
using System.Globalization;
using System.Reflection;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client;
using Query = Microsoft.SharePoint.SPQuery;
using mivaTec;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Details = Belvovan.Core.Logic.Details;
using Microsoft.SharePoint.Client.Taxonomy;
using TermStore = Microsoft.SharePoint.Client.Taxonomy.TermStore;
using Term = Microsoft.SharePoint.Client.Taxonomy.Term;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;

namespace galsaRio.Logic
{
    public partial class SiteActions : IDisposable
    {
        /// <summary>
        /// Adds the new web under a parent web in the destination site collection, using the source
        /// template or the blank template. Any failure is logged, recorded as an error message in
        /// param.TaskDetails and rethrown to the caller.
        /// </summary>
        private static MovingSiteParameters CreateSubSite(MovingSiteParameters param)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "In CreateSubSite", SiteActionsSwitch);
            // The messages are copied to param.TaskDetails in the finally block, so the caller
            // gets them even when the method rethrows.
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            SPWebCollection Webs = null;
            // These hold the digest state returned by DisableWebAppDigest, so the finally block
            // can hand it back to RestoreWAPDigest.
            bool webAppHolder = false;
            bool destinationSiteWebAppHolder = false;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // Digest is switched off only when the destination farm is the same or the
                    // SPAccessC sub-site check returns false. The finally block tests the same
                    // condition before restoring.
                    if (param.IsDestinationFarmSame || SPAccessC.IsBelvovanSubSite() == false)
                    {
                        try
                        {
                            // Failures while disabling digest are swallowed and creation still
                            // goes ahead. In that case the holders keep the value false.
                            webAppHolder = Details.Details1.DisableWebAppDigest(param.DestionationFarmBelvovanWebApplication, false);
                            destinationSiteWebAppHolder = Details.Details1.DisableWebAppDigest(param.DestionationFarmWebApplication, false);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    try
                    {
                    using (SPSite site = new SPSite(param.DestionationSiteURL))
                    {
                        site.CatchAccessDeniedException = true;

                        SPWeb web;
                        // Chooses the parent web. "SITE" opens the web addressed by
                        // DestionationSiteURL. "WEB" without overwrite opens the web with
                        // DestionationObjectGuid. Every other case, including "WEB" with
                        // overwrite, falls back to the web addressed by the URL.
                        if (param.DestionationObjectType == "SITE")
                            web = site.OpenWeb();
                        else if (param.DestionationObjectType == "WEB" && param.DestinationOverwrite == false)
                            web = site.OpenWeb(param.DestionationObjectGuid);
                        else
                            web = site.OpenWeb();

                        // The parent web is opened by hand rather than in a using block, so the
                        // finally block below disposes it on both success and failure.
                        try
                        {
                            web.AllowUnsafeUpdates = true;
                            Webs = web.Webs;
                            string siteTemplateName = param.SourceWebTemplate;
                            if (param.UseBlankSiteTemplate)
                                siteTemplateName = BLANK_SITE_TEMPLATE;

                            string destRelativeUrl;
                            destRelativeUrl = GetDestRelativeUrl(param.DestionationSiteFullURL, web.ServerRelativeUrl);
                            // The new web gets an empty description and the source LCID. It gets
                            // unique permissions only when IncludeSecurity is All. The last
                            // argument is false, so the URL is not converted into a web if a
                            // folder already exists there.
                            using (SPWeb newWeb = Webs.Add(destRelativeUrl, param.SourceTitle, "", param.SourceSiteLCID, siteTemplateName, (param.IncludeSecurity == SPIncludeSecurity.All) ? true : false, false))
                            {
                                newWeb.AllowUnsafeUpdates = true;
                                // The code waits two seconds after creation before it removes the
                                // child webs that the template created.
                                System.Threading.Thread.Sleep(2000);
                                // if copying or moving site, delete sub sites and lists created by sharepoint
                                DeleteSubSites(newWeb.Webs);
                                // The language comes from the root web's LCID. Only a culture
                                // whose English name starts with "Dutch" triggers the list
                                // removal, and each list is deleted only if ListExists finds it.
                                // Errors here are logged but not rethrown, so the new web is still
                                // kept.
                                CultureInfo culture = new CultureInfo((int)newWeb.Site.RootWeb.Language);
                                try
                                {
                                    if (culture.EnglishName.StartsWith("Dutch"))
                                    {
                                        if (ListExists(newWeb, "Gedeelde documenten"))
                                            newWeb.Lists.Delete(newWeb.Lists["Gedeelde documenten"].ID);
                                        if (ListExists(newWeb, "documenten"))
                                            newWeb.Lists.Delete(newWeb.Lists["documenten"].ID);
                                    }
                                }
                                catch (Exception ex) { LoggingUtil.WriteTrace(TraceLevel.Error, "Error while deleting the list for " + culture.EnglishName + "  language pack: " + ex.ToString(), SiteActionsSwitch, 712); }

                                // Persists the changes to the new web before AllowUnsafeUpdates is
                                // turned off again.
                                newWeb.Update();
                                newWeb.AllowUnsafeUpdates = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged here with its own trace id, then rethrown to the
                            // outer catch, which adds the task message.
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 713);
                            throw;
                        }
                        finally
                        {
                            web.Dispose();
                        }
                    }
                    }
                    finally
                    {
                            // Restoring in finally puts the digest back even when creating the web
                            // threw. Restore errors are swallowed, so they never replace the
                            // original exception.
                            if (param.IsDestinationFarmSame || SPAccessC.IsBelvovanSubSite() == false)
                            {
                                try
                                {
                                    Details.Details1.RestoreWAPDigest(param.DestionationFarmBelvovanWebApplication, webAppHolder, true);
                                    Details.Details1.RestoreWAPDigest(param.DestionationFarmWebApplication, destinationSiteWebAppHolder, true);
                                }
                                catch (Exception)
                                {
                                }
                            }
                    }
                });
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                // The exception message becomes an error entry of type "WEB". The full text goes
                // to the trace, and the exception is rethrown.
                tsk.Add(new TaskDetailMessages(ex.Message, "WEB", true));
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 714);
                throw;
            }
            finally
            {
                param.TaskDetails = tsk.ToArray();
            }

            return param;
        }
        /// <summary>
        /// Deletes each web in the collection depth first. Descendants are removed before their
        /// parent, so every web has no sub-webs left when Delete is called on it. Each web is
        /// disposed once it is deleted.
        /// </summary>
        private static void DeleteSubSites(SPWebCollection webs)
        {
            foreach (SPWeb eachWeb in webs)
            {
                if (eachWeb.Webs.Count > 0)
                {
                    DeleteSubSites(eachWeb.Webs);
                }
                eachWeb.AllowUnsafeUpdates = true;
                eachWeb.Delete();
                eachWeb.AllowUnsafeUpdates = false;
                eachWeb.Dispose();
            }
        }
        /// <summary>
        /// Creates a new site collection at DestionationSiteFullURL. If a content database is
        /// named, it goes into that database through a non-public Add overload found by reflection.
        /// Otherwise it uses the public Sites.Add and lets SharePoint pick the database. On success
        /// it adds a "created" message. On failure it adds an error message and rethrows.
        /// </summary>
        public static MovingSiteParameters CreateSiteCollection(MovingSiteParameters param)
        {
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // Unlike CreateSubSite, the first web application's digest is switched off
                    // directly through FormDigestSettings.Enabled. Its earlier value is saved here
                    // and written back in the finally block.
                    bool webAppHolder = false;
                    bool destinationSiteWebAppHolder = false;
                    if (param.IsDestinationFarmSame || SPAccessC.IsBelvovanSubSite() == false)
                    {
                        try
                        {
                            webAppHolder = param.DestionationFarmBelvovanWebApplication.FormDigestSettings.Enabled;
                            param.DestionationFarmBelvovanWebApplication.FormDigestSettings.Enabled = false;
                            destinationSiteWebAppHolder = Details.Details1.DisableWebAppDigest(param.DestionationFarmWebApplication, false);

                        }
                        catch (Exception ex)
                        {
                            // A failure while switching digest off is logged and creation
                            // continues.
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 715);
                        }
                    }
                    // The owner is the AD destination user by default. For "WAP", "SITE" and "WEB"
                    // destinations, the SharePoint user name replaces it whenever the two names
                    // differ.
                    string OwnerLoginName = param.ADDestinationUserName;
                    if (param.DestionationObjectType == "WAP" || param.DestionationObjectType == "SITE" || param.DestionationObjectType == "WEB")
                    {
                        if (param.SPDestinationUserName != param.ADDestinationUserName)
                            OwnerLoginName = param.SPDestinationUserName;
                    }

                    string siteTemplateName = param.SourceWebTemplate;
                    if (param.UseBlankSiteTemplate)
                        siteTemplateName = BLANK_SITE_TEMPLATE;
                    // Holds the display name of the chosen content database, which is only used in
                    // the error message. It stays empty when SharePoint chooses the database or
                    // when the code fails before a database is picked.
                    string sourceConDBName = "";
                    try
                    {
                        // A specific database name takes the reflection path. The
                        // LetSharePointChoose value takes the public Sites.Add overload.
                        if (param.DestinationContentDBName != xcAdminResources.LetSharePointChoose)
                        {
                            ParameterModifier paramMods;
                            // The ParameterModifier length depends on the version: 16 for SPV14,
                            // 17 for SPV15 and 15 otherwise. The default of 15 matches the 15
                            // types in the explicit signature below.
                            switch (VersionCompatible.VersionNumber)
                            {
                                case SPVersion.SPV14:
                                    paramMods = new ParameterModifier(16);
                                    break;
                                case SPVersion.SPV15:
                                    paramMods = new ParameterModifier(17);
                                    break;
                                default:
                                    paramMods = new ParameterModifier(15);
                                    break;
                            }

                            ParameterModifier[] paramModsArray = new ParameterModifier[] { paramMods };

                            Type[] addParms;
                            // For SPV14 and later, VersionCompatible supplies the parameter types.
                            // Older versions use the listed signature: the content database, three
                            // strings, a uint LCID, nine strings and a bool.
                            if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                            {
                                addParms = VersionCompatible.GetCreatingSiteColParamTypes();
                            }
                            else
                            {
                                addParms = new Type[] 
                                                {typeof(SPContentDatabase), 
                                                typeof(string),
                                                typeof(string),
                                                typeof(string), 
                                                typeof(uint), 
                                                typeof(string), 
                                                typeof(string),
                                                typeof(string),
                                                typeof(string), 
                                                typeof(string),
                                                typeof(string),
                                                typeof(string),
                                                typeof(string),
                                                typeof(string),
                                                typeof(bool)};
                            }

                            // Looks up the non-public "Add" method on the runtime type of the
                            // Sites collection that matches those parameter types. Type.GetMethod
                            // returns null when nothing matches.
                            MethodInfo methodInfoObj = param.DestionationFarmWebApplication.Sites.GetType().GetMethod("Add",
                                                             BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic,
                                                             Type.DefaultBinder,//binder        
                                                             addParms,//Value types of the parameters    
                                                             paramModsArray //ParameterModifier Array 
                                                             );

                            // Every database is assigned before the name test, so if no name
                            // matches, the last database enumerated is used. For example, with
                            // databases A, B and C and the name "X", C is used. With the name "B",
                            // the loop stops at B. If the collection is empty, the placeholder
                            // instance created here remains.
                            SPContentDatabase destinationContentDB = new SPContentDatabase();
                            foreach (SPContentDatabase db in param.DestionationFarmWebApplication.ContentDatabases)
                            {
                                destinationContentDB = db;
                                if (param.DestinationContentDBName == db.Name)
                                    break;
                            }
                            sourceConDBName = destinationContentDB.DisplayName;

                            object NewSite = null;
                            // From SPV14 on, the experience version is read from the source object
                            // and creation goes through VersionCompatible. The older path invokes
                            // the method directly with 15 arguments in the order of addParms,
                            // passing OwnerLoginName in two slots.
                            if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                            {
                                int experienceVersion = CoreSPCompatible.GetExperienceVersion(param.SourceObjectGuid);
                                NewSite = VersionCompatible.CreateNewSiteCollectionInSelectedDB(methodInfoObj, param.DestionationFarmWebApplication, destinationContentDB, param.DestionationSiteFullURL, param.SourceTitle, param.SourceSiteLCID, siteTemplateName, OwnerLoginName, param.DestinationHostHeaderIsSiteName, experienceVersion);
                            }
                            else
                            {
                                NewSite = methodInfoObj.Invoke(param.DestionationFarmWebApplication.Sites,
                                 new object[] { destinationContentDB, param.DestionationSiteFullURL, param.SourceTitle, "", param.SourceSiteLCID, siteTemplateName, OwnerLoginName, OwnerLoginName, "", null, null, null, null, null, false });
                            }

                            // Clean-up runs only when the call returned a site object. That object
                            // is not in a using block, so it is disposed explicitly after the
                            // Dutch list step.
                            if (NewSite != null)
                            {
                                SPSite site = ((SPSite)NewSite);
                                // if copying or movingsite, delete sub sites and lists created by sharepoint
                                DeleteChildSites(site);
                                CultureInfo culture = new CultureInfo((int)site.RootWeb.Language);
                                try
                                {
                                    if (culture.EnglishName.StartsWith("Dutch"))
                                    {
                                        if (ListExists(site.RootWeb, "Gedeelde documenten"))
                                            site.RootWeb.Lists.Delete(site.RootWeb.Lists["Gedeelde documenten"].ID);
                                        if (ListExists(site.RootWeb, "documenten"))
                                            site.RootWeb.Lists.Delete(site.RootWeb.Lists["documenten"].ID);
                                    }
                                }
                                catch (Exception ex) { LoggingUtil.WriteTrace(TraceLevel.Error, "Error while deleting the list for " + culture.EnglishName + "  language pack: " + ex.ToString(), SiteActionsSwitch, 716); }
                                site.Dispose();
                            }

                        }
                        else
                        {
                            // The public overload passes the source compatibility level and the
                            // host-header flag. Here each list deletion is followed by a
                            // RootWeb.Update call, and the using block disposes the site.
                            using (SPSite site = param.DestionationFarmWebApplication.Sites.Add(param.DestionationSiteFullURL, param.SourceTitle, "", param.SourceSiteLCID, param.SourceCompatabilityLevel, siteTemplateName, OwnerLoginName, OwnerLoginName, "", null, null, null, param.DestinationHostHeaderIsSiteName))
                            {
                                // if copying or moving site, delete sub sites and lists created by sharepoint
                                DeleteChildSites(site);
                                CultureInfo culture = new CultureInfo((int)site.RootWeb.Language);
                                try
                                {
                                    if (culture.EnglishName.StartsWith("Dutch"))
                                    {
                                        if (ListExists(site.RootWeb, "Gedeelde documenten"))
                                        {
                                            site.RootWeb.Lists.Delete(site.RootWeb.Lists["Gedeelde documenten"].ID);
                                            site.RootWeb.Update();
                                        }
                                        if (ListExists(site.RootWeb, "documenten"))
                                        {
                                            site.RootWeb.Lists.Delete(site.RootWeb.Lists["documenten"].ID);
                                            site.RootWeb.Update();
                                        }
                                    }
                                }
                                catch (Exception ex) { LoggingUtil.WriteTrace(TraceLevel.Error, "Error while deleting the list for " + culture.EnglishName + "  language pack: " + ex.ToString(), SiteActionsSwitch, 717); }
                            } // using (SPSite site                            
                        } // if (param.DestinationContentDBName != xcAdminResources.LetSharePointChoose)
                    } // try
                    catch (Exception ex)
                    {
                        // Every creation error is wrapped in a new exception whose message holds
                        // the full original text plus the database display name. The name is blank
                        // when SharePoint chose the database.
                        throw new Exception(ex.ToString() + ". Creating Site Collection on " + sourceConDBName + " failed.");
                    }
                    finally
                    {
                        // Restores both digest settings whether or not creation succeeded. A
                        // failure here is only logged, so it does not hide the creation outcome.
                        if (param.IsDestinationFarmSame || SPAccessC.IsBelvovanSubSite() == false)
                        {
                            try
                            {
                                param.DestionationFarmBelvovanWebApplication.FormDigestSettings.Enabled = webAppHolder;
                                Details.Details1.RestoreWAPDigest(param.DestionationFarmWebApplication, destinationSiteWebAppHolder, true);

                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 718);
                            }
                        }
                    }
                });
                // The success message is only reached when the elevated block finished without
                // throwing.
                System.Threading.Thread.Sleep(2000);

                tsk.Add(new TaskDetailMessages(param.DestionationSiteFullURL + " " + xcAdminResources.created, "SITE", SPAuditEventType.SecGroupMemberDel.ToString(), false));
            }
            catch (Exception ex)
            {
                // Records the error as a "SITE" message, logs the full exception and rethrows. The
                // finally block still copies the messages into param.
                tsk.Add(new TaskDetailMessages(ex.Message, "SITE", true));
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 719);
                throw;
            }
            finally
            {
                param.TaskDetails = tsk.ToArray();
            }
            return param;
        }
        /// <summary>
        /// Waits two seconds, then deletes each direct child web of the root web. The IsRootWeb
        /// test keeps the root itself. This loop does not recurse into grandchildren, unlike
        /// DeleteSubSites. Every web it enumerates is disposed.
        /// </summary>
        private static void DeleteChildSites(SPSite site)
        {
            System.Threading.Thread.Sleep(2000);
            foreach (SPWeb eachWeb in site.RootWeb.Webs)
            {
                if (eachWeb.IsRootWeb == false)
                    eachWeb.Delete();
                eachWeb.Dispose();
            }

        }
        /// <summary>
        /// Both inputs are lower-cased, so the result is always lower case.
        /// </summary>
        public static string GetDestRelativeUrl(string DestionationSiteFullURL, string ServerRelativeUrl)
        {
            DestionationSiteFullURL = DestionationSiteFullURL.ToLower();

            ServerRelativeUrl = ServerRelativeUrl.ToLower();
            string destRelativeURL = "";

            string[] words = DestionationSiteFullURL.TrimEnd('/').Split('/');

            // When the full URL equals the server-relative URL, ignoring trailing slashes, the
            // target is the parent itself and the relative part is empty.
            if (DestionationSiteFullURL.TrimEnd('/') == ServerRelativeUrl.TrimEnd('/'))
                return "";

            if (ServerRelativeUrl == "/" || ServerRelativeUrl == "")
            {
                for (int i = 3; i < words.Length; i++)
                {
                    destRelativeURL = destRelativeURL + "/" + words[i];

                }
                return destRelativeURL.TrimStart('/');
            }

            if (DestionationSiteFullURL.StartsWith("http://"))
                DestionationSiteFullURL = DestionationSiteFullURL.Remove(0, 7);
            else if (DestionationSiteFullURL.StartsWith("https://"))
                DestionationSiteFullURL = DestionationSiteFullURL.Remove(0, 8);
            // Removes everything up to the end of the first occurrence of the parent path, then
            // trims slashes. For "srv/sites/a/b" with "/sites/a", the path starts at index 3 with
            // length 8, so the first 11 characters go and "b" is left.
            destRelativeURL = DestionationSiteFullURL.Remove(0, DestionationSiteFullURL.IndexOf(ServerRelativeUrl) + ServerRelativeUrl.Count()).TrimStart('/').TrimEnd('/');
            return destRelativeURL;
        }

        /// <summary>
        /// "WAP" and "SITE" both return the ID of the web application that serves the URL. "WEB"
        /// returns a web ID. Any other type returns an empty string.
        /// </summary>
        public static string GetDestinationGuid(string destinationURL, string type)
        {
            string destinationGuid = "";
            switch (type)
            {
                case "WAP":
                    destinationGuid = SPWebApplication.Lookup(new Uri(destinationURL)).Id.ToString();
                    break;
                case "SITE":
                    destinationGuid = SPWebApplication.Lookup(new Uri(destinationURL)).Id.ToString();
                    break;
                case "WEB":
                    using (SPSite site = new SPSite(destinationURL))
                    {
                        try
                        {
                            // If no web exists at the relative URL, OpenWeb throws and the catch
                            // block falls back to the parent web.
                            using (SPWeb web = site.OpenWeb(GetDestRelativeUrl(destinationURL, site.ServerRelativeUrl)))
                            {
                                destinationGuid = web.ID.ToString();
                            }
                        }
                        catch
                        {
                            string[] url = destinationURL.Replace(site.Url, "").TrimStart('/', '\\').TrimEnd('/', '\\').Split('/');
                            url[url.Length - 1] = "";
                            string connectionURL = "";
                            foreach (string item in url)
                            {
                                if (item != "")
                                    connectionURL = connectionURL + "/" + item;
                            }
                            using (SPWeb web = site.OpenWeb(connectionURL.TrimStart('/')))
                            {
                                destinationGuid = web.ID.ToString();
                            }
                        }
                    }
                    break;
            }
            return destinationGuid;
        }
        /// <summary>
        /// Runs only for "WAP" destinations, or for "SITE" destinations that are overwritten. The
        /// AD destination user is made site collection admin of the destination.
        /// </summary>
        public static void AddUserToAdminGroup(MovingSiteParameters param)
        {
            if (param.DestionationObjectType.Equals("WAP") || (param.DestionationObjectType.Equals("SITE") && param.DestinationOverwrite == true))
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite site = new SPSite(param.DestionationSiteFullURL))
                    {
                        SPUser RootWebAdmin = null;
                        try
                        {
                            // The AllUsers indexer throws when the login is not yet known. The
                            // catch then adds the user with empty email, name and notes and reads
                            // the user again.
                            RootWebAdmin = site.RootWeb.AllUsers[param.ADDestinationUserName];
                        }
                        catch
                        {
                            site.RootWeb.AllUsers.Add(param.ADDestinationUserName, "", "", "");
                            RootWebAdmin = site.RootWeb.AllUsers[param.ADDestinationUserName];
                        }
                        // Update is called only when the flag actually changes, so a user who is
                        // already admin is left untouched.
                        if (RootWebAdmin.IsSiteAdmin == false)
                        {
                            RootWebAdmin.IsSiteAdmin = true;
                            RootWebAdmin.Update();
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Passing -1 selects the current time instead of an offset.
        /// </summary>
        public static string CreateFileName(SPDeploymentObjectType type, string title)
        {
            return CreateFileName(type, title, -1);
        }
        /// <summary>
        /// Builds "&lt;type label&gt;_&lt;title&gt;_Y.M.D(H.M.S).CAB". Spaces become underscores,
        /// illegal characters are removed and date parts are not zero-padded. A type outside the
        /// four handled ones gets an empty label, so the name starts with "_". Any days value other
        /// than -1, including 0, takes the offset branch.
        /// </summary>
        public static string CreateFileName(SPDeploymentObjectType type, string title, int days)
        {
            string fileName = "";

            if (type == SPDeploymentObjectType.Site) 
                fileName = xcAdminResources.SiteCollection;
            else if (type == SPDeploymentObjectType.Web)
                fileName = xcAdminResources.Site;
            else if (type == SPDeploymentObjectType.List)
                fileName = xcAdminResources.List;
            else if (type == SPDeploymentObjectType.ListItem)
                fileName = xcAdminResources.ListItem;
            fileName = fileName.Replace(" ", "_") + "_" + title.Replace(" ", "_");
            fileName = FilterIllegalCharFromFileName(fileName);
            if (days == -1)
                return fileName + "_" + DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day + "(" + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ").CAB";
            else
                return fileName + "_" + DateTime.Now.AddDays(days).Year.ToString() + "." + DateTime.Now.AddDays(days).Month.ToString() + "." + DateTime.Now.AddDays(days).Day + "(" + DateTime.Now.AddDays(days).Hour.ToString() + "." + DateTime.Now.AddDays(days).Minute.ToString() + "." + DateTime.Now.AddDays(days).Second.ToString() + ").CAB";

        }
        /// <summary>
        /// Removes every listed character wherever it occurs. Letters, digits, spaces, dots,
        /// underscores and hyphens are kept, so "a:b/c.d" becomes "abc.d".
        /// </summary>
        public static string FilterIllegalCharFromFileName(string fileName)
        {
            string[] illegalChars = { ",", "!", "$", "<", ">", "?", "/", ":", ";", "|", "=", "+", "@", "#", "~", "`", "%", "^", "&", "*", "{", "}", "[", "]", @"\", "'", "\"" };
            foreach (var item in illegalChars)
            {
                fileName = fileName.Replace(item, "");
            }
            return fileName;
        }
        /// <summary>
        /// Returns the names of the managed path prefixes of the web application that serves the
        /// URL, read under elevation.
        /// </summary>
        public static List<string> GetWebApplicationPrefixes(string URL)
        {
            List<string> prefixesList = new List<string>();
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                var prefixes = SPWebApplication.Lookup(new Uri(URL)).Prefixes;
                for (int j = 0; j < prefixes.Count; j++)
                {
                    prefixesList.Add(prefixes[j].Name);
                }
            });
            return prefixesList;
        }
        /// <summary>
        /// A null lookup means no web application in this farm serves the URL.
        /// </summary>
        public static bool IsURLBelongsToFarm(string URL)
        {
            if (SPWebApplication.Lookup(new Uri(URL)) == null)
                return false;
            return true;
        }
        /// <summary>
        /// Applies the parent navigation choices to the new web. This happens only when the
        /// destination is a web, or a site collection that is not overwritten. It runs while
        /// impersonating the AD destination user and inside an elevated block. Errors are logged
        /// and not rethrown, so the caller always gets param back.
        /// </summary>
        protected static MovingSiteParameters SetNavigationSettings(MovingSiteParameters param)
        {
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            WindowsImpersonationContext impersonatedUser = null;
            try
            {
                // Impersonation is undone in the finally block, whether or not the block throws.
                impersonatedUser = CoreCommon.Impersonate(param.ADDestinationUserName);

                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if ((param.DestionationObjectType.Equals("SITE") && param.DestinationOverwrite == false) || param.DestionationObjectType.Equals("WEB"))
                    {
                        using (SPSite site = new SPSite(param.DestionationSiteFullURL))
                        {
                            // The new web is found by its URL relative to the site collection that
                            // GetDestRelativeUrl returns.
                            using (SPWeb web = site.OpenWeb(GetDestRelativeUrl(param.DestionationSiteFullURL, site.ServerRelativeUrl)))
                            {
                                SetNewSiteNavigationSettings(web, param.UseTopLinkBarFromParent, param.DisplayThisSiteInParentTopLinkBar, param.DisplayThisSiteInQuickLunchAtParent);
                            }
                        }
                        tsk.Add(new TaskDetailMessages(xcAdminResources.SiteNavigationSettingsAreUpdated, "WEB", false));
                    }
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 720);
            }
            finally
            {
                if (impersonatedUser != null)
                    impersonatedUser.Undo();
                param.TaskDetails = tsk.ToArray();
            }
            return param;
        }
        /// <summary>
        /// Uses the same destination test and impersonation as SetNavigationSettings, but without
        /// elevation. It adds a completion message only when IncludeSecurity is All. Every
        /// exception is swallowed, so no message is added when opening the web fails.
        /// </summary>
        protected static MovingSiteParameters SetSubSitePermissionSettings(MovingSiteParameters param)
        {
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            WindowsImpersonationContext impersonatedUser = null;
            try
            {
                impersonatedUser = CoreCommon.Impersonate(param.ADDestinationUserName);
                if ((param.DestionationObjectType.Equals("SITE") && param.DestinationOverwrite == false) || param.DestionationObjectType.Equals("WEB"))
                {
                    using (SPSite site = new SPSite(param.DestionationSiteFullURL))
                    {
                        using (SPWeb web = site.OpenWeb(GetDestRelativeUrl(param.DestionationSiteFullURL, site.ServerRelativeUrl)))
                        {
                            if (param.IncludeSecurity == SPIncludeSecurity.All)
                                tsk.Add(new TaskDetailMessages(xcAdminResources.UniquePermissionSettingsCompleted, param.DestionationObjectType, false));

                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (impersonatedUser != null)
                    impersonatedUser.Undo();
                param.TaskDetails = tsk.ToArray();
            }
            return param;
        }
        /// <summary>
        /// Each setting sits in its own try block, so a failure in one does not stop the others.
        /// The final Update persists the UseShared choice.
        /// </summary>
        private static void SetNewSiteNavigationSettings(SPWeb Web, bool bSharedNav, bool bOnTopNav, bool bOnQuickLaunch)
        {
            Web.AllowUnsafeUpdates = true;
            try
            {
                if (bSharedNav)
                {
                    Web.Navigation.UseShared = true;
                }
                else
                {
                    Web.Navigation.UseShared = false;
                }

            }
            catch (Exception)
            {

            }

            try
            {
                // The node is added to the parent's top link bar only when the parent keeps its
                // own navigation, that is when UseShared is false. An SPException from adding the
                // node is ignored.
                if (bOnTopNav)
                {
                    SPNavigationNodeCollection Nodes = null;
                    if (Web.ParentWeb.Navigation.UseShared == false)
                        Nodes = Web.ParentWeb.Navigation.TopNavigationBar;

                    if (null != Nodes)
                    {
                        SPNavigationNode node = CreateHomeNode(Web, Web.Title);
                        try
                        {
                            Nodes.AddAsLast(node);
                        }
                        catch (SPException) { }
                    }
                }
            }
            catch (Exception)
            {

            }

            try
            {
                // The quick launch entry is added through VersionCompatible, and an SPException
                // from it is ignored.
                if (bOnQuickLaunch)
                {
                    SPNavigationNode node = CreateHomeNode(Web, Web.Title);

                    try
                    {
                        VersionCompatible.AddToQuickLaunchSites(Web, node);
                    }
                    catch (SPException) { }
                }
            }
            catch (Exception)
            {

            }

            Web.Update();
            Web.AllowUnsafeUpdates = false;
        }
        /// <summary>
        /// Returns null for a null web. An empty title falls back to the web's title. A web at
        /// "/sites/a/b" gets the link "/sites/a/b/default.aspx".
        /// </summary>
        private static SPNavigationNode CreateHomeNode(SPWeb Web, string strNodeTitle)
        {
            if (null == Web)
            {
                return null;
            }
            else
            {
                if (string.IsNullOrEmpty(strNodeTitle))
                    strNodeTitle = Web.Title;
            }
            string homePage = "default.aspx";
            return new SPNavigationNode(strNodeTitle, Web.ServerRelativeUrl + "/" + homePage);
        }
        /// <summary>
        /// Appends the node under every quick launch heading whose Id equals iParentId. If none
        /// matches, the node itself is not added; a "Sites" heading with an empty URL is added
        /// instead.
        /// </summary>
        private static void AddToQuickLaunch(SPWeb Web, SPNavigationNode node, int iParentId)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                bool bfound = false;
                SPNavigationNodeCollection nodes = Web.ParentWeb.Navigation.QuickLaunch;
                foreach (SPNavigationNode n in nodes)
                {
                    if (n.Id == iParentId)
                    {
                        n.Children.AddAsLast(node);
                        bfound = true;
                    }
                }
                if (bfound == false)
                {
                    nodes.AddAsLast(new SPNavigationNode("Sites", ""));
                }
            });

        }
        /// <summary>
        /// Deletes the source site or web through DeleteSiteOperation. When backup is true, a
        /// compressed backup with all security is written to fileLocation. Nothing is deleted when
        /// the source web's ID equals currentWebGuid. Errors are logged and not rethrown, and the
        /// returned list holds whatever messages DeleteSite added.
        /// </summary>
        public static List<TaskDetailMessages> DeleteSite(string fileLocation, string sourceObjectId, string sourceUrl, SPDeploymentObjectType sourceType, bool backup, String taskID, Guid currentWebGuid)
        {
            List<TaskDetailMessages> tsk = new List<TaskDetailMessages>();
            using (Traverse trav = new Traverse(false, true, taskID))
            {
                SPWeb sourceWeb;
                SPSite sourceSite;
                SiteDelete siteDelete = new SiteDelete();
                siteDelete.compress = true;
                siteDelete.DoBackup = backup;
                siteDelete.path = fileLocation;
                siteDelete.BackupSecurityLvl = SiteDelete.SecurityLevel.All;
                // Set only when the web was opened with OpenWeb. RootWeb belongs to the SPSite, so
                // this method disposes it only through sourceSite.
                bool bOpenWeb = false;
                if (sourceType == SPDeploymentObjectType.Site)
                {
                    sourceSite = new SPSite(sourceUrl);
                    sourceWeb = sourceSite.RootWeb;
                }
                else
                {
                    sourceSite = new SPSite(sourceUrl);
                    sourceWeb = sourceSite.OpenWeb(GetDestRelativeUrl(sourceUrl, sourceSite.ServerRelativeUrl));
                    bOpenWeb = true;
                }

                try
                {
                    // The connection is opened inside the try block, so the finally block closes
                    // it even when the delete fails.
                    trav.DBManager.OpenConnection("TASKLOG", Common.GetConnectionString(Common.xcAdminConn));
                    if (currentWebGuid != sourceWeb.ID)
                    {
                        DeleteSiteOperation DSOperation = new DeleteSiteOperation();
                        DSOperation.DeleteSite(siteDelete, sourceWeb, trav, tsk);
                    }
                }
                catch (System.Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), SiteActionsSwitch, 721);
                }
                finally
                {
                    // Clean-up failures are caught and logged, so they do not escape after the
                    // delete has run.
                    try
                    {
                        if (null != trav.DBManager)
                        {
                            trav.DBManager.CloseConnection("TASKLOG");
                        }
                        if (bOpenWeb && sourceWeb != null)
                        {
                            sourceWeb.Dispose();
                        }
                        if (sourceSite != null)
                        {
                            sourceSite.Dispose();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("'{0}' - '{1}'", ex.Message, ex.StackTrace), SiteActionsSwitch);
                    }
                }
            }
            return tsk;
        }
    }
}
