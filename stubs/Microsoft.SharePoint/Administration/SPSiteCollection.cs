// Stand-in for Microsoft.SharePoint.Administration.SPSiteCollection: a web application's site
// collections, by index or URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly List<SPSite> sites = new List<SPSite>();
        private readonly SPWebApplication webApplication;

        internal SPSiteCollection(SPWebApplication webApplication)
        {
            this.webApplication = webApplication;
        }

        internal void Add(SPSite site)
        {
            sites.Add(site);
        }

        /// <summary>A new site collection at the URL, with no webs yet.</summary>
        internal SPSite AddEmpty(string siteUrl)
        {
            string path = "/" + (siteUrl.Contains("://") ? new Uri(siteUrl).AbsolutePath : siteUrl).Trim('/');
            if (sites.Exists(s => string.Equals(s.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("Another site already exists at " + path + ".");
            SPSite site = new SPSite(webApplication, path);
            sites.Add(site);
            return site;
        }

        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail)
        {
            SPSite site = AddEmpty(siteUrl);
            // nLCID is ignored in this stub, unlike SharePoint, which creates the site collection
            // in that language.
            site.CreateRootWeb(title, description, webTemplate, ownerLogin, ownerName, ownerEmail);
            return site;
        }

        public int Count { get { return sites.Count; } }
        public SPWebApplication WebApplication { get { return webApplication; } }
        public SPSite this[int index] { get { return sites[index]; } }

        public SPSite this[string url]
        {
            get
            {
                string path = url.Contains("://") ? new Uri(url).AbsolutePath : url;
                path = "/" + path.Trim('/');
                SPSite site = sites.Find(s => string.Equals(s.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
                if (site == null) throw new FileNotFoundException("The site " + url + " could not be found in the Web application.");
                return site;
            }
        }

        public IEnumerator<SPSite> GetEnumerator() { return sites.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Remove(SPSite site)
        {
            sites.RemoveAll(s => s.ID == site.ID);
        }
    
        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail,
            string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail)
        {
            SPSite site = Add(siteUrl, title, description, nLCID, webTemplate, ownerLogin, ownerName, ownerEmail);
            if (!string.IsNullOrEmpty(secondaryContactLogin))
            {
                SPUser secondary = new SPUserCollection(site, null).AddUser(secondaryContactLogin, secondaryContactEmail ?? "", secondaryContactName ?? secondaryContactLogin, "");
                secondary.IsSiteAdmin = true;
                site.SecondaryContact = secondary;
            }
            return site;
        }

        public SPSite Add(string siteUrl, string title, string description, uint nLCID, int compatibilityLevel, string webTemplate, string ownerLogin, string ownerName, string ownerEmail,
            string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail, bool useHostHeaderAsSiteName)
        {
            // compatibilityLevel is ignored in this stub, unlike SharePoint, which creates the
            // site collection at that compatibility level.
            SPSite site = Add(siteUrl, title, description, nLCID, webTemplate, ownerLogin, ownerName, ownerEmail, secondaryContactLogin, secondaryContactName, secondaryContactEmail);
            site.HostHeaderIsSiteName = useHostHeaderAsSiteName;
            return site;
        }

        /// <summary>SharePoint's non-public overload (found by reflection) that creates the site collection in the given
        /// content database.</summary>
        internal SPSite Add(SPContentDatabase database, SPSiteSubscription siteSubscription, string siteUrl, string title, string description, uint nLCID, int compatibilityLevel,
            string webTemplate, string ownerLogin, string ownerName, string ownerEmail, string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail,
            string quotaTemplate, string sscRootWebUrl, bool useHostHeaderAsSiteName)
        {
            if (database == null || database.WebApplication != webApplication)
                throw new SPException("The content database does not belong to the web application.");
            // siteSubscription and quotaTemplate are ignored in this stub, unlike SharePoint,
            // which puts the new site collection in that subscription and gives it that quota.
            SPSite site = Add(siteUrl, title, description, nLCID, compatibilityLevel, webTemplate, ownerLogin, ownerName, ownerEmail, secondaryContactLogin, secondaryContactName, secondaryContactEmail, useHostHeaderAsSiteName);
            site.MoveToDatabase(database);
            Microsoft.SharePoint.Internal.FarmDatabases.Changed(site);
            return site;
        }

        /// <summary>Writes the site collection (its webs, lists and items) to the backup file, as an
        /// uncompressed SPExport package.</summary>
        public void Backup(string strSiteUrl, string strFilename, bool bOverwrite)
        {
            if (File.Exists(strFilename) && !bOverwrite)
                throw new SPException("The backup file " + strFilename + " exists.");
            SPSite site = this[strSiteUrl];
            // SharePoint's own site collection backups are not content migration packages and can
            // only be read back by Restore, whereas this stub writes the same package an export
            // would.
            string folder = Path.Combine(Path.GetTempPath(), "spbackup_" + Guid.NewGuid().ToString("N"));
            Microsoft.SharePoint.Deployment.SPExportSettings settings = new Microsoft.SharePoint.Deployment.SPExportSettings();
            settings.SiteUrl = site.Url;
            settings.FileLocation = folder;
            settings.BaseFileName = "backup";
            settings.FileCompression = false;
            settings.OverwriteExistingDataFile = true;
            Microsoft.SharePoint.Deployment.SPExportObject root = new Microsoft.SharePoint.Deployment.SPExportObject();
            root.Id = site.ID;
            root.Type = Microsoft.SharePoint.Deployment.SPDeploymentObjectType.Site;
            root.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.All;
            settings.ExportObjects.Add(root);
            using (Microsoft.SharePoint.Deployment.SPExport export = new Microsoft.SharePoint.Deployment.SPExport(settings))
                export.Run();
            File.Copy(Path.Combine(folder, "backup.xml"), strFilename, true);
            Directory.Delete(folder, true);
        }

        /// <summary>Creates the site collection at the URL from a backup file (replacing an existing one
        /// only when bOverwrite is set) and imports its content.</summary>
        public void Restore(string strSiteUrl, string strFilename, bool bOverwrite)
        {
            SPSite.BackupRootWeb(strFilename);
            string path = "/" + (strSiteUrl.Contains("://") ? new Uri(strSiteUrl).AbsolutePath : strSiteUrl).Trim('/');
            SPSite existing = sites.Find(s => string.Equals(s.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!bOverwrite)
                    throw new SPException("Another site already exists at " + path + ".");
                Remove(existing);
            }
            bool masterPage = false, customActions = false;
            AddEmpty(strSiteUrl).Restore(strFilename, false, ref masterPage, ref customActions);
        }
}
}
