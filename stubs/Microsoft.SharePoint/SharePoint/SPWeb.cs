// Stand-in for Microsoft.SharePoint.SPWeb: a web of a site collection with its lists, subwebs,
// folders, properties, users, groups and role assignments. Creating (SPWebCollection.Add) and deleting
// a web run the web event receivers registered on the parent web and on the site collection;
// BreakRoleInheritance runs the InheritanceBreaking security receivers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Internal;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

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
        private readonly List<SPListTemplate> listTemplates = new List<SPListTemplate>();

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

        public Guid ID { get; internal set; }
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
        /// <summary>The list definitions of the features activated on this web.</summary>
        /// <summary>The site collection's hidden user information list (made on first use): an item for each site
        /// group under the group's ID, with its name and, in Notes, its description.</summary>
        public SPList SiteUserInfoList
        {
            get
            {
                SPWeb root = site.RootWeb;
                SPList list = root.Lists.FirstOrDefault(l => l.BaseTemplate == SPListTemplateType.UserInformation);
                if (list == null)
                {
                    list = root.Lists[root.Lists.Add("User Information List", "", "_catalogs/users", SPListTemplateType.UserInformation)];
                    list.Hidden = true;
                    list.Fields.Add("Notes", SPFieldType.Note, false);
                }
                foreach (SPGroup group in SiteGroups)
                    list.KeepPrincipal(group.ID, group.Name, group.Description);
                return list;
            }
        }

        public SPListTemplateCollection ListTemplates { get { return new SPListTemplateCollection(listTemplates); } }
        internal List<SPListTemplate> FeatureListTemplates { get { return listTemplates; } }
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
        public SPRoleDefinitionCollection RoleDefinitions { get { return IsRootWeb ? site.RoleDefinitions : (ownRoleDefinitions ?? new SPRoleDefinitionCollection(parentWeb.RoleDefinitions.Definitions, this)); } }
        public SPWorkflowTemplateCollection WorkflowTemplates { get { return site.WorkflowTemplates; } }

        public override bool HasUniqueRoleAssignments { get { return roleAssignments != null; } }

        public override SPRoleAssignmentCollection RoleAssignments
        {
            get { return roleAssignments ?? parentWeb.RoleAssignments; }
        }

        public override void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (roleAssignments != null) return;
            EventHost.Run(new SPSecurityEventProperties(SPEventReceiverType.InheritanceBreaking, this, SPObjectType.Web, Url, 0), eventReceivers, site.EventReceivers);
            SPRoleAssignmentCollection inherited = parentWeb.RoleAssignments;
            roleAssignments = new SPRoleAssignmentCollection(this);
            if (copyRoleAssignments)
                roleAssignments.AddCopies(inherited.Select(ra => ra.Copy()));
        }

        public override void ResetRoleInheritance()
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
            FarmDatabases.Changed(site);
        }

        public void Dispose()
        {
        }

        // Site collection administrators, permission checks, list batches, look and recycle bin.
        public SPUserCollection SiteAdministrators
        {
            get { return new SPUserCollection(site, site.RootWeb.SiteUsers.Where(u => u.IsSiteAdmin).ToList()); }
        }

        /// <summary>
        /// Site collection administrators have every permission; anyone else has those of the
        /// roles assigned on this web to them or to a group they are in.
        /// </summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            SPUser user = SiteUsers.Find(login);
            if (user == null) return false;
            if (user.IsSiteAdmin) return true;
            SPBasePermissions granted = SPBasePermissions.EmptyMask;
            foreach (SPRoleAssignment assignment in RoleAssignments)
            {
                SPGroup group = assignment.Member as SPGroup;
                if (assignment.Member == user || (group != null && group.Members.Contains(user)))
                    foreach (SPRoleDefinition role in assignment.RoleDefinitionBindings)
                        granted |= role.BasePermissions;
            }
            return (granted & permissionMask) == permissionMask;
        }

        /// <summary>
        /// Runs a list batch: each Method names its list (SetList, by id) and its command (SetVar
        /// Cmd): Delete removes the item SetVar ID; Save with ID New adds an item whose fields are
        /// the SetVars named "urn:schemas-microsoft-com:office:office#Field". Gives one Result per
        /// method.
        /// </summary>
        public string ProcessBatchData(string batchXml)
        {
            const string fieldPrefix = "urn:schemas-microsoft-com:office:office#";
            var results = new System.Text.StringBuilder("<Results>");
            foreach (System.Xml.Linq.XElement method in System.Xml.Linq.XDocument.Parse(batchXml).Root.Elements("Method"))
            {
                string code = "0";
                try
                {
                    SPList list = lists[new Guid(method.Element("SetList").Value.Trim())];
                    var vars = method.Elements("SetVar").ToDictionary(v => (string)v.Attribute("Name"), v => v.Value);
                    if (vars["Cmd"] == "Delete")
                        list.GetItemById(int.Parse(vars["ID"])).Delete();
                    else if (vars["Cmd"] == "Save")
                    {
                        SPListItem item = vars["ID"] == "New" ? list.AddItem() : list.GetItemById(int.Parse(vars["ID"]));
                        foreach (var v in vars.Where(v => v.Key.StartsWith(fieldPrefix)))
                            item[v.Key.Substring(fieldPrefix.Length)] = v.Value;
                        item.Update();
                    }
                }
                catch (Exception ex)
                {
                    code = "0x81020014 " + ex.Message;
                }
                results.AppendFormat("<Result ID=\"{0}\" Code=\"{1}\" />", (string)method.Attribute("ID"), System.Security.SecurityElement.Escape(code));
            }
            return results.Append("</Results>").ToString();
        }

        /// <summary>The web's recycle bin: the items and lists recycled in it.</summary>
        public SPRecycleBinItemCollection RecycleBin { get { return recycleBin; } }
        private readonly SPRecycleBinItemCollection recycleBin = new SPRecycleBinItemCollection();

        /// <summary>Puts a recycled object into the web's recycle bin, deleted now by the current user.</summary>
        internal Guid Recycled(string title, string dirName, SPRecycleBinItemType type, long size)
        {
            SPUser user = CurrentUser;
            SPRecycleBinItem item = new SPRecycleBinItem { ID = Guid.NewGuid(), Title = title, DirName = dirName, ItemType = type, ItemState = SPRecycleBinItemState.FirstStageRecycleBin, DeletedByName = user == null ? "" : user.Name, DeletedDate = DateTime.UtcNow, Size = size };
            recycleBin.Add(item);
            return item.ID;
        }
        public short Configuration { get; set; }
        public string CustomMasterUrl { get; set; } = "/_catalogs/masterpage/seattle.master";
        public string Theme { get; set; } = "";

        /// <summary>The latest change of a list item or file in the web's lists (the web's creation when none).</summary>
        public DateTime LastItemModifiedDate
        {
            get
            {
                DateTime last = Created;
                foreach (SPList list in lists)
                    foreach (SPListItem item in list.Items)
                        if (item["Modified"] is DateTime && (DateTime)item["Modified"] > last) last = (DateTime)item["Modified"];
                return last;
            }
        }

        public SPAudit Audit { get { return SPAudit.For("web:" + ID); } }

        /// <summary>The changes the query asks for. The farm keeps no change log, so there are none.</summary>
        public SPChangeCollection GetChanges(SPChangeQuery query)
        {
            return new SPChangeCollection();
        }

        public enum WebAnonymousState
        {
            Disabled = 0,
            Enabled = 1,
            On = 2
        }

        private SPContentTypeCollection contentTypes;
        private SPFieldCollection webFields;
        private readonly List<SPGroup> associatedGroups = new List<SPGroup>();

        public WebASPXPageIndexMode ASPXPageIndexMode { get; set; }
        public WebAnonymousState AnonymousState { get; set; }
        public bool AllowAnonymousAccess { get { return AnonymousState != WebAnonymousState.Disabled; } }
        public bool AllowAutomaticASPXPageIndexing { get; set; }
        public bool AllowRssFeeds { get; set; } = true;
        public IList<SPGroup> AssociatedGroups { get { return associatedGroups; } }
        public bool ExcludeFromOfflineClient { get; set; }
        public uint Language { get; set; } = 1033;
        public System.Globalization.CultureInfo Locale { get; set; } = new System.Globalization.CultureInfo(1033);
        public string MasterUrl { get; set; } = "/_catalogs/masterpage/seattle.master";
        public bool NoCrawl { get; set; }
        public bool QuickLaunchEnabled { get; set; } = true;
        public string RequestAccessEmail { get; set; } = "";
        public bool RequestAccessEnabled { get { return !string.IsNullOrEmpty(RequestAccessEmail); } }
        public string SiteLogoDescription { get; set; } = "";
        public string SiteLogoUrl { get; set; } = "";
        public bool SyndicationEnabled { get; set; } = true;
        public bool TreeViewEnabled { get; set; }
        public int UIVersion { get; set; } = 15;
        public bool UIVersionConfigurationEnabled { get; set; }

        /// <summary>The site columns of this web.</summary>
        public SPFieldCollection Fields { get { return webFields ?? (webFields = new SPFieldCollection(this)); } }

        /// <summary>The site columns of this web and the webs above it.</summary>
        public SPFieldCollection AvailableFields
        {
            get
            {
                SPFieldCollection all = SPFieldCollection.Detached();
                for (SPWeb w = this; w != null; w = w.ParentWeb)
                    foreach (SPField f in w.Fields)
                        all.AddExisting(f);
                return all;
            }
        }

        /// <summary>The content types defined on this web.</summary>
        public SPContentTypeCollection ContentTypes { get { return contentTypes ?? (contentTypes = new SPContentTypeCollection(AvailableFields)); } }

        /// <summary>The content types of this web and the webs above it.</summary>
        public SPContentTypeCollection AvailableContentTypes
        {
            get
            {
                SPContentTypeCollection all = new SPContentTypeCollection(AvailableFields);
                for (SPWeb w = this; w != null; w = w.ParentWeb)
                    foreach (SPContentType t in w.ContentTypes)
                        all.Add(t);
                return all;
            }
        }

        /// <summary>The files at the top of the web (its root folder's).</summary>
        public SPFileCollection Files { get { return RootFolder.Files; } }

        /// <summary>The site templates offered for new sub webs in the language.</summary>
        public SPWebTemplateCollection GetAvailableWebTemplates(uint lcid)
        {
            List<SPWebTemplate> templates = new List<SPWebTemplate>
            {
                new SPWebTemplate("STS#0", "Team Site", lcid, 1, 0) { DisplayCategory = "Collaboration" },
                new SPWebTemplate("STS#1", "Blank Site", lcid, 1, 1) { DisplayCategory = "Collaboration" },
                new SPWebTemplate("BLOG#0", "Blog", lcid, 9, 0) { DisplayCategory = "Collaboration" },
                new SPWebTemplate("PROJECTSITE#0", "Project Site", lcid, 6215, 0) { DisplayCategory = "Collaboration" }
            };
            return new SPWebTemplateCollection(templates);
        }

        internal override SPWeb SecurableWeb { get { return this; } }

        /// <summary>The file with the unique id, in any folder of the web.</summary>
        public SPFile GetFile(Guid uniqueId)
        {
            foreach (SPList list in Lists)
                foreach (SPListItem item in list.Items)
                    if (item.UniqueId == uniqueId && item.File != null)
                        return item.File;
            throw new System.IO.FileNotFoundException("The file with the id " + uniqueId + " was not found.");
        }

        public SPWebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage)
        {
            return GetAvailableWebTemplates(lcid);
        }
        private SPRegionalSettings regionalSettings;
        public SPRegionalSettings RegionalSettings { get { return regionalSettings ?? (regionalSettings = new SPRegionalSettings(Language)); } }

        private Microsoft.SharePoint.Navigation.SPNavigation navigation;

        /// <summary>The web's top link bar and quick launch, empty until links are added.</summary>
        public Microsoft.SharePoint.Navigation.SPNavigation Navigation
        {
            get
            {
                if (navigation == null)
                    navigation = new Microsoft.SharePoint.Navigation.SPNavigation(this);
                return navigation;
            }
        }

        /// <summary>The alerts on this web's lists and items.</summary>
        public SPAlertCollection Alerts
        {
            get
            {
                Guid webId = ID;
                return new SPAlertCollection(a => a.ParentWebId == webId, CurrentUser);
            }
        }

        /// <summary>The list whose root folder or a view page is at the (server-relative or full) URL.</summary>
        public SPList GetListFromUrl(string pageUrl)
        {
            string path = pageUrl.Contains("://") ? Uri.UnescapeDataString(new Uri(pageUrl).AbsolutePath) : pageUrl;
            path = "/" + path.Trim('/');
            SPList found = null;
            foreach (SPList list in Lists)
            {
                string root = "/" + list.RootFolder.ServerRelativeUrl.Trim('/');
                if ((string.Equals(path, root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
                    && (found == null || root.Length > found.RootFolder.ServerRelativeUrl.Trim('/').Length + 1))
                    found = list;
            }
            if (found == null)
                throw new FileNotFoundException("There is no list at " + pageUrl + ".");
            return found;
        }

        /// <summary>The user who made the web; the site collection's owner unless set.</summary>
        public SPUser Author { get { return author ?? site.Owner; } set { author = value; } }
        private SPUser author;

        /// <summary>The portal the web links to, and whether it belongs to that portal.</summary>
        public string PortalUrl { get { return site.PortalUrl; } }
        public bool PortalMember { get { return !string.IsNullOrEmpty(site.PortalUrl); } }

        /// <summary>The number of the web's template (STS: 1, BLOG: 9, ...); set with the template.</summary>
        public int WebTemplateId { get; set; } = 1;

        /// <summary>Sets the web's theme by name ("none" clears it).</summary>
        public void ApplyTheme(string strNewTheme)
        {
            Theme = string.Equals(strNewTheme, "none", StringComparison.OrdinalIgnoreCase) ? "" : (strNewTheme ?? "");
        }

        /// <summary>How users sign in to the web: Windows unless the web application uses forms.</summary>
        public System.Web.Configuration.AuthenticationMode AuthenticationMode { get; set; } = System.Web.Configuration.AuthenticationMode.Windows;

        /// <summary>The item (or file's item) at the server-relative or full URL.</summary>
        public SPListItem GetListItem(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            if (file == null || !file.Exists || file.Item == null)
                throw new FileNotFoundException("There is no item at " + strUrl + ".");
            return file.Item;
        }

        /// <summary>
        /// The items of the webs and lists the query names that match its Where, one row each with the
        /// view fields (by Name) and ListId, WebId and ID.
        /// </summary>
        public System.Data.DataTable GetSiteData(SPSiteDataQuery query)
        {
            string webs = query.Webs ?? "";
            List<SPWeb> scope = new List<SPWeb>();
            if (webs.IndexOf("SiteCollection", StringComparison.OrdinalIgnoreCase) >= 0)
                foreach (SPWeb w in site.AllWebs) scope.Add(w);
            else if (webs.IndexOf("Recursive", StringComparison.OrdinalIgnoreCase) >= 0)
                AddWithSubWebs(this, scope);
            else
                scope.Add(this);

            System.Xml.Linq.XElement lists = string.IsNullOrEmpty(query.Lists) ? null : System.Xml.Linq.XElement.Parse(query.Lists);
            string baseType = lists == null ? null : (string)lists.Attribute("BaseType");
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(query.ViewFields))
                foreach (System.Xml.Linq.XElement f in System.Xml.Linq.XElement.Parse("<V>" + query.ViewFields + "</V>").Elements())
                {
                    // A field named by its id is a built-in one.
                    string name = f.Attribute("Name") != null ? (string)f.Attribute("Name") : f.Attribute("ID") != null ? SPBuiltInFieldId.NameOf(new Guid((string)f.Attribute("ID"))) : null;
                    if (name != null) names.Add(name);
                }

            // As SharePoint gives them: ListId and WebId first, then the view fields (ID among them).
            System.Data.DataTable table = new System.Data.DataTable();
            foreach (string name in new[] { "ListId", "WebId" }.Concat(names).Concat(new[] { "ID" }).Distinct(StringComparer.OrdinalIgnoreCase))
                table.Columns.Add(name, typeof(string));
            foreach (SPWeb w in scope)
            {
                foreach (SPList list in w.Lists)
                {
                    if (baseType != null && ((int)list.BaseType).ToString() != baseType)
                        continue;
                    // As in SharePoint, a list without a column that the query names is not queried.
                    if (!string.IsNullOrEmpty(query.Query) && System.Xml.Linq.XElement.Parse("<Q>" + query.Query + "</Q>").Descendants("FieldRef")
                        .Any(f => f.Attribute("Name") != null && !list.Fields.ContainsField((string)f.Attribute("Name"))))
                        continue;
                    foreach (SPListItem item in list.GetItems(new SPQuery { Query = query.Query }))
                    {
                        if (query.RowLimit > 0 && table.Rows.Count >= query.RowLimit)
                            return table;
                        System.Data.DataRow row = table.NewRow();
                        foreach (string name in names)
                            if (string.Equals(name, "FileRef", StringComparison.OrdinalIgnoreCase))
                                row[name] = item.ID + ";#" + Convert.ToString(item.GetValue("FileRef")).TrimStart('/');
                            else if (list.Fields.ContainsField(name))
                                row[name] = Convert.ToString(item[name]);
                        row["ListId"] = list.ID.ToString("B").ToUpperInvariant();
                        row["WebId"] = w.ID.ToString("B").ToUpperInvariant();
                        row["ID"] = item.ID.ToString();
                        table.Rows.Add(row);
                    }
                }
            }
            return table;
        }

        private static void AddWithSubWebs(SPWeb web, List<SPWeb> scope)
        {
            scope.Add(web);
            foreach (SPWeb sub in web.Webs)
                AddWithSubWebs(sub, scope);
        }

    
        private SPRoleDefinitionCollection ownRoleDefinitions;

        /// <summary>True for the root web and for a web that stopped inheriting its permission levels.</summary>
        public bool HasUniqueRoleDefinitions { get { return IsRootWeb || ownRoleDefinitions != null; } }

        internal SPRoleDefinitionCollection OwnRoleDefinitions { get { return ownRoleDefinitions; } set { ownRoleDefinitions = value; } }

        private Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection webWorkflowAssociations;

        /// <summary>The workflows associated with the web itself (site workflows).</summary>
        public Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return webWorkflowAssociations ?? (webWorkflowAssociations = new Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection(null)); }
        }

        /// <summary>The running instances of the web's site workflows.</summary>
        public Microsoft.SharePoint.Workflow.SPWorkflowCollection Workflows
        {
            get
            {
                lock (Microsoft.SharePoint.Workflow.SPWorkflow.Registry)
                    return new Microsoft.SharePoint.Workflow.SPWorkflowCollection(Microsoft.SharePoint.Workflow.SPWorkflow.Registry.Where(w => !w.IsCompleted && WorkflowAssociations[w.AssociationId] != null).ToList());
            }
        }

        /// <summary>False once the web has been deleted from its site collection.</summary>
        public bool Exists
        {
            get
            {
                if (ParentWeb == null)
                    return Site.RootWeb != null && Site.RootWeb.ID == ID;
                foreach (SPWeb sub in ParentWeb.Webs)
                    if (sub.ID == ID)
                        return true;
                return false;
            }
        }

        /// <summary>Whether the web has permissions of its own rather than inherited ones.</summary>
        public bool HasUniquePerm { get { return HasUniqueRoleAssignments; } }

        /// <summary>The folder with that id in the web's lists, or a folder that does not exist.</summary>
        public SPFolder GetFolder(Guid uniqueId)
        {
            foreach (SPList list in Lists)
            {
                SPFolder found = FindFolder(list.RootFolder, uniqueId);
                if (found != null)
                    return found;
            }
            return GetFolder(uniqueId.ToString("B"));
        }

        private static SPFolder FindFolder(SPFolder folder, Guid uniqueId)
        {
            if (folder.UniqueId == uniqueId)
                return folder;
            foreach (SPFolder sub in folder.SubFolders)
            {
                SPFolder found = FindFolder(sub, uniqueId);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
