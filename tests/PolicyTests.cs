/*
 * Runs the policy receivers and the timer-job features against a sample farm copied into a
 * temporary folder, with a local HTTP listener standing in for xcActionSvc.asmx. PolicyFarm builds
 * the folder, loads the farm from its copy of SampleFarm.xml, starts FakeActionService unless told
 * not to, and points the farm's ControlPointSiteURL at it; each test then registers receivers or
 * activates features and triggers SharePoint actions. FakeActionService records every request as
 * path plus body and answers each SOAP call with the current Deny value, so a test flips Deny
 * between actions and reads Last or Requests to check what was sent. Disposing PolicyFarm closes
 * the listener before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The sample farm in a temp folder, with the hive's LAYOUTS\Belvovan\App_Data and the web
    /// application's web.config, and the farm's ControlPointSiteURL at a local xcActionSvc.asmx.</summary>
    internal sealed class PolicyFarm : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance, so tests never share hive files or a farm copy; Dispose
        /// deletes it recursively.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bvpolicy" + Guid.NewGuid().ToString("N"));
        public readonly SPFarm Farm;
        public readonly SPWebApplication WebApp;
        public readonly FakeActionService Service = new FakeActionService();

        public PolicyFarm(bool serviceUp = true)
        {
            // Mirrors the hive path TEMPLATE\LAYOUTS\Belvovan\App_Data and fills it with every
            // shipped App_Data file, not only the xc*.xml ones.
            string appData = Path.Combine(Folder, "hive", "TEMPLATE", "LAYOUTS", "Belvovan", "App_Data");
            Directory.CreateDirectory(appData);
            foreach (string f in Directory.GetFiles(SampleFarm.SourceFile("009_xcAdmin/src/App_Data")))
                File.Copy(f, Path.Combine(appData, Path.GetFileName(f)));
            Directory.CreateDirectory(Path.Combine(Folder, "iis", "ControlPoint"));
            // A minimal web.config holding the sections the configuration changes write into, plus
            // the Telerik handler entry that one test removes to check the changes still apply
            // without it.
            File.WriteAllText(Path.Combine(Folder, "iis", "ControlPoint", "web.config"),
                "<configuration><SharePoint><SafeControls /></SharePoint><system.web><pages /><httpModules /></system.web>" +
                "<system.webServer><modules /><handlers><add name=\"Telerik.ReportViewer.axd_*\" path=\"Telerik.ReportViewer.axd\" /></handlers></system.webServer></configuration>");
            // The farm is loaded from a copy in the temp folder, so changes a test makes to it
            // stay in that folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleFarm.xml"), Path.Combine(Folder, "SampleFarm.xml"));
            Farm = SPFarm.Load(Path.Combine(Folder, "SampleFarm.xml"));
            // Must run after SPFarm.Load, since the content service's web applications come from
            // the loaded farm.
            WebApp = SPWebService.ContentService.WebApplications["ControlPoint"];
            if (serviceUp) Service.Start();
            // Set even when serviceUp is false; the URL then points at a port nothing listens on,
            // which is how WithoutTheServiceEveryActionGoesThrough gets no service.
            Farm.Properties["ControlPointSiteURL"] = Service.BaseUrl;
        }

        /// <summary>
        /// Adds the feature definition from the source tree's Feature.xml (Guid.Empty, forced) and
        /// activates it on the given SPWeb; any other scope, including null, activates it on the
        /// ControlPoint web application.
        /// </summary>
        public SPFeature Activate(string feature, object scope)
        {
            SPFeatureDefinition definition = Farm.FeatureDefinitions.Add(SampleFarm.SourceFile("012_BelvovanevdeRel/src/Features/" + feature + "/Feature.xml"), Guid.Empty, true);
            return scope is SPWeb ? ((SPWeb)scope).Features.Add(definition.Id) : WebApp.Features.Add(definition.Id);
        }

        public void Dispose()
        {
            // The listener is closed before the folder is deleted.
            Service.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>Answers SOAP calls to 127.0.0.1 as xcActionSvc.asmx would: every bool method answers
    /// Deny, and each request body is kept.</summary>
    internal sealed class FakeActionService : IDisposable
    {
        /// <summary>
        /// Null until Start, which is why Dispose checks it before closing.
        /// </summary>
        private HttpListener listener;
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// Read by the serving thread on each request, so setting it between two actions changes
        /// only the answers to later calls.
        /// </summary>
        public bool Deny;
        public readonly string BaseUrl;

        public FakeActionService()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once and
            // only its port number is kept for the HttpListener prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            // A background thread, so a listener left running does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Locked because the serving thread appends to Requests while the test reads it.
        /// </summary>
        public string Last { get { lock (Requests) return Requests.LastOrDefault(); } }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContext throws and the thread ends here.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests) Requests.Add(context.Request.Url.AbsolutePath + " " + body);
                string method = context.Request.Headers["SOAPAction"].Trim('"').Substring("http://tempuri.org/".Length);
                // FullDiscoveryAuto gets an empty response element with no Result; every other
                // method gets a Result of "true" when Deny is set and "false" otherwise.
                string result = method == "FullDiscoveryAuto" ? "" : "<" + method + "Result>" + (Deny ? "true" : "false") + "</" + method + "Result>";
                byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                    + method + "Response xmlns=\"http://tempuri.org/\">" + result + "</" + method + "Response></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                // Closing the response sends it to the caller; the loop then waits for the next
                // request.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            if (listener != null) listener.Close();
        }
    }

    /// <summary>004_xcCPPolicy: the policy receivers, registered by name as the product registers them,
    /// ask xcActionSvc.asmx and refuse the action when it says so; without the service they let it through.</summary>
    public class xcCPPolicyTests
    {
        /// <summary>
        /// Receivers are registered by this full assembly name and a class name, so the farm
        /// resolves the receiver classes from it.
        /// </summary>
        private const string Assembly = "xcCPPolicy, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f6ebd95f5aa3a9ee";
        /// <summary>
        /// Tests check only that the refusal message starts with this text.
        /// </summary>
        private const string Refused = "Existing ControlPoint policy prevents you from performing this action.";

        /// <summary>
        /// The sample Tasks list starts with two items: the first delete is refused and leaves two,
        /// the second is allowed and leaves one.
        /// </summary>
        [Fact]
        public void ItemReceiverRefusesADeleteTheServiceForbids()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url + "sites/team"))
            {
                SPList tasks = site.RootWeb.Lists["Tasks"];
                tasks.EventReceivers.Add(SPEventReceiverType.ItemDeleting, Assembly, "xcCPPolicy.ControlPointPolicyItemEventReceiver");
                SPListItem item = tasks.Items[0];

                farm.Service.Deny = true;
                SPException e = Assert.Throws<SPException>(() => item.Delete());
                Assert.StartsWith(Refused, e.Message);
                Assert.Equal(2, tasks.ItemCount);
                // The body sent for the delete carries the web application type as xcHdrKy and the
                // item's UniqueId, and goes to the lower-case /_layouts/belvovan path.
                Assert.Contains("<xcHdrKy>Microsoft.SharePoint.Administration.SPWebApplication</xcHdrKy>", farm.Service.Last);
                Assert.Contains("<itemId>" + item.UniqueId + "</itemId>", farm.Service.Last);
                Assert.StartsWith("/_layouts/belvovan/xcActionSvc.asmx", farm.Service.Last);

                farm.Service.Deny = false;
                item.Delete();
                Assert.Equal(1, tasks.ItemCount);
            }
        }

        /// <summary>
        /// Adding Plan.docx fires ItemAdding, and the extension reaches the service without its
        /// dot.
        /// </summary>
        [Fact]
        public void ExtensionLimitSendsTheFileExtension()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url + "sites/team"))
            {
                SPList docs = site.RootWeb.Lists["Documents"];
                docs.EventReceivers.Add(SPEventReceiverType.ItemAdding, Assembly, "xcCPPolicy.ControlPointPolicyListItemExtensionLimit");
                farm.Service.Deny = true;
                Assert.Throws<SPException>(() => docs.RootFolder.Files.Add("Plan.docx", new byte[] { 1 }));
                Assert.Contains("<fileAttribute>docx</fileAttribute>", farm.Service.Last);
            }
        }

        [Fact]
        public void ListAndWebReceiversRefuseWhatTheServiceForbids()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url + "sites/team"))
            {
                SPWeb web = site.RootWeb;
                web.EventReceivers.Add(SPEventReceiverType.ListAdding, Assembly, "xcCPPolicy.ControlPointPolicyListCreationEventReceiver");
                web.EventReceivers.Add(SPEventReceiverType.WebAdding, Assembly, "xcCPPolicy.ControlPointPolicyEventReceiver");
                farm.Service.Deny = true;

                // The list receiver's call carries the template id; GenericList is template 100.
                Assert.StartsWith(Refused, Assert.Throws<SPException>(() => web.Lists.Add("Contracts", "", SPListTemplateType.GenericList)).Message);
                Assert.Contains("<listTemplateId>100</listTemplateId>", farm.Service.Last);
                Assert.StartsWith(Refused, Assert.Throws<SPException>(() => web.Webs.Add("hr")).Message);
                Assert.Contains("CPPolicyEventReceiverWebAdding", farm.Service.Last);
                // The refused ListAdding leaves no Contracts list behind.
                Assert.Null(web.Lists.TryGetList("Contracts"));
            }
        }

        [Fact]
        public void SecurityReceiverCallsTheServiceMethodNamedForTheEvent()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url + "sites/team"))
            {
                SPWeb projects = site.OpenWeb("projects");
                projects.ResetRoleInheritance();
                projects.EventReceivers.Add(SPEventReceiverType.InheritanceBreaking, Assembly, "xcCPPolicy.ControlPointPolicySecurityEventReceiver");
                // GroupAdding is registered on the root web, since the group is added through
                // site.RootWeb.SiteGroups.
                site.RootWeb.EventReceivers.Add(SPEventReceiverType.GroupAdding, Assembly, "xcCPPolicy.ControlPointPolicySecurityEventReceiver");
                farm.Service.Deny = true;

                Assert.Throws<SPException>(() => projects.BreakRoleInheritance(true));
                // The service method name follows the event: CPPolicy, the event name, then
                // EventReceiver.
                Assert.Contains("<CPPolicyInheritanceBreakingEventReceiver", farm.Service.Last);
                Assert.Contains("<listUrl>" + projects.Url + "</listUrl>", farm.Service.Last);
                Assert.False(projects.HasUniqueRoleAssignments);

                Assert.Throws<SPException>(() => site.RootWeb.SiteGroups.Add("Auditors", site.RootWeb.SiteUsers[0], null, ""));
                Assert.Contains("<CPPolicyGroupAddingEventReceiver", farm.Service.Last);
            }
        }

        /// <summary>
        /// With nothing listening at ControlPointSiteURL, each of the four receivers lets its
        /// action through, so delete, list, web and group creation all succeed.
        /// </summary>
        [Fact]
        public void WithoutTheServiceEveryActionGoesThrough()
        {
            using (var farm = new PolicyFarm(serviceUp: false))
            using (SPSite site = new SPSite(SampleFarm.Url + "sites/team"))
            {
                SPWeb web = site.RootWeb;
                SPList tasks = web.Lists["Tasks"];
                tasks.EventReceivers.Add(SPEventReceiverType.ItemDeleting, Assembly, "xcCPPolicy.ControlPointPolicyItemEventReceiver");
                web.EventReceivers.Add(SPEventReceiverType.ListAdding, Assembly, "xcCPPolicy.ControlPointPolicyListCreationEventReceiver");
                web.EventReceivers.Add(SPEventReceiverType.WebAdding, Assembly, "xcCPPolicy.ControlPointPolicyEventReceiver");
                web.EventReceivers.Add(SPEventReceiverType.GroupAdding, Assembly, "xcCPPolicy.ControlPointPolicySecurityEventReceiver");

                tasks.Items[0].Delete();
                web.Lists.Add("Contracts", "", SPListTemplateType.GenericList);
                web.Webs.Add("hr");
                web.SiteGroups.Add("Auditors", web.SiteUsers[0], null, "");

                Assert.Equal(1, tasks.ItemCount);
                Assert.NotNull(web.Lists.TryGetList("Contracts"));
                Assert.NotNull(site.OpenWeb("hr"));
            }
        }
    }

    /// <summary>008/012 (Belvovan.evdeRel): the features create their timer jobs and lists; the jobs call
    /// xcActionSvc.asmx.</summary>
    public class BelvovanevdeRelTests
    {
        [Fact]
        public void JobFeaturesCreateTheirJobsAndTheJobsCallTheService()
        {
            using (var farm = new PolicyFarm())
            {
                farm.Activate("BelvovanSchedule", null);
                farm.Activate("BelvovanDiscovery", null);
                farm.Activate("ControlPointAAD", null);

                // BelvovanSchedule's job runs every 10 minutes; discovery runs daily from hour 3
                // with a content-database lock, anomalous activity daily from hour 5.
                var schedule = (SPMinuteSchedule)farm.WebApp.JobDefinitions.GetValue<SPJobDefinition>("BelvovanJobScheduler").Schedule;
                Assert.Equal(10, schedule.Interval);
                var discovery = farm.WebApp.JobDefinitions.GetValue<SPJobDefinition>("BelvovanFullDiscovery");
                Assert.Equal("ControlPoint Full Discovery", discovery.Title);
                Assert.Equal(SPJobLockType.ContentDatabase, discovery.LockType);
                Assert.Equal(3, ((SPDailySchedule)discovery.Schedule).BeginHour);
                Assert.Equal(5, ((SPDailySchedule)farm.WebApp.JobDefinitions.GetValue<SPJobDefinition>("ControlPointAnomalousActivityJob").Schedule).BeginHour);

                // Copied with ToList before running, so the loop does not enumerate the live
                // collection while jobs run.
                foreach (SPJobDefinition job in farm.WebApp.JobDefinitions.ToList())
                    job.RunNow();
                // Each request's method name is the text right after "<soap:Body><" (12
                // characters) up to the first space or '>', e.g. "<soap:Body><JobScheduler
                // xmlns=..." gives JobScheduler.
                string[] calls = farm.Service.Requests.Select(r => r.Substring(r.IndexOf("<soap:Body><") + 12).Split(' ', '>')[0]).ToArray();
                // One call per job, in the order the job definitions are listed.
                Assert.Equal(new[] { "JobScheduler", "FullDiscoveryAuto", "AnomalousActivityDetectionJob" }, calls);
                Assert.All(farm.Service.Requests, r => Assert.StartsWith("/_layouts/Belvovan/xcActionSvc.asmx ", r));

                // Deactivating the schedule feature removes its timer job as well.
                farm.WebApp.Features.Remove(farm.WebApp.Features.First(f => f.Definition.Name == "BelvovanSchedule").DefinitionId);
                Assert.Null(farm.WebApp.JobDefinitions.GetValue<SPJobDefinition>("BelvovanJobScheduler"));
            }
        }

        [Fact]
        public void ListsFeatureCreatesTheListsAndLoadsTheSettingsFiles()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url))
            {
                SPWeb web = site.RootWeb;
                farm.Activate("BelvovanLists", web);

                SPList menus = web.Lists["ControlPoint Menus"];
                // The lists feature loads nine menu files into ControlPoint Menus and six rows
                // into ControlPoint Settings.
                Assert.Equal(9, menus.ItemCount);
                SPListItem tools = menus.Items.Cast<SPListItem>().Single(i => i.File.Name == "Tools.xml");
                Assert.Equal("Tools", tools["Target"]);
                Assert.Equal("ControlPoint", tools["Origin"]);
                foreach (string list in new[] { "Farm Statistics", "Web Application Statistics", "Site Collection Statistics", "Custom Properties" })
                    Assert.NotNull(web.Lists.TryGetList(list));

                SPList settings = web.Lists["ControlPoint Settings"];
                Func<string, SPListItem> setting = name => settings.Items.Cast<SPListItem>().Single(i => (string)i["Parameter Name"] == name);
                Assert.Equal(6, settings.ItemCount);
                Assert.Equal("false", setting("MOSS")["Parameter Value"]);
                Assert.Equal("true", setting("DiscoveryEnabled")["Parameter Value"]);
                Assert.Equal("Discovery", setting("DISCOVERYTHREADS")["Category"]);
                Assert.Contains("GroupBy", settings.DefaultView.Query);
            }
        }

        [Fact]
        public void OldMenusOfEveryOriginAreCopiedBeforeTheirListIsDeleted()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url))
            {
                SPWeb web = site.RootWeb;
                farm.Activate("BelvovanLists", web);
                SPList menus = web.Lists["ControlPoint Menus"];
                // Lists.Add returns the new list's Guid, which the indexer then resolves to the
                // list.
                SPList old = web.Lists[web.Lists.Add("Belvovan Menus", "", SPListTemplateType.DocumentLibrary)];
                // The old list has the columns of the new one, as both come from one template.
                foreach (SPField field in old.Fields.Cast<SPField>().Where(f => !menus.Fields.Cast<SPField>().Any(m => m.Id == f.Id)).ToList())
                    old.Fields.Delete(field.InternalName);
                // Origin is taken from the new menus list so the copy keeps the Custom value under
                // the same field.
                old.Fields.Add(menus.Fields["Origin"]);
                SPListItem custom = old.Items.Add();
                custom["Title"] = "Tools";
                custom["Origin"] = "Custom";
                custom.Update();

                // CopyBelvovanMenus is private and static, so it is called through reflection with
                // a null target and the web as its only argument.
                typeof(Belvovan.evdeRel.ListsFeatureReceiverBase).GetMethod("CopyBelvovanMenus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { web });

                // After the copy the old Belvovan Menus list is deleted and its Custom-origin item
                // is in ControlPoint Menus.
                Assert.Null(web.Lists.TryGetList("Belvovan Menus"));
                Assert.Contains(menus.Items.Cast<SPListItem>(), i => (string)i["Origin"] == "Custom");
            }
        }

        [Fact]
        public void DiscoveryFeatureBacksUpWebConfigAndConfigurationChangesAreRecorded()
        {
            using (var farm = new PolicyFarm())
            {
                // CPWAP is set before activation, since the discovery feature runs with the farm's
                // properties as they are then.
                farm.Farm.Properties["CPWAP"] = "http://127.0.0.1:8090";
                farm.Activate("BelvovanDiscovery", null);
                string iis = Path.Combine(farm.Folder, "iis", "ControlPoint");
                // Activation leaves exactly one web.config backup, found by name pattern anywhere
                // under the farm folder.
                Assert.Single(Directory.GetFiles(farm.Folder, "*web_belvovancp_*.bak", SearchOption.AllDirectories));

                // DiscoveryFeatureReceiver is looked up by name in the assembly of
                // ScheduleFeatureReceiverBase, and ApplyConfigurationChanges is invoked as a
                // static method.
                Type receiver = typeof(Belvovan.evdeRel.ScheduleFeatureReceiverBase).Assembly.GetType("Belvovan.evdeRel.DiscoveryFeatureReceiver");
                receiver.GetMethod("ApplyConfigurationChanges").Invoke(null, new object[] { farm.WebApp });

                // Exactly 39 web.config modifications are owned by BelvovanControlPoint after the
                // changes are applied.
                Assert.Equal(39, farm.WebApp.WebConfigModifications.Count(m => m.Owner == "BelvovanControlPoint"));
                string config = File.ReadAllText(Path.Combine(iis, "web.config"));
                Assert.Contains("<sessionState mode=\"InProc\" timeout=\"60\"", config);
                Assert.Contains("<add name=\"Policy\" value=\"1\" />", config);
            }
        }

        [Fact]
        public void ConfigurationChangesAreWrittenToAWebConfigWithoutTheTelerikHandler()
        {
            using (var farm = new PolicyFarm())
            {
                string webConfig = Path.Combine(farm.Folder, "iis", "ControlPoint", "web.config");
                // Removes the Telerik handler entry, so the test checks the changes are still
                // written to a web.config lacking it.
                File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<add name=\"Telerik.ReportViewer.axd_*\" path=\"Telerik.ReportViewer.axd\" />", ""));

                Type receiver = typeof(Belvovan.evdeRel.ScheduleFeatureReceiverBase).Assembly.GetType("Belvovan.evdeRel.DiscoveryFeatureReceiver");
                receiver.GetMethod("ApplyConfigurationChanges").Invoke(null, new object[] { farm.WebApp });

                Assert.Contains("<sessionState mode=\"InProc\" timeout=\"60\"", File.ReadAllText(webConfig));
            }
        }

        [Fact]
        public void MenuSavedToTheMenusLibraryKeepsItsXml()
        {
            using (var farm = new PolicyFarm())
            using (SPSite site = new SPSite(SampleFarm.Url))
            using (SampleFarm.Request(SampleFarm.Url + "_layouts/Belvovan/xcMain.aspx"))
            {
                SPWeb web = site.RootWeb;
                farm.Activate("BelvovanLists", web);
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml("<Menu><Item name='x'/></Menu>");
                // The first save creates T.xml in ControlPoint Menus with the target Tools.
                Assert.True(Belvovan.SPAccessAdmin.SPAccessA.SaveMenuToLibrary(doc, "T.xml", "d", "Tools", 0));
                SPListItem item = web.Lists["ControlPoint Menus"].Items.Cast<SPListItem>().Single(i => i.File.Name == "T.xml");
                Assert.Contains("<Item name=\"x\"", Encoding.UTF8.GetString(item.File.OpenBinary()));

                doc.LoadXml("<Menu><Item name='y'/></Menu>");
                // The second save overwrites the same document by its item ID, and reading the
                // file again returns the new XML.
                Assert.True(Belvovan.SPAccessAdmin.SPAccessA.SaveMenuDocToLibrary(doc, item.ID));
                Assert.Contains("<Item name=\"y\"", Encoding.UTF8.GetString(item.File.OpenBinary()));
            }
        }
    }
}
