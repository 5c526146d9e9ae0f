// Part of the SharePoint stand-in (no counterpart in the object model): builds the in-memory farm
// from a farm XML file (layout in Administration/SPFarm.cs).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Internal
{
    internal static class FarmReader
    {
        internal static SPFarm Read(string path)
        {
            string full = Path.GetFullPath(path);
            string folder = Path.GetDirectoryName(full);
            XElement root = XDocument.Load(full).Root;
            SPFarm farm = new SPFarm();
            farm.FilePath = full;
            farm.Name = Attr(root, "Name", "SharePoint_Config");
            if (root.Attribute("Id") != null) farm.Id = new Guid((string)root.Attribute("Id"));
            if (root.Attribute("BuildVersion") != null) farm.BuildVersion = new Version((string)root.Attribute("BuildVersion"));
            farm.HivePath = Path.Combine(folder, Attr(root, "HivePath", "hive"));
            string logs = (string)root.Attribute("LogLocation");
            farm.LogLocation = string.IsNullOrEmpty(logs) ? null : Path.Combine(folder, logs);
            farm.CurrentUserLogin = (string)root.Attribute("CurrentUser");
            farm.DatabaseServer = (string)root.Attribute("DatabaseServer");
            farm.DatabaseUser = (string)root.Attribute("DatabaseUser");
            farm.DatabasePassword = (string)root.Attribute("DatabasePassword");
            foreach (XElement p in root.Elements("Property"))
                farm.Properties[(string)p.Attribute("Key")] = (string)p.Attribute("Value");
            foreach (XElement s in root.Elements("Server"))
                farm.Servers.Add(new SPServer((string)s.Attribute("Name"), Attr(s, "Address", "127.0.0.1"), farm));
            if (farm.Servers.Count == 0)
                farm.Servers.Add(new SPServer(Environment.MachineName, "127.0.0.1", farm));

            SPWebService content = new SPWebService("", farm);
            SPWebService admin = new SPWebService("WSS_Administration", farm);
            farm.Services.Add(content);
            farm.Services.Add(admin);
            farm.ContentService = content;
            farm.AdministrationService = admin;
            // The database service: one server, online, holding the configuration database.
            SPDatabaseService databases = new SPDatabaseService();
            farm.Services.Add(databases);
            SPDatabaseServiceInstance databaseServer = new SPDatabaseServiceInstance(SPDatabase.FarmDatabaseServer(farm)) { Status = SPObjectStatus.Online, Service = databases };
            databaseServer.Databases.Add(new SPConfigurationDatabase(farm.Name, databaseServer.Server));
            databases.Instances.Add(databaseServer);
            foreach (SPServer server in farm.Servers)
                new SPWebServiceInstance(content, server);
            foreach (XElement w in root.Elements("WebApplication"))
                content.WebApplications.Add(ReadWebApplication(w, content, folder));

            string features = Path.Combine(farm.HivePath, "TEMPLATE", "FEATURES");
            if (Directory.Exists(features))
                foreach (string manifest in Directory.GetFiles(features, "Feature.xml", SearchOption.AllDirectories))
                    farm.FeatureDefinitions.Add(manifest, Guid.Empty, true);
            FarmDatabases.Create(farm);
            return farm;
        }

        private static string Attr(XElement e, string name, string fallback)
        {
            string value = (string)e.Attribute(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static SPWebApplication ReadWebApplication(XElement e, SPWebService service, string folder)
        {
            SPWebApplication app = new SPWebApplication((string)e.Attribute("Name"), service);
            if (e.Attribute("Id") != null) app.Id = new Guid((string)e.Attribute("Id"));
            app.ApplicationPool = new SPApplicationPool(Attr(e, "ApplicationPool", app.Name)) { Username = service.Farm.CurrentUserLogin };
            // Every web application is connected to the farm's usage application (its logging database).
            app.ServiceApplicationProxyGroup.Proxies.Add(new SPUsageApplicationProxy(new SPUsageApplication(SPDatabase.FarmDatabaseServer(service.Farm))));
            string url = (string)e.Attribute("Url");
            app.AlternateUrls.Add(new SPAlternateUrl(url.EndsWith("/") ? url : url + "/", SPUrlZone.Default));
            foreach (XElement a in e.Elements("AlternateUrl"))
                app.AlternateUrls.Add(new SPAlternateUrl((string)a.Attribute("Url"), (SPUrlZone)Enum.Parse(typeof(SPUrlZone), Attr(a, "Zone", "Intranet"), true)));
            string iis = Attr(e, "IisPath", Path.Combine("iis", app.Name));
            app.IisSettings[SPUrlZone.Default] = new SPIisSettings(Path.Combine(folder, iis)) { ServerComment = app.Name };
            foreach (XElement p in e.Elements("Property"))
                app.Properties[(string)p.Attribute("Key")] = (string)p.Attribute("Value");
            foreach (XElement d in e.Elements("ContentDatabase"))
                app.ContentDatabases.Add((string)d.Attribute("Name"), app);
            foreach (XElement j in e.Elements("JobDefinition"))
                new SPJobDefinition((string)j.Attribute("Name"), app, null, SPJobLockType.None) { IsDisabled = (bool?)j.Attribute("IsDisabled") ?? false }.Update();
            foreach (XElement s in e.Elements("Site"))
                app.Sites.Add(ReadSite(s, app));
            return app;
        }

        private static SPSite ReadSite(XElement e, SPWebApplication app)
        {
            SPSite site = new SPSite(app, Attr(e, "Url", "/"));
            if (e.Attribute("Id") != null) site.SetId(new Guid((string)e.Attribute("Id")));
            SPUserCollection users = new SPUserCollection(site, null);
            foreach (XElement u in e.Elements("User"))
            {
                SPUser user = users.AddUser((string)u.Attribute("Login"), (string)u.Attribute("Email"), Attr(u, "Name", (string)u.Attribute("Login")), "");
                user.IsSiteAdmin = (bool?)u.Attribute("IsSiteAdmin") ?? false;
            }
            if (e.Attribute("Owner") != null)
                site.Owner = users.Find((string)e.Attribute("Owner"));
            SPGroupCollection groups = new SPGroupCollection(site, null);
            foreach (XElement g in e.Elements("Group"))
            {
                SPUser owner = g.Attribute("Owner") == null ? site.Owner : users.Find((string)g.Attribute("Owner"));
                groups.Add((string)g.Attribute("Name"), owner, null, (string)g.Attribute("Description"));
                SPGroup group = groups[(string)g.Attribute("Name")];
                foreach (XElement m in g.Elements("Member"))
                    group.AddUser(users[(string)m.Attribute("Login")]);
            }
            foreach (XElement h in e.Elements("Hits"))
            {
                if (!app.Farm.Hits.ContainsKey(site.ID)) app.Farm.Hits[site.ID] = new System.Collections.Generic.List<SPFarm.SiteHits>();
                app.Farm.Hits[site.ID].Add(new SPFarm.SiteHits { Date = DateTime.Today.AddDays(-(int)h.Attribute("DaysAgo")), Hits = (int)h.Attribute("Hits"), Users = (int)h.Attribute("Users") });
            }
            // Count entries of the day, one a minute from the hour (local time), kept in UTC as SharePoint keeps them.
            site.Audit.Entries.Clear();
            foreach (XElement a in e.Elements("Audit"))
                for (int i = 0; i < ((int?)a.Attribute("Count") ?? 1); i++)
                    site.Audit.Entries.Add(new SPAudit.Entry
                    {
                        Occurred = DateTime.Today.AddDays(-(int)a.Attribute("DaysAgo")).AddHours((int?)a.Attribute("Hour") ?? 0).AddMinutes(i).ToUniversalTime(),
                        EventType = (SPAuditEventType)Enum.Parse(typeof(SPAuditEventType), (string)a.Attribute("Event"), true),
                        ItemType = (SPAuditItemType)Enum.Parse(typeof(SPAuditItemType), Attr(a, "ItemType", "None"), true),
                        DocLocation = (string)a.Attribute("Location"),
                        UserId = users[(string)a.Attribute("User")].ID
                    });
            site.Audit.Entries.Sort((x, y) => x.Occurred.CompareTo(y.Occurred));
            XElement rootWeb = e.Element("Web") ?? new XElement("Web");
            site.SetRootWeb(ReadWeb(rootWeb, site, null));
            return site;
        }

        private static SPWeb ReadWeb(XElement e, SPSite site, SPWeb parent)
        {
            SPWeb web = new SPWeb(site, parent, Attr(e, "Name", ""), Attr(e, "Title", Attr(e, "Name", "")));
            if (e.Attribute("Id") != null) web.ID = new Guid((string)e.Attribute("Id"));
            web.Description = Attr(e, "Description", "");
            web.WebTemplate = Attr(e, "Template", "STS");
            if (parent != null && e.Elements("RoleAssignment").Any())
                web.BreakRoleInheritance(false);
            foreach (XElement p in e.Elements("Property"))
            {
                web.Properties[(string)p.Attribute("Key")] = (string)p.Attribute("Value");
                web.AllProperties[(string)p.Attribute("Key")] = (string)p.Attribute("Value");
            }
            ReadRoleAssignments(e, site, web);
            foreach (XElement l in e.Elements("List"))
                ReadList(l, web);
            foreach (XElement f in e.Elements("File"))
                web.RootFolder.Ensure(Path.GetDirectoryName((string)f.Attribute("Name")) ?? "").Files.AddPlain(Path.GetFileName((string)f.Attribute("Name")), Encoding.UTF8.GetBytes(f.Value));
            foreach (XElement w in e.Elements("Web"))
                web.ChildWebs.Add(ReadWeb(w, site, web));
            return web;
        }

        private static void ReadRoleAssignments(XElement e, SPSite site, SPSecurableObject target)
        {
            foreach (XElement r in e.Elements("RoleAssignment"))
            {
                string principal = (string)r.Attribute("Principal");
                SPPrincipal member = site.Principals.FirstOrDefault(p => string.Equals(p.Name, principal, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.LoginName, principal, StringComparison.OrdinalIgnoreCase));
                if (member == null) throw new InvalidDataException("Role assignment for unknown principal " + principal + ".");
                SPRoleAssignment assignment = new SPRoleAssignment(member);
                assignment.RoleDefinitionBindings.Add(site.RoleDefinitions[(string)r.Attribute("Role")]);
                target.RoleAssignments.Add(assignment);
            }
        }

        private static void ReadList(XElement e, SPWeb web)
        {
            string title = (string)e.Attribute("Title");
            string template = Attr(e, "Template", "GenericList");
            int number;
            SPListTemplateType type = int.TryParse(template, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
                ? (SPListTemplateType)number : (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), template, true);
            bool library = type == SPListTemplateType.DocumentLibrary || type == SPListTemplateType.PictureLibrary || type == SPListTemplateType.WebPageLibrary;
            string url = Attr(e, "Url", library ? title : "Lists/" + title);
            SPList list = web.Lists[web.Lists.Add(title, (string)e.Attribute("Description"), url, type)];
            list.Hidden = (bool?)e.Attribute("Hidden") ?? false;
            foreach (XElement f in e.Elements("Field"))
            {
                string name = (string)f.Attribute("Name");
                SPField field = list.Fields.FirstOrDefault(x => x.InternalName == name);
                if (field == null)
                    field = list.Fields.Create(name, Attr(f, "DisplayName", System.Xml.XmlConvert.DecodeName(name)), (SPFieldType)Enum.Parse(typeof(SPFieldType), Attr(f, "Type", "Text"), true));
                else if (f.Attribute("DisplayName") != null)
                    field.Title = (string)f.Attribute("DisplayName");
                field.Required = (bool?)f.Attribute("Required") ?? false;
                if (f.Attribute("Choices") != null)
                    foreach (string c in ((string)f.Attribute("Choices")).Split(';')) field.Choices.Add(c);
            }
            foreach (XElement i in e.Elements("Item"))
            {
                SPListItem item = list.AddItem();
                foreach (XAttribute a in i.Attributes())
                    item[a.Name.LocalName] = a.Value;
                foreach (XElement v in i.Elements("Value"))
                    item[(string)v.Attribute("Field")] = v.Value;
                item.Update();
            }
            foreach (XElement f in e.Elements("File"))
            {
                SPFile file = list.RootFolder.Files.Add((string)f.Attribute("Name"), Encoding.UTF8.GetBytes(f.Value), true);
                if (f.Attributes().Count() > 1)
                {
                    foreach (XAttribute a in f.Attributes().Where(a => a.Name.LocalName != "Name"))
                        file.Item[a.Name.LocalName] = a.Value;
                    file.Item.Update();
                }
                // A shared file has its own permissions: those it had, and the recipients' roles.
                if (f.Elements("RoleAssignment").Any())
                    file.Item.BreakRoleInheritance(true);
                ReadRoleAssignments(f, web.Site, file.Item);
            }
        }
    }
}
