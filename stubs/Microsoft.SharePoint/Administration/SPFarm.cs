// Stand-in for Microsoft.SharePoint.Administration.SPFarm: the local farm, held in memory and read
// from a farm XML file.
//
// Which file: the appSettings key "SPFarmFile" of the running program's configuration, else the
// environment variable SPFARM_FILE, else SampleFarm.xml beside this assembly (the sample shipped with
// the stand-in). Paths inside the file (HivePath, LogLocation, IisPath) are relative to the file's
// folder. SPFarm.Load(path) replaces the current farm with a fresh read of a file; hosts and tests use
// it to start from a known farm. Changes made through the object model stay in memory.
//
// The farm installs the features found at <HivePath>/TEMPLATE/FEATURES/*/Feature.xml when it is read;
// FeatureDefinitions.Add installs one from any other Feature.xml (the parts ship theirs beside their
// receivers). The ULS log goes to LogLocation (default: SPLogs in the temp folder).
//
// File layout (see SampleFarm.xml):
//   <Farm Id Name BuildVersion HivePath LogLocation CurrentUser DatabaseServer DatabaseUser DatabasePassword>
//     (Id attributes are optional; new ids otherwise; CurrentUser is also the account the application pools
//     run under; DatabaseServer ("127.0.0.1,1433") and the login are where the farm's databases are kept,
//     see Internal/FarmDatabases.cs)
//     <Property Key Value/>  <Server Name Address/> (each server runs the content web service)
//     <WebApplication Id Name Url ApplicationPool IisPath>  (<AlternateUrl Url Zone/> <Property Key Value/>
//       <JobDefinition Name IsDisabled/>: a timer job defined on the web application; <ContentDatabase Name/>: a content
//       database besides WSS_Content_<Name>, which holds the site collections)
//       <Site Id Url Owner>  <User Login Name Email IsSiteAdmin/>  <Group Name Owner Description><Member Login/></Group>
//         <Hits DaysAgo Hits Users/>  (the site's traffic that day, for the usage database)
//         <Audit DaysAgo Hour User Event ItemType Location Count/>  (Count audit entries of the user that day, one a
//           minute from the hour; Event and ItemType as named in SPAuditEventType and SPAuditItemType)
//         <Web Id Name Title Template>  <Property/> <RoleAssignment Principal Role/> <Web/>
//           <List Title Url Template Description Hidden>  <Field Name DisplayName Type Required Choices/>
//             <Item Field1=".." Field2=".."><Value Field="..">long text</Value></Item>  <File Name Field1="..">text</File>
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm : SPPersistedObject
    {
        public const string FarmFileSetting = "SPFarmFile";
        public const string FarmFileVariable = "SPFARM_FILE";

        private static readonly object sync = new object();
        private static SPFarm local;

        private readonly SPServiceCollection services;
        private readonly SPServerCollection servers = new SPServerCollection();
        private readonly SPFeatureDefinitionCollection featureDefinitions;

        internal SPFarm()
        {
            services = new SPServiceCollection(this);
            featureDefinitions = new SPFeatureDefinitionCollection(this);
            BuildVersion = new Version(15, 0, 4569, 1000);
        }

        public static SPFarm Local
        {
            get
            {
                lock (sync)
                {
                    if (local == null)
                        local = FarmReader.Read(FarmFilePath());
                    return local;
                }
            }
        }

        /// <summary>Reads the farm file at path and makes it the local farm.</summary>
        public static SPFarm Load(string path)
        {
            lock (sync)
            {
                local = FarmReader.Read(path);
                return local;
            }
        }

        internal static string FarmFilePath()
        {
            string path = null;
            try { path = ConfigurationManager.AppSettings[FarmFileSetting]; }
            catch (ConfigurationErrorsException) { }
            if (string.IsNullOrEmpty(path))
                path = Environment.GetEnvironmentVariable(FarmFileVariable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SPFarm).Assembly.CodeBase).LocalPath), "SampleFarm.xml");
            return path;
        }

        public Version BuildVersion { get; internal set; }
        public SPServiceCollection Services { get { return services; } }
        public SPServerCollection Servers { get { return servers; } }
        public SPFeatureDefinitionCollection FeatureDefinitions { get { return featureDefinitions; } }

        /// <summary>The configuration object with that id (the farm, a server, service, web
        /// application or timer job), or null.</summary>
        public SPPersistedObject GetObject(Guid id)
        {
            if (Id == id) return this;
            foreach (SPServer server in servers)
                if (server.Id == id) return server;
            foreach (SPService service in services)
            {
                if (service.Id == id) return service;
                foreach (SPJobDefinition job in service.JobDefinitions)
                    if (job.Id == id) return job;
                SPWebService web = service as SPWebService;
                if (web == null) continue;
                foreach (SPWebApplication app in web.WebApplications)
                {
                    if (app.Id == id) return app;
                    foreach (SPJobDefinition job in app.JobDefinitions)
                        if (job.Id == id) return job;
                }
            }
            return null;
        }

        internal string FilePath { get; set; }
        internal string HivePath { get; set; }
        internal string LogLocation { get; set; }
        internal string CurrentUserLogin { get; set; }

        /// <summary>Where the farm's databases are kept, and whether they were reached when the farm was read.</summary>
        internal string DatabaseServer { get; set; }
        internal string DatabaseUser { get; set; }
        internal string DatabasePassword { get; set; }
        internal bool DatabasesOnline { get; set; }

        /// <summary>The traffic of each site (by site id) that the farm file gives.</summary>
        internal System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<SiteHits>> Hits { get; } = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<SiteHits>>();

        internal struct SiteHits
        {
            public DateTime Date;
            public int Hits, Users;
        }

        internal SPWebService ContentService { get; set; }
        internal SPWebService AdministrationService { get; set; }

        public override void Update()
        {
        }

        /// <summary>
        /// Inside RunWithElevatedPrivileges (the farm account) yes; otherwise whether the current
        /// user is in the Farm Administrators group of Central Administration's root web.
        /// </summary>
        public bool CurrentUserIsAdministrator(bool allowContentApplicationAccess)
        {
            if (Microsoft.SharePoint.SPSecurity.IsElevated) return true;
            SPWebApplication admin = SPAdministrationWebApplication.Local;
            if (admin == null || admin.Sites.Count == 0) return false;
            string login = CurrentUserLogin ?? "";
            foreach (Microsoft.SharePoint.SPGroup group in admin.Sites[0].RootWeb.SiteGroups)
                if (group.Name == "Farm Administrators")
                    foreach (Microsoft.SharePoint.SPUser user in group.Users)
                        if (string.Equals(user.LoginName, login, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public bool CurrentUserIsAdministrator()
        {
            return CurrentUserIsAdministrator(false);
        }

        /// <summary>The solution packages added to the farm.</summary>
        public SPSolutionCollection Solutions { get { return solutions ?? (solutions = new SPSolutionCollection(this)); } }
        private SPSolutionCollection solutions;

        /// <summary>Renames the login of a user in every site collection of the farm's web
        /// applications (site users and group members are the same objects).</summary>
        public void MigrateUserAccount(string oldLogin, string newLogin, bool enforceSidHistory)
        {
            if (string.IsNullOrEmpty(oldLogin) || string.IsNullOrEmpty(newLogin))
                throw new ArgumentException("Both the old and the new login name are required.");
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
                foreach (Microsoft.SharePoint.SPSite site in app.Sites)
                {
                    Microsoft.SharePoint.SPUser user = new Microsoft.SharePoint.SPUserCollection(site, null).Find(oldLogin);
                    if (user != null) user.LoginName = newLogin;
                }
        }
    }
}
