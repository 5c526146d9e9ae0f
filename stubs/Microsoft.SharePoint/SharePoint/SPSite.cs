// Stand-in for Microsoft.SharePoint.SPSite: a site collection of the farm. new SPSite(url) finds the
// web application by the URL's host and port and the site collection with the longest matching path;
// OpenWeb() then opens the deepest web under that URL. Every SPSite object for a site collection
// shares the same in-memory site (webs, users, groups, role definitions, features).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        private readonly SPSite m;
        private readonly string requestPath;

        // The shared state, held by the site's first (model) object.
        private Guid id;
        private string serverRelativeUrl;
        private SPWebApplication webApplication;
        private SPWeb rootWeb;
        private List<SPPrincipal> principals;
        private int nextPrincipalId;
        private SPRoleDefinitionCollection roleDefinitions;
        private SPFeatureCollection features;
        private SPEventReceiverDefinitionCollection eventReceivers;
        private SPWorkflowTemplateCollection workflowTemplates;
        private SPUser owner;

        internal SPSite(SPWebApplication webApplication, string serverRelativeUrl)
        {
            m = this;
            id = Guid.NewGuid();
            this.serverRelativeUrl = "/" + serverRelativeUrl.Trim('/');
            this.webApplication = webApplication;
            principals = new List<SPPrincipal>();
            nextPrincipalId = 1;
            roleDefinitions = new SPRoleDefinitionCollection(this);
            features = new SPFeatureCollection(this, SPFeatureScope.Site);
            eventReceivers = new SPEventReceiverDefinitionCollection(this);
            workflowTemplates = new SPWorkflowTemplateCollection();
            requestPath = this.serverRelativeUrl;
        }

        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            SPWebApplication app = SPWebApplication.Lookup(uri);
            if (app == null)
                throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
            requestPath = Uri.UnescapeDataString(uri.AbsolutePath);
            SPSite found = null;
            foreach (SPSite s in app.Sites)
                if (IsUnder(requestPath, s.ServerRelativeUrl) && (found == null || s.ServerRelativeUrl.Length > found.ServerRelativeUrl.Length))
                    found = s;
            if (found == null)
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            m = found.m;
        }

        public SPSite(Guid id)
        {
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
                foreach (SPSite s in app.Sites)
                    if (s.ID == id) m = s.m;
            if (m == null)
                throw new FileNotFoundException("The site with the id " + id + " could not be found.");
            requestPath = m.serverRelativeUrl;
        }

        internal static bool IsUnder(string path, string root)
        {
            path = "/" + path.Trim('/');
            root = "/" + root.Trim('/');
            return root == "/" || string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }

        public Guid ID { get { return m.id; } }
        public string ServerRelativeUrl { get { return m.serverRelativeUrl; } }
        public string Url { get { return m.webApplication.GetResponseUri(SPUrlZone.Default).ToString().TrimEnd('/') + (m.serverRelativeUrl == "/" ? "" : m.serverRelativeUrl); } }
        public SPWebApplication WebApplication { get { return m.webApplication; } }
        public SPWeb RootWeb { get { return m.rootWeb; } }
        public SPFeatureCollection Features { get { return m.features; } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return m.eventReceivers; } }
        public SPUser Owner { get { return m.owner; } set { m.owner = value; } }
        public SPWorkflowManager WorkflowManager { get { return new SPWorkflowManager(m); } }
        internal SPWorkflowTemplateCollection WorkflowTemplates { get { return m.workflowTemplates; } }

        public SPWebCollection AllWebs
        {
            get
            {
                List<SPWeb> all = new List<SPWeb>();
                Collect(m.rootWeb, all);
                return new SPWebCollection(this, null, all);
            }
        }

        private static void Collect(SPWeb web, List<SPWeb> all)
        {
            if (web == null) return;
            all.Add(web);
            foreach (SPWeb child in web.ChildWebs) Collect(child, all);
        }

        internal SPSite Model { get { return m; } }
        internal List<SPPrincipal> Principals { get { return m.principals; } }
        internal SPRoleDefinitionCollection RoleDefinitions { get { return m.roleDefinitions; } }
        internal int NewPrincipalId() { return m.nextPrincipalId++; }
        internal void SetRootWeb(SPWeb web) { m.rootWeb = web; }
        internal void SetId(Guid siteId) { m.id = siteId; }

        /// <summary>The site's gallery of a kind (the list template gallery "_catalogs/lt"), made on first
        /// use.</summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            SPWeb root = m.rootWeb;
            foreach (SPList list in root.Lists)
                if (list.BaseTemplate == typeCatalog) return list;
            string url = typeCatalog == SPListTemplateType.ListTemplateCatalog ? "_catalogs/lt" : typeCatalog == SPListTemplateType.MasterPageCatalog ? "_catalogs/masterpage" : "_catalogs/wp";
            string title = typeCatalog == SPListTemplateType.ListTemplateCatalog ? "List Template Gallery" : typeCatalog == SPListTemplateType.MasterPageCatalog ? "Master Page Gallery" : "Web Part Gallery";
            return root.Lists[root.Lists.Add(title, "", url, typeCatalog)];
        }

        /// <summary>The templates saved in the list template gallery (.stp files), named by file name
        /// without extension; lists made from them are plain lists.</summary>
        public SPListTemplateCollection GetCustomListTemplates(SPWeb web)
        {
            List<SPListTemplate> templates = new List<SPListTemplate>();
            foreach (SPFile file in GetCatalog(SPListTemplateType.ListTemplateCatalog).RootFolder.Files)
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                templates.Add(new SPListTemplate(name, name, SPListTemplateType.GenericList, SPBaseType.GenericList, ""));
            }
            return new SPListTemplateCollection(templates);
        }

        /// <summary>The absolute URL of a server-relative one, on this site's web application.</summary>
        public string MakeFullUrl(string strUrl)
        {
            if (Uri.IsWellFormedUriString(strUrl, UriKind.Absolute)) return strUrl;
            return m.webApplication.GetResponseUri(SPUrlZone.Default).ToString().TrimEnd('/') + "/" + strUrl.TrimStart('/');
        }

        /// <summary>The deepest web under the URL this object was opened with.</summary>
        public SPWeb OpenWeb()
        {
            return Deepest(requestPath);
        }

        /// <summary>The web at a server-relative URL, or relative to the site collection.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string path = strUrl.Contains("://") ? Uri.UnescapeDataString(new Uri(strUrl).AbsolutePath) : strUrl;
            if (!path.StartsWith("/"))
                path = m.serverRelativeUrl.TrimEnd('/') + "/" + path;
            path = "/" + path.Trim('/');
            foreach (SPWeb w in AllWebs)
                if (string.Equals(w.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)) return w;
            throw new FileNotFoundException("There is no Web named \"" + strUrl + "\".");
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            foreach (SPWeb w in AllWebs)
                if (w.ID == gWebId) return w;
            throw new FileNotFoundException("There is no Web with the id " + gWebId + ".");
        }

        private SPWeb Deepest(string path)
        {
            SPWeb found = null;
            foreach (SPWeb w in AllWebs)
                if (IsUnder(path, w.ServerRelativeUrl) && (found == null || w.ServerRelativeUrl.Length > found.ServerRelativeUrl.Length))
                    found = w;
            return found ?? m.rootWeb;
        }

        public void Dispose()
        {
        }

        // Lock state, dates, quota and content database of the site collection.
        private bool writeLocked, readLocked, readOnly;
        private DateTime lastSecurityModified = DateTime.Now, lastContentModified = DateTime.Now;
        private SPQuota quota = new SPQuota();
        private SPContentDatabase contentDatabase;

        public bool WriteLocked { get { return m.writeLocked; } set { m.writeLocked = value; } }
        public bool ReadLocked { get { return m.readLocked; } set { m.readLocked = value; } }
        public bool ReadOnly { get { return m.readOnly; } set { m.readOnly = value; } }
        public bool CatchAccessDeniedException { get; set; }
        public DateTime LastSecurityModifiedDate { get { return m.lastSecurityModified; } internal set { m.lastSecurityModified = value; } }
        public DateTime LastContentModifiedDate { get { return m.lastContentModified; } internal set { m.lastContentModified = value; } }
        public SPQuota Quota { get { return m.quota; } set { m.quota = value; } }

        /// <summary>The web application's content database that holds this site collection.</summary>
        public SPContentDatabase ContentDatabase
        {
            get
            {
                if (m.contentDatabase == null)
                    m.contentDatabase = m.webApplication.ContentDatabases.DatabaseFor(this);
                return m.contentDatabase;
            }
        }

        /// <summary>Storage: the bytes of every file in the site collection's webs.</summary>
        public UsageInfo Usage
        {
            get
            {
                UsageInfo usage = new UsageInfo();
                foreach (SPWeb web in AllWebs)
                    usage.Storage += FolderBytes(web.RootFolder);
                return usage;
            }
        }

        private static long FolderBytes(SPFolder folder)
        {
            long bytes = 0;
            foreach (SPFile file in folder.Files) bytes += file.Length;
            foreach (SPFolder sub in folder.SubFolders) bytes += FolderBytes(sub);
            return bytes;
        }

        public struct UsageInfo
        {
            public long Storage;
        }

        public SPSite(Guid id, SPUrlZone zone) : this(id)
        {
        }

        public SPAudit Audit
        {
            get
            {
                SPAudit audit = SPAudit.For("site:" + ID);
                audit.Site = this;
                return audit;
            }
        }

        /// <summary>The changes the query asks for. The farm keeps no change log, so there are none.</summary>
        public SPChangeCollection GetChanges(SPChangeQuery query)
        {
            return new SPChangeCollection();
        }

        private Microsoft.SharePoint.Internal.SiteSettings Settings { get { return Microsoft.SharePoint.Internal.SiteSettings.For(ID); } }

        public bool AllowRssFeeds { get { return Settings.AllowRssFeeds; } set { Settings.AllowRssFeeds = value; } }
        public bool TrimAuditLog { get { return Settings.TrimAuditLog; } set { Settings.TrimAuditLog = value; } }
        public int AuditLogTrimmingRetention { get { return Settings.AuditLogTrimmingRetention; } set { Settings.AuditLogTrimmingRetention = value; } }
        public bool AllowUnsafeUpdates { get; set; }
        public int CompatibilityLevel { get { return 15; } }

        /// <summary>The zone of the web application the site was opened in.</summary>
        public SPUrlZone Zone { get { return SPUrlZone.Default; } }

        /// <summary>Opens the site as the user of the token.</summary>
        public SPSite(Guid id, SPUrlZone zone, SPUserToken userToken) : this(id, zone)
        {
            UserToken = userToken;
        }

        public SPUserToken UserToken { get; private set; }

        /// <summary>The second contact of the site collection (after the owner); null when none.</summary>
        public SPUser SecondaryContact { get { return m.secondaryContact; } set { m.secondaryContact = value; } }
        private SPUser secondaryContact;

        /// <summary>The site templates of the language that webs of this site collection can be made from.</summary>
        public SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            return RootWeb.GetAvailableWebTemplates(lcid);
        }

        /// <summary>Templates uploaded to the site collection's solution gallery: the farm file holds none.</summary>
        public SPWebTemplateCollection GetCustomWebTemplates(uint lcid)
        {
            return new SPWebTemplateCollection(new SPWebTemplate[0]);
        }

        public bool AllowDesigner { get { return Settings.AllowDesigner; } set { Settings.AllowDesigner = value; } }
        public bool AllowMasterPageEditing { get { return Settings.AllowMasterPageEditing; } set { Settings.AllowMasterPageEditing = value; } }
        public bool AllowRevertFromTemplate { get { return Settings.AllowRevertFromTemplate; } set { Settings.AllowRevertFromTemplate = value; } }
        public bool ShowURLStructure { get { return Settings.ShowURLStructure; } set { Settings.ShowURLStructure = value; } }
        public string PortalName { get { return Settings.PortalName; } set { Settings.PortalName = value; } }
        public string PortalUrl { get { return Settings.PortalUrl; } set { Settings.PortalUrl = value; } }

        /// <summary>Deletes the site collection from its web application.</summary>
        public void Delete(bool deleteADAccounts)
        {
            if (m.writeLocked || m.readOnly)
                throw new SPException("The site collection " + Url + " is locked.");
            m.webApplication.Sites.Remove(m);
        }

        /// <summary>The web at the URL; without requireExactUrl the deepest web above it.</summary>
        public SPWeb OpenWeb(string strUrl, bool requireExactUrl)
        {
            if (requireExactUrl)
                return OpenWeb(strUrl);
            string path = strUrl.Contains("://") ? Uri.UnescapeDataString(new Uri(strUrl).AbsolutePath) : strUrl;
            if (!path.StartsWith("/"))
                path = m.serverRelativeUrl.TrimEnd('/') + "/" + path;
            return Deepest("/" + path.Trim('/'));
        }

        /// <summary>The sandboxed solutions of the site collection.</summary>
        public SPUserSolutionCollection Solutions { get { return m.userSolutions ?? (m.userSolutions = new SPUserSolutionCollection()); } }
        private SPUserSolutionCollection userSolutions;
    
        /// <summary>True for a host-named site collection.</summary>
        public bool HostHeaderIsSiteName { get { return m.hostHeaderIsSiteName; } internal set { m.hostHeaderIsSiteName = value; } }
        private bool hostHeaderIsSiteName;

        /// <summary>True when a site collection answers exactly at the URL.</summary>
        public static bool Exists(Uri uri)
        {
            SPWebApplication app = SPWebApplication.Lookup(uri);
            if (app == null)
                return false;
            string path = "/" + Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
            foreach (SPSite s in app.Sites)
                if (string.Equals("/" + s.ServerRelativeUrl.Trim('/'), path, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        internal void MoveToDatabase(SPContentDatabase database) { m.contentDatabase = database; }

        /// <summary>The root web of a site collection made with no webs, and its owner as site collection administrator.</summary>
        internal void CreateRootWeb(string title, string description, string webTemplate, string ownerLogin, string ownerName, string ownerEmail)
        {
            SPUser owner = new SPUserCollection(this, null).AddUser(ownerLogin, ownerEmail, ownerName, "");
            owner.IsSiteAdmin = true;
            Owner = owner;
            SPWeb web = new SPWeb(this, null, "", title);
            web.Description = description ?? "";
            // SharePoint keeps the template's name apart from its configuration ("BLOG" of "BLOG#0").
            if (!string.IsNullOrEmpty(webTemplate)) web.WebTemplate = webTemplate.Split('#')[0];
            SetRootWeb(web);
        }

        /// <summary>The root web element of a site collection backup (an SPExport package of the site collection).</summary>
        internal static System.Xml.XmlElement BackupRootWeb(string filename)
        {
            System.Xml.XmlDocument package = new System.Xml.XmlDocument();
            package.Load(filename);
            System.Xml.XmlElement rootWeb = package.DocumentElement["Web"];
            if (rootWeb == null)
                throw new SPException("The file " + filename + " is not a site collection backup.");
            return rootWeb;
        }

        /// <summary>SharePoint's non-public restore (found by reflection) into this site collection, made with no webs: the
        /// backup's root web (title and template), owned by the system account, and its lists, items and sub webs.</summary>
        internal void Restore(string filename, bool createADAccounts, ref bool masterPageSettings, ref bool customActions)
        {
            System.Xml.XmlElement backupRoot = BackupRootWeb(filename);
            CreateRootWeb(backupRoot.GetAttribute("Title"), "", backupRoot.GetAttribute("Template"), "SHAREPOINT\\system", "System Account", "");

            string folder = Path.Combine(Path.GetTempPath(), "sprestore_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(filename, Path.Combine(folder, "restore.xml"));
            Microsoft.SharePoint.Deployment.SPImportSettings settings = new Microsoft.SharePoint.Deployment.SPImportSettings();
            settings.SiteUrl = Url;
            settings.FileLocation = folder;
            settings.BaseFileName = "restore";
            using (Microsoft.SharePoint.Deployment.SPImport import = new Microsoft.SharePoint.Deployment.SPImport(settings))
                import.Run();
            Directory.Delete(folder, true);
            Microsoft.SharePoint.Internal.FarmDatabases.Changed(this);
        }
}
}
