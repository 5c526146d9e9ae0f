// Stand-in for Microsoft.SharePoint.Administration.SPFarm: the local farm, held in memory and read
// from a farm XML file.
//
// Which file: the appSettings key "SPFarmFile" of the running program's configuration, else the
// environment variable SPFARM_FILE, else SampleFarm.xml beside this assembly (the sample shipped with
// the stand-in). Paths inside the file (HivePath, LogLocation, IisPath) are relative to the file's
// folder. SPFarm.Load(path) replaces the current farm with a fresh read of a file; hosts and tests use
// it to start from a known farm. Changes made through the object model stay in memory.
//
// File layout (see SampleFarm.xml):
//   <Farm Name BuildVersion HivePath LogLocation CurrentUser>
//     <Property Key Value/>  <Server Name Address/>
//     <WebApplication Name Url ApplicationPool IisPath>  (<AlternateUrl Url Zone/>)
//       <Site Url Owner>  <User Login Name Email IsSiteAdmin/>  <Group Name Owner Description><Member Login/></Group>
//         <Web Name Title Template>  <Property/> <RoleAssignment Principal Role/> <Web/>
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
                path = Path.Combine(Path.GetDirectoryName(typeof(SPFarm).Assembly.Location), "SampleFarm.xml");
            return path;
        }

        public Version BuildVersion { get; internal set; }
        public SPServiceCollection Services { get { return services; } }
        public SPServerCollection Servers { get { return servers; } }
        public SPFeatureDefinitionCollection FeatureDefinitions { get { return featureDefinitions; } }

        internal string FilePath { get; set; }
        internal string HivePath { get; set; }
        internal string LogLocation { get; set; }
        internal string CurrentUserLogin { get; set; }

        internal SPWebService ContentService { get; set; }
        internal SPWebService AdministrationService { get; set; }

        public override void Update()
        {
        }
    }
}
