// Stand-in for Microsoft.SharePoint.SPWeb: a web of a site collection with its lists, subwebs,
// folders, properties, users, groups and role assignments. Creating (SPWebCollection.Add) and deleting
// a web run the web event receivers registered on the parent web and on the site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Internal;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public class SPWeb : SPSecurableObject, IDisposable
    {
        private readonly SPSite site;
        private readonly SPWeb parentWeb;
        private readonly List<SPWeb> childWebs = new List<SPWeb>();
        private readonly SPListCollection lists;
        private readonly SPPropertyBag properties = new SPPropertyBag();
        private readonly Hashtable allProperties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        private readonly SPFeatureCollection features;
        private readonly SPEventReceiverDefinitionCollection eventReceivers;
        private readonly SPFolder rootFolder;
        private SPRoleAssignmentCollection roleAssignments;

        internal SPWeb(SPSite site, SPWeb parentWeb, string name, string title)
        {
            this.site = site.Model;
            this.parentWeb = parentWeb;
            ID = Guid.NewGuid();
            Name = name ?? "";
            Title = title ?? "";
            Description = "";
            WebTemplate = "STS";
            Created = DateTime.Now;
            lists = new SPListCollection(this);
            features = new SPFeatureCollection(this, SPFeatureScope.Web);
            eventReceivers = new SPEventReceiverDefinitionCollection(this);
            rootFolder = new SPFolder(this, null, "", null);
            if (parentWeb == null) roleAssignments = new SPRoleAssignmentCollection(this);
        }

        public Guid ID { get; private set; }
        public string Name { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string WebTemplate { get; internal set; }
        public DateTime Created { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }
        public SPSite Site { get { return site; } }
        public SPWeb ParentWeb { get { return parentWeb; } }
        public Guid ParentWebId { get { return parentWeb == null ? Guid.Empty : parentWeb.ID; } }
        public bool IsRootWeb { get { return parentWeb == null; } }
        public SPListCollection Lists { get { return lists; } }
        public SPWebCollection Webs { get { return new SPWebCollection(site, this, childWebs); } }
        public SPPropertyBag Properties { get { return properties; } }
        public Hashtable AllProperties { get { return allProperties; } }
        public SPFeatureCollection Features { get { return features; } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return eventReceivers; } }
        public SPFolder RootFolder { get { return rootFolder; } }
        public SPFolderCollection Folders { get { return rootFolder.SubFolders; } }
        internal List<SPWeb> ChildWebs { get { return childWebs; } }

        public string ServerRelativeUrl
        {
            get { return parentWeb == null ? site.ServerRelativeUrl : parentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + Name; }
        }

        public string Url
        {
            get { return site.WebApplication.GetResponseUri(Administration.SPUrlZone.Default).ToString().TrimEnd('/') + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); }
        }

        public SPUserCollection SiteUsers { get { return new SPUserCollection(site, null); } }
        public SPUserCollection AllUsers { get { return SiteUsers; } }
        public SPUserCollection Users { get { return SiteUsers; } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(site, null); } }
        public SPGroupCollection Groups { get { return SiteGroups; } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return site.RoleDefinitions; } }

        public override bool HasUniqueRoleAssignments { get { return roleAssignments != null; } }

        public override SPRoleAssignmentCollection RoleAssignments
        {
            get { return roleAssignments ?? parentWeb.RoleAssignments; }
        }

        public override void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (roleAssignments != null) return;
            SPRoleAssignmentCollection inherited = parentWeb.RoleAssignments;
            roleAssignments = new SPRoleAssignmentCollection(this);
            if (copyRoleAssignments)
                foreach (SPRoleAssignment ra in inherited) roleAssignments.Add(ra.Copy());
        }

        public void ResetRoleInheritance()
        {
            if (parentWeb != null) roleAssignments = null;
        }

        /// <summary>The signed-in user: the system account inside RunWithElevatedPrivileges, else the
        /// farm's current user (Farm/@CurrentUser, or the web request's user).</summary>
        public SPUser CurrentUser
        {
            get
            {
                if (SPSecurity.IsElevated) return SPUser.SystemAccount(this);
                string login = CurrentLogin.Get(site.WebApplication.Farm);
                if (string.IsNullOrEmpty(login)) return null;
                SPUser user = SiteUsers.Find(login);
                return user ?? EnsureUser(login);
            }
        }

        public SPUser EnsureUser(string logonName)
        {
            SPUser user = SiteUsers.Find(logonName);
            if (user == null)
            {
                string name = logonName.Substring(logonName.LastIndexOf('\\') + 1);
                user = SiteUsers.AddUser(logonName, "", name, "");
            }
            return user;
        }

        public SPList GetList(string strUrl)
        {
            string path = "/" + strUrl.Trim('/');
            foreach (SPList list in lists)
                if (SPSite.IsUnder(path, list.RootFolder.ServerRelativeUrl)) return list;
            throw new FileNotFoundException("The list " + strUrl + " does not exist.");
        }

        public SPFolder GetFolder(string strUrl)
        {
            SPFolder folder = rootFolder.Find(WebRelative(strUrl));
            return folder ?? new SPFolder(this, null, Path.GetFileName(strUrl.TrimEnd('/')), null, false);
        }

        public SPFile GetFile(string strUrl)
        {
            string rel = WebRelative(strUrl);
            int slash = rel.LastIndexOf('/');
            SPFolder folder = slash < 0 ? rootFolder : rootFolder.Find(rel.Substring(0, slash));
            SPFile file = folder == null ? null : folder.Files.Find(rel.Substring(slash + 1));
            return file ?? new SPFile(folder ?? rootFolder, rel.Substring(slash + 1), null, false);
        }

        /// <summary>A URL (absolute, server-relative or web-relative) made relative to this web.</summary>
        internal string WebRelative(string url)
        {
            string path = url.Contains("://") ? Uri.UnescapeDataString(new Uri(url).AbsolutePath) : url;
            if (path.StartsWith("/"))
            {
                string root = ServerRelativeUrl.TrimEnd('/');
                if (path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase)) path = path.Substring(root.Length);
                else if (string.Equals(path, root, StringComparison.OrdinalIgnoreCase)) path = "";
            }
            return path.Trim('/');
        }

        public void Update()
        {
        }

        /// <summary>Deletes the web after the WebDeleting receivers allow it.</summary>
        public void Delete()
        {
            if (parentWeb == null)
                throw new SPException("The root web of a site collection cannot be deleted on its own.");
            if (childWebs.Count > 0)
                throw new SPException("Error deleting Web site \"" + ServerRelativeUrl + "\". You can't delete a site that has subsites.");
            SPWebEventProperties props = new SPWebEventProperties(SPEventReceiverType.WebDeleting, this, ID, ParentWebId, ServerRelativeUrl);
            if (!EventHost.Run(props, eventReceivers, site.EventReceivers)) return;
            parentWeb.ChildWebs.Remove(this);
            props = new SPWebEventProperties(SPEventReceiverType.WebDeleted, parentWeb, ID, ParentWebId, ServerRelativeUrl);
            EventHost.Run(props, parentWeb.EventReceivers, site.EventReceivers);
        }

        public void Dispose()
        {
        }
    }
}
