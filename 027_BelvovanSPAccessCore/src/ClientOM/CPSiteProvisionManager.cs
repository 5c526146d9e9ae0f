/*
 * Provides static helpers over the SharePoint client object model for provisioning. They check
 * admin credentials and requested URLs, page through the tenant's site collections, and create
 * site collections through the tenant admin endpoint or subsites under a parent web. They also
 * keep a "Site Creation Requests" list whose items can be added in bulk, copied into folders or
 * moved between folders. Credentials come either from arguments or from the HTTP session keys
 * "AUTHHOSTED" and "AUTHHOSTEDPWD", and GetContext builds the contexts used by the validation and
 * subsite methods. The only shared state touched is SPAccessC.HostedSiteCollections, which gains
 * an entry after each successful site collection creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint;
using Belvovan.CommonCore;
using System.Diagnostics;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Net;
using System.Web;
using Belvovan.CPCommon;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using galsaRio.Logic;
using SiteCollectionDetails = CPCACommon.SiteCollectionDetails;
using System.Data;
using System.Threading;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Every member is static and the class holds no fields, so each call opens or receives its own
    /// ClientContext.
    /// </summary>
    public class CPSiteProvisionManager
    {
        #region "Constants"
        /// <summary>
        /// MoveRequestItemToFolder compares its folder name with the literal "Incomplete", the same
        /// text as this constant, and keeps such items in the list's root folder.
        /// </summary>
        public const string ROOT_FOLDER_NAME = "Incomplete";
        /// <summary>
        /// Title under which CreateSiteRequestList adds the request list and GetSiteProvisionList
        /// looks it up with GetByTitle.
        /// </summary>
        public const string PROVISION_LIST_NAME = "Site Creation Requests";

        /// <summary>
        /// Field names of the request list; CreateSiteRequestList derives its fields from the
        /// DataTable's column names, so these only match when the columns use the same names.
        /// </summary>
        public const string REQUEST_STATUS = "RequestStatus";
        /// <summary>
        /// A DataTable column with this name is created as CP_Title in CreateSiteRequestList, while
        /// CreateFolderInList writes a folder's name into this built-in field.
        /// </summary>
        public const string REQUEST_TITLE = "Title";
        public const string REQUEST_URL = "SiteURL";
        public const string REQUEST_Requestor = "Requestor";
        public const string REQUEST_RequestorEmail = "RequestorEmail";
        public const string REQUEST_Description = "Description";
        public const string REQUEST_SiteName = "SiteName";
        public const string REQUEST_PrimaryUser = "PrimaryUser";
        public const string REQUEST_PrimaryUserEmail = "PrimaryUserEmail";
        public const string REQUEST_SecondaryUser = "SecondaryUser";
        public const string REQUEST_RequestType = "RequestType";
        public const string REQUEST_CPUniqueKey = "CPUniqueKey";
        /// <summary>
        /// SharePoint web template id in NAME#configuration form.
        /// </summary>
        public const string BLANK_SITE_TEMPLATE = "STS#1";
        #endregion

        #region "Create SiteCollection"

        /// <summary>
        /// Checks URL shape only: it must contain "/sites/" or "/teams/" (case-insensitive), and
        /// the text after that segment is split on '/'. A site collection needs exactly one part,
        /// as in ".../sites/hr". A subsite needs two or more, as in ".../sites/hr/team". A trailing
        /// slash adds an empty part, so ".../sites/hr/" passes only as a subsite. A null URL
        /// throws.
        /// </summary>
        public static bool ValidUrlFormat(string siteUrl, bool sitecollection)
        {
            bool valid = false;
            valid = siteUrl.ToLower().Contains("/sites/");
            if (!valid) { valid = siteUrl.ToLower().Contains("/teams/"); }
            if (valid)
            {
                // "/sites/" is preferred when both segments occur; the offset is only added when
                // the segment is not at the very start of the string.
                int pos = siteUrl.ToLower().IndexOf("/sites/");
                if (pos < 0) { pos = siteUrl.ToLower().IndexOf("/teams/"); }
                if (pos > 0) pos += 8;
                List<string> urlparts = siteUrl.Substring(pos).Split(new char[] { '/' }).ToList();
                if (sitecollection)
                {
                    valid = (urlparts.Count > 1) ? false : true;
                }
                else
                {
                    valid = (urlparts.Count < 2) ? false : true;
                }
            }
            return valid;
        }

        /// <summary>
        /// True only when the admin URL accepts the credentials and the tenant resolves the primary
        /// site collection to the same URL, ignoring case. Any failure is logged at Verbose and
        /// yields false, including a rejected login, an unknown site or a null password, since
        /// ToCharArray runs inside the try.
        /// </summary>
        public static bool ValidateTenantAdminAccount(string admin, string adminpwd)
        {
            bool validInput = false;

            string spCentralAdminUrl = SPAccessC.GetCentralAdminURL();
            string primarySiteUrl = SPAccessC.GetPrimarySiteCollectionUrl();
            try
            {
                using (ClientContext ctx = new ClientContext(spCentralAdminUrl))
                {
                    SecureString securePassword = new SecureString();
                    foreach (char c in adminpwd.ToCharArray())
                        securePassword.AppendChar(c);
                    ctx.Credentials = new SharePointOnlineCredentials(admin, securePassword);

                    var tenant = new Tenant(ctx);

                    // Drops one trailing slash so the same form of the URL is both looked up and
                    // compared with the loaded Url on the check below.
                    if (!string.IsNullOrEmpty(primarySiteUrl) && primarySiteUrl.EndsWith("/"))
                    {
                        primarySiteUrl = primarySiteUrl.Remove(primarySiteUrl.Length - 1);
                    }
                    Site tenantSite = tenant.GetSiteByUrl(primarySiteUrl);
                    ctx.Load(tenantSite, s => s.Url);
                    ctx.ExecuteQuery();
                    if (tenantSite.Url.ToLower() == primarySiteUrl.ToLower()) { validInput = true; }
                }
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error occurred when attempting to Validate Tenant Account, Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                validInput = false;
            }

            return validInput;
        }

        /// <summary>
        /// validate username/password for admin
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ValidateSiteAdminAccount(string username, string password)
        {
            bool validInput = false;
            string primarySiteUrl = SPAccessC.GetPrimarySiteCollectionUrl();

            try
            {
                // Forms mode is off here; the helper's handler is attached to every request the
                // context sends.
                MsOnlineClaimsHelper CH = new MsOnlineClaimsHelper(primarySiteUrl, username, password, false);

                using (ClientContext ctx = new ClientContext(primarySiteUrl))
                {
                    ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(CH.clientContext_ExecutingWebRequest);
                    ctx.Load(ctx.Site, s => s.Id);
                    ctx.ExecuteQuery();
                    var siteid = ctx.Site.Id;
                    validInput = true;
                }
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error validating Site Admin, Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                validInput = false;
            }

            return validInput;
        }

        /// <summary>
        /// check if site or site collection already exists
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static string ValidateSiteCollectionRequest(string siteUrl)
        {
            string errorMessage = string.Empty;
            if (!ValidUrlFormat(siteUrl, true)) { return string.Format("Error: Site Collection {0} contains illegal characters", siteUrl); }

            string spCentralAdminUrl = SPAccessC.GetCentralAdminURL();
            // Reading the session happens outside the try, so calling this without a current HTTP
            // context or session throws instead of returning a message.
            string adminUser = (string)System.Web.HttpContext.Current.Session["AUTHHOSTED"];
            string adminPwd = (string)System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"];

            try
            {
                bool isForms = CoreCommon.IsForms();
                ClientContext ctx = GetContext(spCentralAdminUrl, adminUser, adminPwd, isForms);
                var tenant = new Tenant(ctx);
                var dsite = tenant.GetSiteByUrl(siteUrl);

                ctx.Load(dsite, s => s.Url);
                ctx.ExecuteQuery();
                // check for case insensitive equal
                if (dsite.Url.ToLower() == siteUrl.ToLower()) { errorMessage = string.Format("Error: Site Collection {0} already exists.", siteUrl); }
            }
            catch (ClientRequestException) { }
            catch (Exception) { }
            return errorMessage;
        }

        /// <summary>
        /// check if pre-requisite for site exists: site collection or parent site
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static string ValidateSiteRequest(string siteUrl)
        {
            string errorMessage = string.Empty;
            if (!ValidUrlFormat(siteUrl, false)) { return string.Format("Error: Site {0} contains illegal characters", siteUrl); }

            string adminUser = (string)System.Web.HttpContext.Current.Session["AUTHHOSTED"];
            string adminPwd = (string)System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"];
            string spCentralAdminUrl = SPAccessC.GetCentralAdminURL();

            ClientContext ctx = null;
            int pos = siteUrl.LastIndexOf("/");
            string parentSiteUrl = siteUrl.Substring(0, pos);
            bool isForms = CoreCommon.IsForms();
            try
            {
                // The first probe opens a context on the target URL itself; a loaded Url equal to
                // it means the web already exists.
                ctx = GetContext(siteUrl, adminUser, adminPwd, isForms);
                ctx.Load(ctx.Web);
                ctx.ExecuteQuery();
                // check for case insensitive equal
                if (ctx.Web.Url.ToLower() == siteUrl.ToLower()) { return string.Format("Error: Site {0} already exists.", siteUrl); }

                // If the target probe loaded a web with a different Url, the parent is checked
                // next with a fresh context.
                ctx = GetContext(parentSiteUrl, adminUser, adminPwd, isForms);
                ctx.Load(ctx.Web);
                ctx.ExecuteQuery();
                // parent site must exist, check for case insensitive equal
                if (ctx.Web.Url.ToLower() != parentSiteUrl.ToLower()) { return string.Format("Error: parent Site {0} does not exist.", siteUrl); }
            }
            catch (ClientRequestException)
            {
                // Reached when either probe in the try failed with ClientRequestException; the
                // parent is checked again here. A second failure reports the whole path as
                // missing.
                try
                {
                    ctx = GetContext(parentSiteUrl, adminUser, adminPwd, isForms);
                    ctx.Load(ctx.Web);
                    ctx.ExecuteQuery();
                    // parent site must exist, check for case insensitive equal
                    if (ctx.Web.Url.ToLower() != parentSiteUrl.ToLower()) { errorMessage = string.Format("Error: parent Site {0} does not exist.", siteUrl); }
                }
                catch (ClientRequestException)
                {
                    errorMessage = string.Format("Error: Site Collection or Sub Site {0} does not exist.", parentSiteUrl);
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// get list of site collections from the tenant
        /// </summary>
        /// <returns></returns>
        public static List<SiteCollectionDetails> GetSiteCollectionsFromTenant()
        {
            List<SiteCollectionDetails> allHostedSiteCollections = new List<SiteCollectionDetails>();

            try
            {
                string adminUserName = (string)System.Web.HttpContext.Current.Session["AUTHHOSTED"];
                string adminPass = (string)System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"];
                string spCentralAdminUrl = SPAccessC.GetCentralAdminURL();
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Getting GetSiteCollectionsFromTenant for {0}", adminUserName), SPAccessC.SPAccessSwitch);

                SecureString securePassword = new SecureString();
                foreach (char c in adminPass.ToCharArray()) securePassword.AppendChar(c);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Getting SharePointOnlineCredentials for {0}", adminUserName), SPAccessC.SPAccessSwitch);
                ClientContext ctx = new ClientContext(spCentralAdminUrl);
                ctx.Credentials = new SharePointOnlineCredentials(adminUserName, securePassword);

                var _tenant = new Tenant(ctx);
                ctx.ExecuteQuery();
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Getting Site Collections using Tenant"), SPAccessC.SPAccessSwitch);

                SPOSitePropertiesEnumerable sites = null;
                List<Microsoft.Online.SharePoint.TenantAdministration.SiteProperties> allSites = new List<Microsoft.Online.SharePoint.TenantAdministration.SiteProperties>();
                // GetSiteProperties(startIndex, true) returns one page of results with details
                // included. The next page starts after the sites read so far; an empty page ends it.
                int startIndex = 0;
                do
                {
                    sites = _tenant.GetSiteProperties(startIndex, true);
                    ctx.Load(sites);
                    ctx.ExecuteQuery();
                    allSites.AddRange(sites);
                    startIndex += sites.Count;
                } while (sites.Count > 0);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Retrieved {0} Site Collections from Tenant", allSites.Count), SPAccessC.SPAccessSwitch);

                // exclude any site collections
                List<string> excludes = new List<string>();
                // HostedExcludeURLs is comma-separated. Each entry is trimmed, lower-cased and
                // matched as a substring of the lower-cased site URL, so "/sites/archive" also
                // excludes ".../sites/archive2".
                string value = CoreCommon.getAppSettings("HostedExcludeURLs");
                if (value != "")
                {
                    excludes.AddRange(value.Split(new char[] { ',' }));
                    // An empty entry, as from a trailing comma, matches every URL, because IndexOf
                    // of an empty string returns 0.
                    excludes = (from url in excludes.Cast<string>() select url.Trim().ToLower()).ToList();
                }
                foreach (Microsoft.Online.SharePoint.TenantAdministration.SiteProperties sp in allSites)
                {
                    if (!((from url in excludes.Cast<string>() where sp.Url.ToLower().IndexOf(url) >= 0 select url).FirstOrDefault() != null) && !String.IsNullOrEmpty(sp.Title))
                    {
                        var sitecount = new SiteCollectionDetails();
                        sitecount.SiteGuid = Guid.Empty;
                        sitecount.SiteUrl = sp.Url.TrimEnd(new char[] { '/' });
                        // The display name comes from SPAccessC.AddCount2Name with the title and
                        // the site's WebsCount minus one.
                        sitecount.SiteName = SPAccessC.AddCount2Name(sp.Title, sp.WebsCount - 1, true);
                        sitecount.IsOneDriveSite = false;
                        allHostedSiteCollections.Add(sitecount);
                    }
                }
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Returning {0} Site Collections after Exclusion", allHostedSiteCollections.Count), SPAccessC.SPAccessSwitch);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Error getting Site Collections: {0}", ex.Message), SPAccessC.SPAccessSwitch);
            }
            return allHostedSiteCollections;
        }

        /// <summary>
        /// create the site collection from central admin.
        /// </summary>
        /// <param name="admin"></param>
        /// <param name="adminpwd"></param>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static bool CreateSiteCollectionFromSPTemplate(string admin, string adminpwd, string title, string description, string siteUrl, string PrimaryAdmin, string SecondaryAdmin, string AdminEmail, string TemplateId, string requestKey, ref string siteGuid, ref string webGuid)
        {
            bool validInput = false;

            try
            {
                string adminuser = admin;
                string adminpass = adminpwd;
                string csomAdminUrl = SPAccessC.GetCentralAdminURL();
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Create Site Collection {0} by {1}", siteUrl, adminuser), SPAccessC.SPAccessSwitch);
                SecureString securePassword = new SecureString();
                foreach (char c in adminpass.ToCharArray()) securePassword.AppendChar(c);

                ClientContext ctx = new ClientContext(csomAdminUrl);
                ctx.Credentials = new SharePointOnlineCredentials(adminuser, securePassword);

                var _tenant = new Tenant(ctx);
                ctx.ExecuteQuery();

                // English (1033) and compatibility level 15 are fixed here; TemplateId is passed
                // through unchanged.
                var nSiteCreationProperties = new Microsoft.Online.SharePoint.TenantAdministration.SiteCreationProperties()
                {
                    Url = siteUrl,
                    Owner = admin, //we need to set admin first, so we can later change it
                    Template = TemplateId,
                    Title = title,
                    Lcid = 1033,
                    CompatibilityLevel = 15
                };
                // CreateSite returns a long-running operation; the loop below reloads it until the
                // server reports IsComplete.
                var op = _tenant.CreateSite(nSiteCreationProperties);
                ctx.Load(op);
                ctx.ExecuteQuery();
                // There is no time limit: the calling thread sleeps 30 seconds per round until
                // completion. An exception from a reload leaves through the outer catch and
                // returns false.
                while (!op.IsComplete)
                {
                    // wait for 30 secs
                    System.Threading.Thread.Sleep(30000);
                    ctx.Load(op);
                    ctx.ExecuteQuery();
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Site creation status: " + (op.IsComplete ? "complete" : "waiting"), SPAccessC.SPAccessSwitch);
                }
                try
                {
                    // add primary as site collection admin
                    _tenant.SetSiteAdmin(siteUrl, PrimaryAdmin, true);
                    ctx.ExecuteQuery();
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error occurred adding primary {0} to Site Admins group for {1}: {2}", PrimaryAdmin, siteUrl, e.Message), SPAccessC.SPAccessSwitch);
                    // Returning from inside the try still runs the finally block below, so the
                    // "created" trace is written on this path too.
                    return validInput;
                }
                try
                {
                    if (!string.IsNullOrEmpty(SecondaryAdmin))
                    {
                        // add second as site collection admin
                        _tenant.SetSiteAdmin(siteUrl, SecondaryAdmin, true);
                        ctx.ExecuteQuery();
                    }
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error occurred adding secondary {0} to Site Admins group for {1}: {2}", SecondaryAdmin, siteUrl, e.Message), SPAccessC.SPAccessSwitch);
                    return validInput;
                }
                var site = _tenant.GetSiteByUrl(siteUrl);
                // RootWeb is loaded with the site so the root web's Id can be read without another
                // request.
                ctx.Load(site, s => s.Id, s => s.RootWeb);
                ctx.ExecuteQuery();
                siteGuid = site.Id.ToString();
                webGuid = site.RootWeb.Id.ToString();
                // Keyed by the new site's Id, with the lower-cased URL as the value.
                SPAccessC.HostedSiteCollections.Add(site.Id, siteUrl.ToLower());
                validInput = true;
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to Create Site Collection for " + siteUrl + " Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                validInput = false;
            }
            finally
            {
                // The finally block runs on every exit, including failures, so this trace does not
                // by itself mean the site exists; the guids are whatever the ref arguments hold at
                // that point.
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Site {0} created, siteGuid {1}, webGuid {2}", siteUrl, siteGuid, webGuid), SPAccessC.SPAccessSwitch);
            }
            return validInput;
        }

        /// <summary>
        /// Creates a web under the parent of siteUrl and returns a message rather than a flag.
        /// Success gives the resource text with a leading space. Permission failures, web-level
        /// failures and other errors each map to a different resource string. siteGuid receives the
        /// containing site collection's id and webGuid the new web's id.
        /// </summary>
        public static string CreateSiteFromSPTemplate(string siteName, string siteDescription, string siteUrl, string templateId, string requestKey, ref string siteGuid, ref string webGuid)
        {
            string msg = string.Empty;
            // Session credentials are read outside the try, so a missing HTTP context throws to
            // the caller.
            string adminUser = (string)System.Web.HttpContext.Current.Session["AUTHHOSTED"];
            string adminPwd = (string)System.Web.HttpContext.Current.Session["AUTHHOSTEDPWD"];

            int pos=siteUrl.LastIndexOf('/');
            string parentSiteUrl=(pos > -1)?siteUrl.Substring(0, pos):siteUrl;
            string listname=(pos>-1)?siteUrl.Substring(pos+1):siteUrl;
            try
            {
                bool isForms = CoreCommon.IsForms();
                var ctx = GetContext(parentSiteUrl, adminUser, adminPwd, isForms);
                var site = ctx.Site;
                ctx.Load(site, s => s.Id);
                ctx.ExecuteQuery();
                // The new web is added to the Webs of the web at parentSiteUrl, so it inherits
                // that web's permissions.
                var newWeb = ctx.Web.Webs;
                WebCreationInformation newSite = new WebCreationInformation
                {
                    Url = listname,
                    Title = siteName,
                    WebTemplate = templateId,
                    UseSamePermissionsAsParentSite = true,
                    Description = siteDescription,
                    Language = 1033 // english US
                };
                var web = newWeb.Add(newSite);
                ctx.Load(web, w => w.Id);
                ctx.ExecuteQuery();

                siteGuid = site.Id.ToString();
                webGuid = web.Id.ToString();

                // msg starts empty, so the returned text always begins with a space.
                msg = msg + " " + string.Format(xcAdminResources.Online_Subsite_Created, siteUrl);
            }
            catch (ServerUnauthorizedAccessException exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to configure site at " + siteUrl + " : Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                return xcAdminResources.Online_Subsite_Insufficient_Permissions;
            }
            catch (WebException exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to find site at " + siteUrl + " Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                return xcAdminResources.Online_Subsite_Forbidden;
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to find site at " + siteUrl + " Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                return xcAdminResources.Error + " : " + exception.Message;
            }

            return msg;
        }

        /// <summary>
        /// Moves the request item into the folder of that name (the list's root for "Incomplete"):
        /// a folder holding MaxRequestItemsInFolder items (default 2000) is renamed with the time
        /// and a new one is made. The item is copied into the folder (all but Created, Modified and
        /// read-only fields) and the original deleted; a failure leaves the item where it was.
        /// </summary>
        public static void MoveRequestItemToFolder(Belvovan.SPObjects.IxcCPList sourceList, Belvovan.SPObjects.IxcCPListItem item, string foldername)
        {
            // Any value int.TryParse rejects falls back to the default. A zero or negative setting
            // makes every existing folder count as full, so it is renamed and a fresh one made on
            // each move.
            const int DEFAULT_MAXREQUEST_ITEMS_IN_FOLDER = 2000;
            int folderMax;
            if (!int.TryParse(CoreCommon.getAppSettings("MaxRequestItemsInFolder"), out folderMax))
            {
                folderMax = DEFAULT_MAXREQUEST_ITEMS_IN_FOLDER;
            }

            // These casts run outside the try, so any other implementation of the interfaces
            // throws InvalidCastException to the caller, as do failures while loading the list.
            List list = ((CPListClient)sourceList).GetList();
            ListItem sourceItem = ((CPListItemClient)item).GetItem();
            ClientContext context = (ClientContext)list.Context;
            context.Load(list, l => l.RootFolder.ServerRelativeUrl, l => l.Fields);
            context.ExecuteQuery();

            string folderUrl = list.RootFolder.ServerRelativeUrl;
            try
            {
                // The comparison is case-sensitive; any other spelling of "Incomplete" is treated
                // as a normal folder name.
                if (foldername != "Incomplete")
                {
                    bool create = true;
                    CamlQuery folderQuery = new CamlQuery();
                    // Folders are found by content type and Title, not by URL.
                    // SecurityElement.Escape keeps characters such as '<' or '&' in the name from
                    // breaking the CAML XML. Only the first match is used.
                    folderQuery.ViewXml = string.Format("<View><Query><Where><And><Eq><FieldRef Name='ContentType' /><Value Type='Text'>Folder</Value></Eq><Eq><FieldRef Name='Title' /><Value Type='Text'>{0}</Value></Eq></And></Where></Query></View>", SecurityElement.Escape(foldername));
                    ListItemCollection folders = list.GetItems(folderQuery);
                    context.Load(folders, c => c.Include(f => f.Folder.ServerRelativeUrl, f => f.Folder.ItemCount));
                    context.ExecuteQuery();
                    if (folders.Count > 0)
                    {
                        ListItem folderItem = folders[0];
                        if (folderItem.Folder.ItemCount < folderMax)
                        {
                            folderUrl = folderItem.Folder.ServerRelativeUrl;
                            create = false;
                        }
                        else
                        {
                            // The full folder is renamed, which frees its name for a new one.
                            string newTitle = String.Format("{0} {1:yyyy-MM-dd_HH-mm-ss}", foldername, DateTime.Now);
                            // Renaming changes both the URL leaf (FileLeafRef) and Title, to the
                            // name followed by the local time in yyyy-MM-dd_HH-mm-ss form.
                            folderItem["FileLeafRef"] = newTitle;
                            folderItem["Title"] = newTitle;
                            folderItem.Update();
                            // The rename and the folder creation are sent as their own requests.
                            // If the final copy fails, the renamed or new folder stays in place.
                            context.ExecuteQuery();
                        }
                    }
                    if (create)
                    {
                        ListItem newFolder = list.AddItem(new ListItemCreationInformation { FolderUrl = list.RootFolder.ServerRelativeUrl, UnderlyingObjectType = FileSystemObjectType.Folder, LeafName = foldername });
                        newFolder["Title"] = foldername;
                        newFolder.Update();
                        context.ExecuteQuery();
                        // The URL is built by hand rather than loaded from the new folder,
                        // assuming the folder's leaf name equals foldername.
                        folderUrl = list.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + foldername;
                    }
                }

                context.Load(sourceItem);
                context.ExecuteQuery();
                ListItem copy = list.AddItem(new ListItemCreationInformation { FolderUrl = folderUrl });
                foreach (Field field in list.Fields)
                {
                    string title = field.Title.ToUpper();
                    // The copy skips Created and Modified by display title, read-only fields and
                    // ContentType. It also skips fields absent from the loaded item's FieldValues,
                    // so the item never reads a value it does not hold.
                    if (title == "CREATED" || title == "MODIFIED" || field.ReadOnlyField || field.InternalName == "ContentType" || !sourceItem.FieldValues.ContainsKey(field.InternalName))
                        continue;
                    copy[field.InternalName] = sourceItem[field.InternalName];
                }
                copy.Update();
                // The copy's Update and the original's delete go in the same ExecuteQuery batch.
                sourceItem.DeleteObject();
                context.ExecuteQuery();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Cannot move the request item to " + foldername + ": " + ex.Message, SPAccessC.SPAccessSwitch);
            }
        }

        /// <summary>
        /// Wraps the plain password into SharePoint Online credentials through
        /// CoreCommon.GetSecureString; GetContext below uses CoreCommon.GetCredentials instead of
        /// this method.
        /// </summary>
        public static System.Net.ICredentials GetCredentials(string userName, string password)
        {
            var creds = new SharePointOnlineCredentials(userName, CoreCommon.GetSecureString(password));

            return creds;
        }

        /// <summary>
        /// get client context
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="isForms"></param>
        /// <returns></returns>
        public static ClientContext GetContext(string siteUrl, string userName, string password, bool isForms)
        {
            var ctx = new ClientContext(siteUrl);
            ctx.Credentials = CoreCommon.GetCredentials(userName, password);
            MsOnlineClaimsHelper CH = new MsOnlineClaimsHelper(siteUrl, userName, password, isForms);

            if (isForms) { ctx.FormsAuthenticationLoginInfo = new FormsAuthenticationLoginInfo(userName, password); }
            ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(CH.clientContext_ExecutingWebRequest);

            return ctx;
        }

        /// <summary>
        /// create ControlPoint request list if it does not exist, 
        /// list is to manage requests for site creation
        /// </summary>
        /// <param name="list"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static Microsoft.SharePoint.Client.List CreateSiteRequestList(Microsoft.SharePoint.Client.Web web, Microsoft.SharePoint.Client.ClientContext context, DataTable dtRequest, out bool error)
        {
            Microsoft.SharePoint.Client.List list = null;
            error = false;

            try
            {
                var newList = new Microsoft.SharePoint.Client.ListCreationInformation();
                newList.Title = CPSiteProvisionManager.PROVISION_LIST_NAME;
                newList.TemplateType = (int)Microsoft.SharePoint.Client.ListTemplateType.GenericList;
                list = web.Lists.Add(newList);

                string sTemplateField = "<Field Type=\"Text\" DisplayName=\"{0}\" Name=\"{0}\" StaticName=\"{0}\" />";
                foreach (DataColumn column in dtRequest.Columns)
                {
                    // A generic list already has a Title field, so a column named Title gets a
                    // separate CP_Title field instead.
                    string fieldName = (column.ColumnName == CPSiteProvisionManager.REQUEST_TITLE) ? "CP_" + column.ColumnName : column.ColumnName;
                    list.Fields.AddFieldAsXml(string.Format(sTemplateField, fieldName),
                                                     true,
                                                     AddFieldOptions.DefaultValue);
                }

                context.ExecuteQuery();

                list = GetSiteProvisionList(web, context, out error);
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to create ControlPoint list " + CPSiteProvisionManager.PROVISION_LIST_NAME + " : Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                error = true;
            }
            
            return list;
        }

        /// <summary>
        /// Loads the request list with its Fields. A ServerException yields null with error false;
        /// any other exception yields null with error true after logging.
        /// </summary>
        public static Microsoft.SharePoint.Client.List GetSiteProvisionList(Microsoft.SharePoint.Client.Web web, Microsoft.SharePoint.Client.ClientContext context, out bool error)
        {
            error = false;

            try
            {
                var requestList = web.Lists.GetByTitle(CPSiteProvisionManager.PROVISION_LIST_NAME);
                context.Load(requestList, l => l.Fields);
                context.ExecuteQuery();

                return requestList;
            }
            catch (ServerException)
            {
                return null;
            }
            catch (Exception exception)
            {
                error = true;
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to find the list " + CPSiteProvisionManager.PROVISION_LIST_NAME + " : Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
            }

            return null;
        }

        /// <summary>
        /// Queues one new item per DataTable row, copying every column by name into the field of
        /// the same internal name, and sends them all in one ExecuteQuery. A column named Title
        /// writes the built-in Title field, not the CP_Title field CreateSiteRequestList made. It
        /// returns true whenever it returns at all; failures propagate as exceptions, and an empty
        /// table sends an empty batch.
        /// </summary>
        public static bool CreateSiteProvisionRequest(Microsoft.SharePoint.Client.List RequestList, DataTable dt)
        {
            // An empty filter and sort make Select return every row in the table.
            foreach (DataRow row in dt.Select("", ""))
            {
                ListItemCreationInformation itemInformation = new ListItemCreationInformation();
                ListItem requestItem = RequestList.AddItem(itemInformation);

                foreach (DataColumn column in dt.Columns)
                {
                    requestItem[column.ColumnName] = row[column.ColumnName];
                }
                requestItem.Update();
            }

            RequestList.Context.ExecuteQuery();

            return true;
        }

        /// <summary>
        /// Folder creation is switched on in a separate request before the folder item is added,
        /// since the add needs it enabled. The folder's leaf name and Title both use the trimmed
        /// name. The returned Folder has not been loaded, so callers must load it before reading
        /// its properties, as InsertItemIntoFolder does.
        /// </summary>
        public static Microsoft.SharePoint.Client.Folder CreateFolderInList(Microsoft.SharePoint.Client.List sourceList, string folderName)
        {
            sourceList.EnableFolderCreation = true;
            sourceList.Update();
            sourceList.Context.ExecuteQuery();

            ListItemCreationInformation itemInformation = new ListItemCreationInformation();
            // 1 -- folder
            itemInformation.UnderlyingObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Folder;
            itemInformation.LeafName = folderName.Trim();

            Microsoft.SharePoint.Client.ListItem requestItem = sourceList.AddItem(itemInformation);
            requestItem[REQUEST_TITLE] = folderName.Trim();
            requestItem.Update();
            sourceList.Context.ExecuteQuery();

            return requestItem.Folder;
        }

        /// <summary>
        /// Adds a copy of item into the folder and leaves the original in place; errors are logged
        /// and rethrown. Fields are matched by display Title, not InternalName, so two fields
        /// sharing a title, or a field whose title differs between item and list, can map values
        /// wrongly or fail.
        /// </summary>
        public static void InsertItemIntoFolder(Microsoft.SharePoint.Client.List sourceList, Microsoft.SharePoint.Client.Folder folder, Microsoft.SharePoint.Client.ListItem item)
        {
            try
            {
                // The folder is loaded first because its ServerRelativeUrl is needed as the target
                // for the new item.
                sourceList.Context.Load(folder);
                sourceList.Context.ExecuteQuery();

                sourceList.Context.Load(sourceList, l => l.Fields);
                sourceList.Context.ExecuteQuery();

                ListItemCreationInformation itemInformation = new ListItemCreationInformation();
                itemInformation.FolderUrl = folder.ServerRelativeUrl;
                Microsoft.SharePoint.Client.ListItem itemCopy = sourceList.AddItem(itemInformation);

                foreach (Microsoft.SharePoint.Client.Field field in sourceList.Fields)
                {
                    bool copyField = true;
                    switch (field.Title.ToUpper())
                    {
                        case "CREATED":
                        case "MODIFIED":
                            break;
                        default:
                            copyField = FieldShouldBeCopied(field);
                            break;
                    }
                    if (copyField) { itemCopy[field.Title] = item[field.Title]; }
                }

                itemCopy.Update();
                sourceList.Context.ExecuteQuery();
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to insert item into folder: Message: " + exception.Message + " Trace: " + exception.StackTrace, SPAccessC.SPAccessSwitch);
                throw;
            }
        }

        /// <summary>
        /// copy spo fields
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static bool FieldShouldBeCopied(Microsoft.SharePoint.Client.Field field)
        {
            if (field.ReadOnlyField || field.Hidden) { return false; }

            switch (field.FieldTypeKind)
            {
                case Microsoft.SharePoint.Client.FieldType.Invalid:
                case Microsoft.SharePoint.Client.FieldType.Attachments:
                case Microsoft.SharePoint.Client.FieldType.File:
                case Microsoft.SharePoint.Client.FieldType.Computed:
                case Microsoft.SharePoint.Client.FieldType.Lookup:
                    return false;
            }
            if (field.InternalName == "_HasCopyDestinations") { return false; }
            if (field.InternalName == "_CopySource") { return false; }
            if (field.InternalName == "ContentTypeId") { return false; }
            return true;
        }
        #endregion

    }
}
