// Part of the SharePoint stand-in (no counterpart in the object model): the farm's own SQL Server
// databases, kept on the SQL Server stand-in (stubs/SqlServer) for the code that reads them directly.
//
// The server is the farm file's DatabaseServer ("127.0.0.1,1433"), or the appSettings key
// "SPDatabaseServer", or the environment variable SPDATABASE_SERVER; the login is the farm file's
// DatabaseUser and DatabasePassword. When the farm is read, the configuration database (the farm's
// Name), the usage database (WSS_Logging) and each web application's content database are created
// there if missing and their tables rewritten from the in-memory farm: Objects (the farm object);
// WATrafficAggregationByDate and RequestUsage (the <Hits> of each site in the farm file: one request a
// hit to the home page of the site's root web (its server, site collection and web address and its path from
// the server's root), by as many distinct users as the day's Users, in the
// day's partition of the 32 daily ones; the function fn_PartitionIdRangeMonthly gives the partitions
// of a time range's requests); Webs, AllDocs (and its view Docs), AllDocVersions, StorageMetricsChanges,
// AllLists, AllWebParts, UserInfo, Groups, GroupMembership, Roles, Perms, RoleAssignment, AuditData (each
// site's audit entries) and the procedure proc_SecGetGroupSecurityScopes. As SharePoint's setup does, the
// configuration database's connection string is left in the registry: HKLM\SOFTWARE\Microsoft\Shared Tools\
// Web Server Extensions\<major of the farm's BuildVersion>.0\Secure\ConfigDB, value "dsn" (under Mono, in the
// folder MONO_REGISTRY_PATH names, else in Mono's own).
// Only the columns the product's queries name are kept. A change made through the stand-in (items,
// files, webs, groups, role assignments) rewrites the content database of its web application.
// When no server answers (or it stops answering), the farm goes on in memory only and nothing more is written.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;

namespace Microsoft.SharePoint.Internal
{
    internal static class FarmDatabases
    {
        internal const string ServerSetting = "SPDatabaseServer";
        internal const string ServerVariable = "SPDATABASE_SERVER";
        /// <summary>The class id of the farm object in the configuration database.</summary>
        private const string FarmClassId = "674DA553-EA77-44A3-B9F8-3F70D786DE6A";

        /// <summary>The content database's tables: name and creation statement.</summary>
        private static readonly (string Name, string Create)[] ContentTables =
        {
            ("Webs", "CREATE TABLE Webs (Id uniqueidentifier PRIMARY KEY, SiteId uniqueidentifier, ParentWebId uniqueidentifier NULL, FullUrl nvarchar(260), Title nvarchar(255))"),
            ("AllDocs", "CREATE TABLE AllDocs (Id uniqueidentifier PRIMARY KEY, SiteId uniqueidentifier, WebId uniqueidentifier, ListId uniqueidentifier NULL, DirName nvarchar(256), LeafName nvarchar(128), " +
                "Size int NULL, MetaInfoSize int NULL, UnVersionedMetaInfoSize int NULL, IsCurrentVersion bit, DeleteTransactionId varbinary(16), Extension nvarchar(128), " +
                "TimeLastModified datetime, Version int, UIVersion int)"),
            ("AllDocVersions", "CREATE TABLE AllDocVersions (Id uniqueidentifier, SiteId uniqueidentifier, UIVersion int, Size int NULL, MetaInfoSize int NULL, DeleteTransactionId varbinary(16))"),
            ("StorageMetricsChanges", "CREATE TABLE StorageMetricsChanges (SiteId uniqueidentifier, DocId uniqueidentifier, DeltaSize bigint)"),
            ("AllLists", "CREATE TABLE AllLists (tp_ID uniqueidentifier PRIMARY KEY, tp_SiteId uniqueidentifier, tp_WebId uniqueidentifier, tp_Title nvarchar(255), tp_DeleteTransactionId varbinary(16), tp_ItemCount int)"),
            ("AllWebParts", "CREATE TABLE AllWebParts (tp_ID uniqueidentifier PRIMARY KEY, tp_SiteId uniqueidentifier, tp_ListId uniqueidentifier, tp_PageUrlID uniqueidentifier, tp_Size int NULL, tp_Deleted bit)"),
            ("UserInfo", "CREATE TABLE UserInfo (tp_SiteID uniqueidentifier, tp_ID int, tp_Login nvarchar(255), tp_Title nvarchar(255), tp_Email nvarchar(255), tp_DomainGroup bit, tp_SiteAdmin bit, tp_Deleted int, PRIMARY KEY (tp_SiteID, tp_ID))"),
            ("Groups", "CREATE TABLE Groups (SiteId uniqueidentifier, ID int, Title nvarchar(255), Description nvarchar(512) NULL, Owner int, PRIMARY KEY (SiteId, ID))"),
            ("GroupMembership", "CREATE TABLE GroupMembership (SiteId uniqueidentifier, GroupId int, MemberId int, PRIMARY KEY (SiteId, GroupId, MemberId))"),
            ("Roles", "CREATE TABLE Roles (SiteId uniqueidentifier, WebId uniqueidentifier, RoleId int, Title nvarchar(255), Type tinyint, PRIMARY KEY (SiteId, WebId, RoleId))"),
            ("Perms", "CREATE TABLE Perms (SiteId uniqueidentifier, WebId uniqueidentifier, ScopeId uniqueidentifier, ScopeUrl nvarchar(260), PRIMARY KEY (SiteId, ScopeId))"),
            ("RoleAssignment", "CREATE TABLE RoleAssignment (SiteId uniqueidentifier, ScopeId uniqueidentifier, RoleId int, PrincipalId int, PRIMARY KEY (SiteId, ScopeId, RoleId, PrincipalId))"),
            ("AuditData", "CREATE TABLE AuditData (SiteId uniqueidentifier, Occurred datetime)")
        };

        private const string DocsView = "CREATE VIEW Docs AS SELECT * FROM AllDocs WHERE DeleteTransactionId = 0x";

        /// <summary>The security scopes (unique permissions) where the principal holds a role.</summary>
        private const string GroupScopesProcedure = @"CREATE PROCEDURE proc_SecGetGroupSecurityScopes @SiteId uniqueidentifier, @PrincipalId int AS
            SELECT DISTINCT Perms.ScopeId, Perms.ScopeUrl, Perms.WebId FROM Perms INNER JOIN RoleAssignment ON RoleAssignment.SiteId = Perms.SiteId AND RoleAssignment.ScopeId = Perms.ScopeId
            WHERE Perms.SiteId = @SiteId AND RoleAssignment.PrincipalId = @PrincipalId ORDER BY Perms.ScopeUrl";

        /// <summary>The server the farm's databases are on (setting, environment, then the farm file).</summary>
        internal static string Server(SPFarm farm)
        {
            string server = null;
            try { server = ConfigurationManager.AppSettings[ServerSetting]; }
            catch (ConfigurationErrorsException) { }
            if (string.IsNullOrEmpty(server)) server = Environment.GetEnvironmentVariable(ServerVariable);
            return string.IsNullOrEmpty(server) ? farm.DatabaseServer : server;
        }

        internal static string ConnectionString(SPFarm farm, string database)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = Server(farm), InitialCatalog = database, UserID = farm.DatabaseUser ?? "", Password = farm.DatabasePassword ?? "",
                Enlist = false, ConnectTimeout = 15
            }.ConnectionString;
        }

        /// <summary>Creates the farm's databases and fills them from the farm; quietly does nothing when no server answers.</summary>
        internal static void Create(SPFarm farm)
        {
            farm.DatabasesOnline = false;
            if (string.IsNullOrEmpty(Server(farm)) || !Listening(Server(farm))) return;
            List<string> names = new List<string> { farm.Name, SPUsageApplication.UsageDatabaseName };
            foreach (SPWebApplication app in farm.ContentService.WebApplications)
                names.AddRange(app.ContentDatabases.Select(d => d.Name));
            try
            {
                using (SqlConnection master = Open(farm, "master", 3))
                    foreach (string name in names)
                        using (SqlCommand exists = Command(master, "SELECT COUNT(*) FROM sysdatabases WHERE name = @name", "@name", name))
                            if (Convert.ToInt32(exists.ExecuteScalar()) == 0)
                                Command(master, "CREATE DATABASE [" + name.Replace("]", "]]") + "]").ExecuteNonQuery();
                PoolAccounts(farm, names);
            }
            catch (SqlException)
            {
                return;
            }
            farm.DatabasesOnline = true;
            WriteConfiguration(farm);
            WriteUsage(farm);
            foreach (SPWebApplication app in farm.ContentService.WebApplications)
                WriteContent(app, true);
        }

        /// <summary>As SharePoint gives its databases' access to the accounts its application pools run under: each has a
        /// Windows login and a user in each of the farm's databases.</summary>
        private static void PoolAccounts(SPFarm farm, List<string> databases)
        {
            foreach (string account in farm.ContentService.WebApplications.Select(a => a.ApplicationPool == null ? null : a.ApplicationPool.Username)
                .Where(a => !string.IsNullOrEmpty(a)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                string principal = "[" + account.Replace("]", "]]") + "]";
                foreach (string database in new[] { "master" }.Concat(databases))
                    using (SqlConnection c = Open(farm, database, 15))
                    using (SqlCommand exists = Command(c, database == "master" ? "SELECT COUNT(*) FROM syslogins WHERE name = @name" : "SELECT COUNT(*) FROM sysusers WHERE name = @name", "@name", account))
                        if (Convert.ToInt32(exists.ExecuteScalar()) == 0)
                            Command(c, database == "master" ? "CREATE LOGIN " + principal + " FROM WINDOWS" : "CREATE USER " + principal + " FOR LOGIN " + principal).ExecuteNonQuery();
            }
        }

        /// <summary>After a change made through the stand-in: rewrites the content database of the site's web application.</summary>
        internal static void Changed(SPSite site)
        {
            if (site == null || site.WebApplication == null || !site.WebApplication.Farm.DatabasesOnline) return;
            try
            {
                WriteContent(site.WebApplication, false);
            }
            catch (SqlException)
            {
                // The server went away: the farm goes on in memory only.
                site.WebApplication.Farm.DatabasesOnline = false;
            }
        }

        private static void WriteConfiguration(SPFarm farm)
        {
            using (SqlConnection c = Open(farm, farm.Name, 15))
            {
                Empty(c, "Objects", "CREATE TABLE Objects (Id uniqueidentifier PRIMARY KEY, ClassId uniqueidentifier, ParentId uniqueidentifier, Name nvarchar(128))");
                Command(c, "INSERT INTO Objects (Id, ClassId, ParentId, Name) VALUES (@Id, @ClassId, @Id, @Name)",
                    "@Id", farm.Id, "@ClassId", new Guid(FarmClassId), "@Name", farm.Name).ExecuteNonQuery();
            }
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\" + farm.BuildVersion.Major + @".0\Secure\ConfigDB", "dsn", ConnectionString(farm, farm.Name));
        }

        private static void WriteUsage(SPFarm farm)
        {
            using (SqlConnection c = Open(farm, SPUsageApplication.UsageDatabaseName, 15))
            {
                Empty(c, "WATrafficAggregationByDate", "CREATE TABLE WATrafficAggregationByDate (AggregationId uniqueidentifier, DateId int, MetricType int, Frequency int)");
                Empty(c, "RequestUsage", "CREATE TABLE RequestUsage (PartitionId int, LogTime datetime, FarmId uniqueidentifier, WebApplicationId uniqueidentifier, SiteId uniqueidentifier, WebId uniqueidentifier, " +
                    "ServerUrl nvarchar(260), SiteUrl nvarchar(260), WebUrl nvarchar(260), DocumentPath nvarchar(260), QueryString nvarchar(max), UserLogin nvarchar(255), HttpStatus smallint, RequestCount int)");
                Ensure(c, "fn_PartitionIdRangeMonthly", "CREATE FUNCTION fn_PartitionIdRangeMonthly (@StartTime datetime, @EndTime datetime) RETURNS TABLE AS RETURN " +
                    "(SELECT DISTINCT PartitionId FROM RequestUsage WHERE LogTime >= @StartTime AND LogTime < @EndTime)");
                foreach (SPWebApplication app in farm.ContentService.WebApplications)
                    foreach (SPSite site in app.Sites)
                    {
                        List<SPFarm.SiteHits> days;
                        if (!farm.Hits.TryGetValue(site.ID, out days)) continue;
                        Guid aggregationId = AggregationId(site.ID);
                        foreach (SPFarm.SiteHits day in days)
                        {
                            int dateId = day.Date.Year * 10000 + day.Date.Month * 100 + day.Date.Day;
                            string insert = "INSERT INTO WATrafficAggregationByDate (AggregationId, DateId, MetricType, Frequency) VALUES (@Id, @DateId, @Type, @Frequency)";
                            Command(c, insert, "@Id", aggregationId, "@DateId", dateId, "@Type", 1, "@Frequency", day.Hits).ExecuteNonQuery();
                            Command(c, insert, "@Id", aggregationId, "@DateId", dateId, "@Type", 2, "@Frequency", day.Users).ExecuteNonQuery();
                            for (int i = 0; i < day.Hits; i++)
                                Command(c, "INSERT INTO RequestUsage (PartitionId, LogTime, FarmId, WebApplicationId, SiteId, WebId, ServerUrl, SiteUrl, WebUrl, DocumentPath, UserLogin, HttpStatus, RequestCount) " +
                                    "VALUES (@Partition, @LogTime, @Farm, @App, @Site, @Web, @Server, @SiteUrl, '', @Path, @Login, 200, 1)",
                                    "@Partition", (day.Date - new DateTime(1900, 1, 1)).Days % 32, "@LogTime", day.Date.AddHours(8).AddMinutes(i), "@Farm", farm.Id, "@App", app.Id,
                                    "@Site", site.ID, "@Web", site.RootWeb.ID, "@Server", new Uri(site.Url).GetLeftPart(UriPartial.Authority), "@SiteUrl", site.ServerRelativeUrl, "@Path", site.RootWeb.ServerRelativeUrl.TrimEnd('/') + "/default.aspx",
                                    "@Login", "SAMPLE\\visitor" + (i % Math.Max(day.Users, 1) + 1)).ExecuteNonQuery();
                        }
                    }
            }
        }

        /// <summary>Web analytics keeps a site's traffic under the MD5 hash of the site id's text.</summary>
        private static Guid AggregationId(Guid siteId)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.Unicode.GetBytes(siteId.ToString())));
        }

        /// <summary>Empties the web application's content databases and writes them anew; with schema (when the farm is read),
        /// first creates the tables, the Docs view and the procedure that are missing.</summary>
        private static void WriteContent(SPWebApplication app, bool schema)
        {
            foreach (SPContentDatabase database in app.ContentDatabases)
                using (SqlConnection c = Open(app.Farm, database.Name, 15))
                {
                    foreach ((string Name, string Create) table in ContentTables)
                        Empty(c, table.Name, schema ? table.Create : null);
                    if (schema)
                    {
                        Ensure(c, "Docs", DocsView);
                        Ensure(c, "proc_SecGetGroupSecurityScopes", GroupScopesProcedure);
                    }
                    foreach (SPSite site in database.Sites)
                        WriteSite(c, site);
                }
        }

        private static void WriteSite(SqlConnection c, SPSite site)
        {
            Guid siteId = site.ID;
            foreach (SPPrincipal principal in site.Principals)
            {
                SPUser user = principal as SPUser;
                SPGroup group = principal as SPGroup;
                if (user != null)
                    Command(c, "INSERT INTO UserInfo (tp_SiteID, tp_ID, tp_Login, tp_Title, tp_Email, tp_DomainGroup, tp_SiteAdmin, tp_Deleted) VALUES (@Site, @ID, @Login, @Title, @Email, @Group, @Admin, 0)",
                        "@Site", siteId, "@ID", user.ID, "@Login", user.LoginName, "@Title", user.Name, "@Email", user.Email ?? "", "@Group", user.IsDomainGroup, "@Admin", user.IsSiteAdmin).ExecuteNonQuery();
                if (group == null) continue;
                Command(c, "INSERT INTO Groups (SiteId, ID, Title, Description, Owner) VALUES (@Site, @ID, @Title, @Description, @Owner)",
                    "@Site", siteId, "@ID", group.ID, "@Title", group.Name, "@Description", group.Description, "@Owner", group.Owner == null ? 0 : group.Owner.ID).ExecuteNonQuery();
                foreach (SPUser member in group.Users)
                    Command(c, "INSERT INTO GroupMembership (SiteId, GroupId, MemberId) VALUES (@Site, @Group, @Member)", "@Site", siteId, "@Group", group.ID, "@Member", member.ID).ExecuteNonQuery();
            }
            foreach (SPAudit.Entry entry in site.Audit.Entries)
                Command(c, "INSERT INTO AuditData (SiteId, Occurred) VALUES (@Site, @Occurred)", "@Site", siteId, "@Occurred", entry.Occurred).ExecuteNonQuery();
            foreach (SPWeb web in site.AllWebs)
            {
                string fullUrl = web.ServerRelativeUrl.Trim('/');
                Command(c, "INSERT INTO Webs (Id, SiteId, ParentWebId, FullUrl, Title) VALUES (@Id, @Site, @Parent, @FullUrl, @Title)",
                    "@Id", web.ID, "@Site", siteId, "@Parent", web.ParentWebId == Guid.Empty ? null : (object)web.ParentWebId, "@FullUrl", fullUrl, "@Title", web.Title).ExecuteNonQuery();
                if (web.HasUniqueRoleAssignments || web.IsRootWeb)
                {
                    foreach (SPRoleDefinition role in web.RoleDefinitions)
                        Command(c, "INSERT INTO Roles (SiteId, WebId, RoleId, Title, Type) VALUES (@Site, @Web, @RoleId, @Title, @Type)",
                            "@Site", siteId, "@Web", web.ID, "@RoleId", role.Id, "@Title", role.Name, "@Type", (int)role.Type).ExecuteNonQuery();
                    WriteScope(c, siteId, web.ID, fullUrl, web.RoleAssignments);
                }
                foreach (SPList list in web.Lists)
                {
                    Command(c, "INSERT INTO AllLists (tp_ID, tp_SiteId, tp_WebId, tp_Title, tp_DeleteTransactionId, tp_ItemCount) VALUES (@Id, @Site, @Web, @Title, 0x, @Count)",
                        "@Id", list.ID, "@Site", siteId, "@Web", web.ID, "@Title", list.Title, "@Count", list.ItemCount).ExecuteNonQuery();
                    if (list.HasUniqueRoleAssignments)
                        WriteScope(c, siteId, web.ID, (fullUrl + "/" + list.RootFolder.Url).Trim('/'), list.RoleAssignments);
                }
                WriteFolder(c, siteId, web, web.RootFolder);
            }
        }

        private static void WriteScope(SqlConnection c, Guid siteId, Guid webId, string scopeUrl, SPRoleAssignmentCollection assignments)
        {
            Guid scopeId = Guid.NewGuid();
            Command(c, "INSERT INTO Perms (SiteId, WebId, ScopeId, ScopeUrl) VALUES (@Site, @Web, @Scope, @Url)", "@Site", siteId, "@Web", webId, "@Scope", scopeId, "@Url", scopeUrl).ExecuteNonQuery();
            foreach (SPRoleAssignment assignment in assignments)
                foreach (SPRoleDefinition role in assignment.RoleDefinitionBindings)
                    Command(c, "INSERT INTO RoleAssignment (SiteId, ScopeId, RoleId, PrincipalId) VALUES (@Site, @Scope, @Role, @Principal)",
                        "@Site", siteId, "@Scope", scopeId, "@Role", role.Id, "@Principal", assignment.Member.ID).ExecuteNonQuery();
        }

        private static void WriteFolder(SqlConnection c, Guid siteId, SPWeb web, SPFolder folder)
        {
            foreach (SPFile file in folder.Files)
            {
                Guid docId = file.UniqueId;
                // A file's versions are its earlier major versions: the current one is the next (UIVersion 512 a major version).
                Command(c, "INSERT INTO AllDocs (Id, SiteId, WebId, ListId, DirName, LeafName, Size, MetaInfoSize, UnVersionedMetaInfoSize, IsCurrentVersion, DeleteTransactionId, Extension, TimeLastModified, Version, UIVersion) " +
                    "VALUES (@Id, @Site, @Web, @List, @Dir, @Leaf, @Size, 0, 0, 1, 0x, @Extension, @Modified, @Version, @UIVersion)",
                    "@Id", docId, "@Site", siteId, "@Web", web.ID, "@List", folder.ParentListId == Guid.Empty ? null : (object)folder.ParentListId,
                    "@Dir", folder.ServerRelativeUrl.Trim('/'), "@Leaf", file.Name, "@Size", file.Length, "@Extension", System.IO.Path.GetExtension(file.Name).TrimStart('.'),
                    "@Modified", file.TimeLastModified.ToUniversalTime(), "@Version", file.Versions.Count + 1, "@UIVersion", (file.Versions.Count + 1) * 512).ExecuteNonQuery();
                long versions = 0;
                foreach (SPFileVersion version in file.Versions)
                {
                    versions += version.Size;
                    Command(c, "INSERT INTO AllDocVersions (Id, SiteId, UIVersion, Size, MetaInfoSize, DeleteTransactionId) VALUES (@Id, @Site, @Version, @Size, 0, 0x)",
                        "@Id", docId, "@Site", siteId, "@Version", version.ID, "@Size", version.Size).ExecuteNonQuery();
                }
                Command(c, "INSERT INTO StorageMetricsChanges (SiteId, DocId, DeltaSize) VALUES (@Site, @Doc, @Size)", "@Site", siteId, "@Doc", docId, "@Size", file.Length + versions).ExecuteNonQuery();
            }
            foreach (SPFolder sub in folder.SubFolders)
                WriteFolder(c, siteId, web, sub);
        }

        /// <summary>Whether something listens at the server's address ("host,port"); a refused connection answers at once,
        /// where the SQL client would retry until its timeout.</summary>
        private static bool Listening(string server)
        {
            string[] parts = server.Split(',');
            int port;
            using (TcpClient tcp = new TcpClient())
                try
                {
                    tcp.Connect(parts[0].Trim(), parts.Length > 1 && int.TryParse(parts[1], out port) ? port : 1433);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
        }

        /// <summary>Runs the creation batch when the object is missing; true when it ran.</summary>
        private static bool Ensure(SqlConnection c, string name, string create)
        {
            using (SqlCommand exists = Command(c, "SELECT COUNT(*) FROM sysobjects WHERE name = @name", "@name", name))
                if (Convert.ToInt32(exists.ExecuteScalar()) > 0) return false;
            Command(c, create).ExecuteNonQuery();
            return true;
        }

        /// <summary>Creates the table when it is missing (given its creation statement), else deletes its rows.</summary>
        private static void Empty(SqlConnection c, string name, string create)
        {
            if (create == null || !Ensure(c, name, create))
                Command(c, "DELETE FROM " + name).ExecuteNonQuery();
        }

        private static SqlConnection Open(SPFarm farm, string database, int timeout)
        {
            SqlConnection c = new SqlConnection(new SqlConnectionStringBuilder(ConnectionString(farm, database)) { ConnectTimeout = timeout, Pooling = false }.ConnectionString);
            c.Open();
            return c;
        }

        private static SqlCommand Command(SqlConnection c, string sql, params object[] parameters)
        {
            SqlCommand command = new SqlCommand(sql, c);
            for (int i = 0; i < parameters.Length; i += 2)
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            return command;
        }
    }
}
