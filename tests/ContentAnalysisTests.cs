/*
 * Three test classes. LoggerTests writes through the static Log into a throw-away folder and
 * checks filtering and roll-over. CASetupTests drives the settings form on an X display, reaching
 * its private members by reflection. CPCACommonTests loads a farm described in XML and uploads its
 * library to CloudStandIn in size-limited batches. It also reads item permissions back as XML and
 * round-trips a workflow data class through BinaryFormatter. Log.AppPath and the DISPLAY variable
 * are process-wide, so each test sets what it needs before use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ConfigFrameWork;
using CPCACommon;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Logger;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>002_Logger: the weekly log file, its 10 MB roll-over and the trace filter read from the service's XML.</summary>
    public class LoggerTests
    {
        /// <summary>
        /// Writes through each switch, checks that only the allowed line is written, then forces a
        /// roll-over by growing the file.
        /// </summary>
        [Fact]
        public void WritesRollsAndFiltersBySwitch()
        {
            // A new folder per run, so the Logs directory starts empty and the single-file checks
            // hold.
            string dir = Path.Combine(Path.GetTempPath(), "logger" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Logs go to a Logs folder beside this path, and the file name starts with the
                // exe's name.
                Log.AppPath = Path.Combine(dir, "Svc.exe");
                var cfg = new ServiceConfig();
                cfg.Switches.GeneralTrace = (int)TraceLevel.Info;
                cfg.Switches.DatabaseTiming = (int)TraceLevel.Off;
                // Writes the service's XML next to AppPath, with GeneralTrace at Info and
                // DatabaseTiming off.
                ServiceConfiguration.updateXmlConfig(cfg, Log.AppPath);

                Log.WriteTrace(TraceLevel.Info, "info kept", ServiceConfiguration.TraceSwitches.GeneralTrace);
                // Verbose is above GeneralTrace's Info level, so it is filtered out.
                Log.WriteTrace(TraceLevel.Verbose, "verbose dropped", ServiceConfiguration.TraceSwitches.GeneralTrace);
                // DatabaseTiming is off, so even an Error is dropped.
                Log.WriteTrace(TraceLevel.Error, "timing dropped", ServiceConfiguration.TraceSwitches.DatabaseTiming);
                // DataLayer's line must be dropped too, even at Error.
                Log.WriteTrace(TraceLevel.Error, "unmapped dropped", ServiceConfiguration.TraceSwitches.DataLayer);

                string logs = Path.Combine(dir, "Logs");
                string file = Directory.GetFiles(logs).Single();
                Assert.Matches(@"Svc\d+[A-Za-z]+\d{4}\.log$", file);
                string text = File.ReadAllText(file);
                // A kept line holds the switch name, the level and the message, separated by
                // commas.
                Assert.Contains("GeneralTrace,Info,info kept", text);
                Assert.DoesNotContain("dropped", text);

                // Growing the file to 10,000,000 bytes makes the next write roll it over.
                using (var fs = new FileStream(file, FileMode.Open)) fs.SetLength(10000000);
                Log.WriteLine("after roll-over");
                // The full file is kept under another name, and writing goes on at the original
                // path.
                Assert.Equal(2, Directory.GetFiles(logs).Length);
                Assert.EndsWith("after roll-over" + Environment.NewLine, File.ReadAllText(file));
                Assert.Equal(10000000, new FileInfo(Directory.GetFiles(logs).Single(f => f != file)).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Writes while OpenLogFile holds the file, then checks the text reached it.
        /// </summary>
        [Fact]
        public void WritesWhileOpenLogFileHoldsTheFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logger" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Log.AppPath = Path.Combine(dir, "Svc.exe");
                Log.OpenLogFile();
                try
                {
                    Log.WriteLine("while open");
                }
                finally
                {
                    // Close runs in finally so the handle is released before the folder is
                    // deleted.
                    Log.Close();
                }
                Assert.Contains("while open", File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "Logs")).Single()));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>030_CASetup: the form shows a service's XML settings and its OK writes the edited ones back
    /// (an X display: DISPLAY, or an Xvfb this class starts). The service paths come from the service control manager; the
    /// test gives the form the path the load handler would have found.</summary>
    public class CASetupTests
    {
        /// <summary>
        /// Binding flags that reach the form's private and public instance members.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Static, so one Xvfb serves every test in the process.
        /// </summary>
        static Process xvfb;

        /// <summary>
        /// Starts Xvfb only when DISPLAY is empty. Once DISPLAY is set, later instances skip the
        /// start.
        /// </summary>
        public CASetupTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // The shell stops Xvfb once this process ends and its stdin closes.
                xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp & read _; kill $!\"")
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
                // With -displayfd 1, Xvfb writes its display number to standard output. The first
                // line becomes DISPLAY, such as ":1".
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }
        }

        /// <summary>
        /// Calls a method by name, public or not, and returns its result.
        /// </summary>
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        static void Set(object o, string name, object value)
        {
            o.GetType().GetProperty(name, Any).SetValue(o, value);
        }

        [Fact]
        public void LoadsAndSavesTheUploadServiceSettings()
        {
            string dir = Path.Combine(Path.GetTempPath(), "casetup" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The exe itself is never created. Its path only locates CPCAUploadService.xml, which
            // is copied beside it.
            string exe = Path.Combine(dir, "CPCAUploadService.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAUploadService.xml"), Path.Combine(dir, "CPCAUploadService.xml"));
            var form = new CASetup.frmCASetup();
            // A delegate bound to the same method unhooks CASetup_Load, so showing the form
            // doesn't run the load handler's own lookup.
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "CASetup_Load");
            try
            {
                // Showing the form creates its controls' handles, which the grid and combo box
                // need before they are filled.
                form.Show();
                ServiceConfig cfg = ServiceConfiguration.GetXmlConfig(exe);
                Set(form, "UploadServicePath", exe);
                Set(form, "uploadServicesCfg", cfg);
                var grid = Field<DataGridView>(form, "dgvUploadTraceSettings");
                Call(form, "PopulateTraceSettings", grid, cfg);
                Call(form, "SetThreadControls", cfg, Field<ComboBox>(form, "cbUploadThread"), Field<TextBox>(form, "txtUploadDelay"), Field<TextBox>(form, "txtUploadInterval"));
                // The interval comes from the copied XML: 1000.
                Assert.Equal("1000", Field<TextBox>(form, "txtUploadInterval").Text);
                // the change tracker the load handler would have made (DiscoverySetup.FormControlChangeTracker, compiled into CASetup)
                var tracker = form.GetType().GetField("_dirtyTracker", Any);
                // The tracker is created for this form with an empty list, as the load handler
                // would do.
                tracker.SetValue(form, Activator.CreateInstance(tracker.FieldType, form, new List<string>()));

                Field<ComboBox>(form, "cbUploadThread").SelectedValue = "3";
                Field<TextBox>(form, "txtUploadDelay").Text = "7";
                ((DataTable)grid.DataSource).Rows.Cast<DataRow>().Single(r => (string)r["SwitchText"] == "GeneralTrace")["SwitchValue"] = 4;
                // btnOk_Click's sender and arguments are passed as null.
                Call(form, "btnOk_Click", null, null);

                ServiceConfig saved = ServiceConfiguration.GetXmlConfig(exe);
                Assert.Equal(3, saved.Settings.NumberOfThreads);
                Assert.Equal(7, saved.Settings.timersettings.TimeStartDelay);
                // The interval was not edited and keeps its 1000.
                Assert.Equal(1000, saved.Settings.timersettings.TimeCheckCycle);
                Assert.Equal(4, saved.Switches.GeneralTrace);
                // DatabaseTiming was not edited and keeps the value read from the XML.
                Assert.Equal(1, saved.Switches.DatabaseTiming);
                // OK saved back into the same XML file, without adding another.
                Assert.Single(Directory.GetFiles(dir, "*.xml"));
            }
            finally
            {
                form.Dispose();
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>010_CPCACommon: the upload of a library's documents to the content-analysis service (the
    /// cloud stand-in), with a token from the service's sign-in, batched by the farm's size setting.</summary>
    public class CPCACommonTests
    {
        /// <summary>
        /// The settings list sets ComplianceMaxBatchSizeMB to 0.00003, which is about 30 bytes per
        /// batch. The library's three files supply the upload.
        /// </summary>
        const string FarmXml = @"<Farm Name=""CA"" BuildVersion=""15.0.4569.1000"" CurrentUser=""SAMPLE\spadmin"">
  <Property Key=""ControlPointSiteURL"" Value=""http://127.0.0.1:8090/cpconfig"" />
  <WebApplication Name=""ControlPoint"" Url=""http://127.0.0.1:8090/"">
    <Site Url=""/"" Owner=""SAMPLE\spadmin"">
      <User Login=""SAMPLE\spadmin"" Name=""SP Admin"" IsSiteAdmin=""true"" />
      <Web Title=""ControlPoint"">
        <List Title=""Shared Documents"" Template=""DocumentLibrary"">
          <File Name=""a.txt"">SSN 078-05-1120</File>
          <File Name=""b.txt"">no data</File>
          <File Name=""big report.txt"">Card 4111 1111 1111 1111, account 12345678</File>
        </List>
        <Web Name=""cpconfig"" Title=""ControlPoint Configuration Site"">
          <List Title=""ControlPoint Settings"">
            <Field Name=""Title"" DisplayName=""Parameter Name"" />
            <Field Name=""Parameter_x0020_Value"" DisplayName=""Parameter Value"" Type=""Text"" />
            <Item Title=""ComplianceMaxBatchSizeMB"" Parameter_x0020_Value=""0.00003"" />
          </List>
        </Web>
      </Web>
    </Site>
  </WebApplication>
</Farm>";

        [Fact]
        public void UploadsTheLibraryInBatchesWithinTheSizeLimit()
        {
            string farm = Path.Combine(Path.GetTempPath(), "cafarm" + Guid.NewGuid().ToString("N") + ".xml");
            // SPFarm.Load reads the farm from this temporary file, which finally deletes.
            File.WriteAllText(farm, FarmXml);
            try
            {
                SPFarm.Load(farm);
                var files = new List<FileParameters>();
                using (var site = new SPSite("http://127.0.0.1:8090/"))
                using (SPWeb web = site.OpenWeb())
                    foreach (SPListItem item in web.Lists["Shared Documents"].Items)
                        files.Add(new FileParameters { fileBytes = item.File.OpenBinary(), FileName = item.File.Name, FileId = "doc" + item.ID, Workflow = "ContentAnalysis", ProfileId = "p1", JobId = "job1" });

                using (var cloud = new CloudStandIn())
                {
                    var helper = new CAUploadHelper(new Uri(cloud.BaseUrl, "/"));
                    // An empty errmsg means the sign-in gave a token.
                    TokenInfo token = new AuthenticationHelper(CloudStandIn.ClientId, cloud.BaseUrl).GetAuthenticationToken(CloudStandIn.User, CloudStandIn.Password);
                    Assert.Equal("", token.errmsg);

                    List<FileResults> results = helper.SendFilesToContentAnalysis(files, token.Token);

                    Assert.Equal(new[] { "doc1", "doc2", "doc3" }, results.Select(r => r.FileId).OrderBy(id => id));
                    Assert.All(results, r => Assert.Equal("Sent", r.Status));
                    // 30 bytes a batch: the 41-byte file goes alone, the two small ones together.
                    var stored = cloud.Service.Files;
                    Assert.Equal(3, stored.Count);
                    var big = stored.Single(f => f.Parameters["FileName"] == "big report.txt");
                    Assert.Equal("doc3", big.Parameters["FileID"]);
                    Assert.Equal("job1", big.Parameters["JobID"]);
                    // The big file shares its batch with no other file.
                    Assert.Single(stored, f => f.BatchId == big.BatchId);
                    // The two small files, 15 and 7 bytes and so 22 together, share the one other
                    // batch.
                    Assert.Equal(2, stored.Count(f => f.BatchId != big.BatchId && f.BatchId == stored.First(g => g != big).BatchId));
                    Assert.Equal("SSN 078-05-1120", System.Text.Encoding.UTF8.GetString(stored.Single(f => f.Parameters["FileID"] == "doc1").Content));

                    // With an invalid token the file is reported Rejected.
                    results = helper.SendFilesToContentAnalysis(files.Take(1).ToList(), "not-a-token");
                    Assert.Equal("Rejected", results.Single().Status);
                    // Nothing new was stored: the count is still 3.
                    Assert.Equal(3, cloud.Service.Files.Count);
                }
            }
            finally
            {
                File.Delete(farm);
            }
        }

        /// <summary>The permissions a quarantine records of an item shared with a group whose name holds an ampersand
        /// read back as XML, with the group's name.</summary>
        [Fact]
        public void ItemPermissionsOfAGroupWithAnAmpersandReadBackAsXml()
        {
            SampleFarm.Load();
            using (var site = new SPSite(SampleFarm.Url + "sites/team"))
            {
                SPWeb web = site.RootWeb;
                // The group's name holds an ampersand, which would break XML built without
                // escaping.
                web.SiteGroups.Add("Sales & Marketing", web.SiteUsers["SAMPLE\\alice"], web.SiteUsers["SAMPLE\\alice"], "");
                SPListItem item = web.Lists["Documents"].Items[0];
                // False copies no inherited assignments, so the item starts with only the group's
                // role assignment.
                item.BreakRoleInheritance(false);
                var assignment = new SPRoleAssignment(web.SiteGroups["Sales & Marketing"]);
                assignment.RoleDefinitionBindings.Add(web.RoleDefinitions.GetByType(SPRoleType.Contributor));
                item.RoleAssignments.Add(assignment);

                // Parse throws if the permissions text is not well-formed XML.
                var permissions = System.Xml.Linq.XDocument.Parse(SharePointHelper.GetItemPermissions(item));
                // The first Assignment names the group, with the ampersand read back intact.
                Assert.Equal("Sales & Marketing", permissions.Root.Element("Assignment").Element("MemberName").Value);
            }
        }

        [Fact]
        public void WebsiteWorkflowAssociationsSerializeWithTheirEntries()
        {
            // Both lists are set, one with an entry and one empty, so the round trip covers each.
            var data = new WebsiteWorkflowAssociationMigrationData
            {
                OOTB_WorkflowAssociationMigrationData = new List<WorkflowAssociationMigrationData> { new WorkflowAssociationMigrationData { AssociationName = "Approval" } },
                Designer_WorkflowAssociationMigrationData = new List<WorkflowAssociationMigrationData>()
            };
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                // Serialize throws if any type in the object graph is not serializable.
                formatter.Serialize(stream, data);
                // The stream is rewound so Deserialize reads from the start.
                stream.Position = 0;
                var copy = (WebsiteWorkflowAssociationMigrationData)formatter.Deserialize(stream);
                Assert.Equal("Approval", copy.OOTB_WorkflowAssociationMigrationData.Single().AssociationName);
            }
        }
    }
}
