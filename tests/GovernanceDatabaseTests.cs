using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.Datalayer;
using galsaRio.Logic;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The governance wizard's and anomalous activity's statements (SQL_Wizard.xml, SQL_Actions.xml) on the SQL
    /// Server stand-in, with xcAdmin made by the installer's SQL step from the shipped script, on the sample farm.</summary>
    public class GovernanceDatabaseTests : IDisposable
    {
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly SqlStandIn sql = new SqlStandIn();

        public GovernanceDatabaseTests()
        {
            SetConnectionString("xcAdminConnectionString", sql.Admin);
            SampleFarm.Load();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            SetConnectionString("xcAdminConnectionString", null);
            sql.Dispose();
        }

        /// <summary>A connection string where the programs read it (Mono keeps the collection read-only once loaded).</summary>
        private static void SetConnectionString(string name, string value)
        {
            GC.KeepAlive(HttpRuntime.Cache);
            ConnectionStringSettingsCollection strings = ConfigurationManager.ConnectionStrings;
            typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(strings, false);
            strings.Remove(name);
            if (value != null)
                strings.Add(new ConnectionStringSettings(name, value));
        }

        /// <summary>Runs what the action service runs, in a request to it by the farm's administrator with the web app's settings:
        /// the admin database and a report cap above the default 45 rows.</summary>
        private void InActionService(Action run)
        {
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "xcAdminConnectionString", sql.Admin }, { "REPCAP", "500" }, { "SCHEDULEDREPCAP", "500" } });
            AppDomain.CurrentDomain.SetData(".appPath", AppRequest.Dir + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", AppRequest.VirtualDir);
            HttpContext.Current = new HttpContext(new AppRequest("xcActionSvc.asmx"))
                { User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("SAMPLE\\spadmin"), null) };
            try
            {
                run();
            }
            finally
            {
                HttpContext.Current = null;
                HttpRuntime.Cache.Remove("ControlPointSettings");
                AppDomain.CurrentDomain.SetData(".appPath", null);
                AppDomain.CurrentDomain.SetData(".appVPath", null);
            }
        }

        [Fact]
        public void WizardSavesAPolicyWithItsAnswerThatIsListedAndScheduledThroughAnInstance()
        {
            // The wizard's metadata as shipped (App_Data), with a governance type added by the admin side's file writer.
            string appData = Path.Combine(sql.Folder, "App_Data");
            Directory.CreateDirectory(appData);
            foreach (string f in Directory.GetFiles(SampleFarm.SourceFile("009_xcAdmin/src/App_Data"), "xc*.xml"))
                File.Copy(f, Path.Combine(appData, Path.GetFileName(f)));
            xcAdmin.DataAccessWizardXml.AddxcGovernanceType(Path.Combine(appData, "xcGovernanceType.xml"), new xcAdmin.xcGovernanceType
                { Name = "Site lifecycle", Description = "", MinRank = "1", MaxRank = "3", DataContract = "Parameters", JobType = "REPORT" });
            Environment.CurrentDirectory = sql.Folder;
            Guid type = new Guid(WizardXmlHelpers.GetWizardMetaData("xcGovernanceType").Rows.Cast<DataRow>().Single()["xcGovernanceTypeID"].ToString());

            // The wizard's resource manager needs ASP.NET's compiled App_GlobalResources, which only a served page has; the
            // control is made without its field initializers (the save path reads no resource of it).
            var wizard = (xcAdmin.xcGovernanceWizard)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(xcAdmin.xcGovernanceWizard));
            typeof(UserControl).GetConstructor(Type.EmptyTypes).Invoke(wizard, null);
            var state = (StateBag)typeof(Control).GetProperty("ViewState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
            Guid question = Guid.NewGuid();
            state["ConnectionString"] = "xcAdmin";
            state["CurrentTypeId"] = type.ToString();
            state["CurrentPolicyName"] = "Finance sites";
            state["TopicQuestionGuids"] = new List<Guid> { question };
            state["TopicChildHierarchy"] = new Dictionary<Guid, List<Guid>> { { question, new List<Guid>() } };
            state["QuestionAndAnswers"] = new Dictionary<Guid, xcAdmin.QuestionAnswer>
                { { question, new xcAdmin.QuestionAnswer { QuestionId = question, DataType = xcAdmin.xcDQDataTypes.String, AnswerValue = "Finance", AnswerText = "Finance" } } };

            wizard.UpdateData();

            int policyId = wizard.CurrentPolicyId;
            Assert.True(policyId > 0);
            // The answers as the wizard reads them back for the policy.
            DataRow answer = sql.Rows(new xcDataManager().getSQL("SQL_Wizard", "GET_DYNAMIC_QA_FOR_POLICY"),
                new Dictionary<string, object> { { "@xcGovernancePolicyID", policyId.ToString() } }).Rows.Cast<DataRow>().Single();
            Assert.Equal(question, answer["xcDynamicQuestionID"]);
            Assert.Equal("Finance", answer["StringAnswer"]);
            DataRow listed = GovernancePolicy.LoadGovernancePolicies().Rows.Cast<DataRow>().Single();
            Assert.Equal("Finance sites", listed["PolicyName"]);
            Assert.Equal("Incomplete", listed["Status"]);

            // A rule of the policy, stored as the wizard stores a validated contract, then a scope with its scheduled job.
            var rule = new xcJobDataContract { sJobCode = "AUDITLOG", sJobName = "Audit log", sJobType = "REPORT", dtSchedStart = DateTime.Today.AddDays(1), dtSchedEnd = DateTime.Today.AddDays(30), sIntervalType = "Days", nInterval = 1, Recurring = true };
            typeof(xcAdmin.xcGovernanceWizard).GetMethod("CreateDynamicDataContractXML", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(wizard, new object[] { policyId, "Parameters", "AUDITLOG", CoreCommon.SerializeObjectToXML(rule, typeof(xcJobDataContract)) });
            Microsoft.SharePoint.SPSite team = new Microsoft.SharePoint.SPSite(SampleFarm.Url + "sites/team");
            string scope = Belvovan.Core.Logic.Selection.SelectionCommon.SerializeSelection(new List<PTTreeNode>
                { new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { SITEGUID = team.ID, WAPGUID = team.WebApplication.Id } });
            string msg = "";
            Assert.True(GovernancePolicy.CreatePolicyScope(policyId, "Finance", scope, "SAMPLE\\spadmin", ref msg));
            int instance = GovernancePolicy.GetInstanceId(policyId, "Finance");
            Assert.Equal(instance, GovernancePolicy.LoadPolicyInstances().Rows.Cast<DataRow>().Single()["xcGovPolicyInstanceId"]);
            string message = "";
            GovernancePolicyData data = GovernancePolicy.GetPolicyInstanceData(instance, ref message);
            Assert.Equal("AUDITLOG", data.xcDataContracts.Single().DataContractCode);
            Assert.True(GovernancePolicy.SchedulePolicyInstance(policyId, instance, data, ref msg), msg + message);

            Assert.Equal("Audit log_Finance sites", sql.Rows("SELECT JobName FROM xcScheduledJob WHERE xcGovPolicyInstanceId = " + instance).Rows.Cast<DataRow>().Single()[0]);
            Assert.Equal("Activated", GovernancePolicy.LoadGovernancePolicies().Rows[0]["Status"]);
        }

        [Fact]
        public void DeletingAPolicyScopeRemovesTheInstanceDeactivatesItsJobAndSetsThePolicyStatus()
        {
            // A policy with one scope and the scope's scheduled job, as the test above leaves them.
            sql.Rows("INSERT INTO xcGovernancePolicy (Name, Status) VALUES ('Finance sites', 'Activated')");
            sql.Rows("INSERT INTO xcGovPolicyInstance (xcGovernancePolicyId, InstanceName) VALUES (1, 'Finance')");
            sql.Rows("INSERT INTO xcScheduledJob (JobName, Active, SchedStartDtTime, UserId, xcGovPolicyInstanceId) VALUES ('Audit log_Finance sites', 1, GETDATE(), 1, 1)");

            // xcGovernancePolicy.aspx's Delete Scope: the policy's status is set on a connection of its own while the
            // deletion's transaction is open.
            GovernancePolicy.DeletePolicyOrInstance(1, "", "", "", "DELETE_INSTANCE_FOR_INSTANCE", "UPDATE_SCHEDULEDJOB_FOR_INSTANCE",
                new Dictionary<string, object> { { "@xcGovPolicyInstanceId", 1 } });

            Assert.Equal(0, sql.Rows("SELECT COUNT(*) FROM xcGovPolicyInstance").Rows[0][0]);
            Assert.Equal(false, sql.Rows("SELECT Active FROM xcScheduledJob").Rows[0][0]);
            Assert.Equal("NoScope", sql.Rows("SELECT Status FROM xcGovernancePolicy").Rows[0][0]);
        }

        [Fact]
        public void AnomalousActivityRunWritesSetupHoursAndLogThatTheAuditReportReads()
        {
            using (var farm = new PolicyFarm())
            {
                // The feature's timer job asks the action service to run the detection.
                farm.Activate("ControlPointAAD", null);
                farm.WebApp.JobDefinitions.GetValue<Microsoft.SharePoint.Administration.SPJobDefinition>("ControlPointAnomalousActivityJob").RunNow();
                Assert.Contains("AnomalousActivityDetectionJob", farm.Service.Last);

                Assert.True(AnomalousActivityActions.UpdateAADSetupToDataBase(AnomalousActivityActions.GetAnomalousActivitySetup()));
                Assert.True(AnomalousActivityActions.UpdateAADHoursToDataBase(AnomalousActivityActions.GetAnomalousActivityHours()));
                Assert.Equal(18, AnomalousActivityActions.GetAnomalousActivitySetup().Count(s => s.status == 0));
                Assert.Equal(7, AnomalousActivityActions.GetAnomalousActivityHours().Count(h => h.status == 0));

                // What the action service then runs, in a request to it on the ControlPoint site with the web app's settings (a
                // report cap above the default 45 rows): Carol's 120 views of yesterday exceed the default daily limit of 100.
                farm.Farm.Properties["ControlPointSiteURL"] = SampleFarm.Url;
                InActionService(Belvovan.AdminBridge.Logic.Operations.CPAnomalousActivity.ProcessAnomalousActivity);
                Assert.True(AnomalousActivityActions.GetLastAADTime(Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString()) > DateTime.Today.AddDays(-1));

                DataRow read = AnomalousActivityActions.GetAnomalousActivityAudits().Rows.Cast<DataRow>().Single();
                Assert.Equal("sample\\carol", read["UserName"]);
                Assert.Equal(120, read["TriggerLevel"]);
                Assert.Equal("Exceeds typical daily activity default limit", read["SeverityName"]);
            }
        }

        [Theory]
        [InlineData("SITE")]
        [InlineData("WAP")]
        public void ArchivingTheAuditLogMovesEntriesOlderThanTheDaysToRetainToTheArchiveDatabase(string selected)
        {
            // The farm's databases on a server of their own, with the sample farm's login.
            string folder = Path.Combine(sql.Folder, "farm");
            Directory.CreateDirectory(folder);
            var farmServer = new SqlServer.TdsServer(new SqlServer.Engine(folder, new Dictionary<string, string> { { "sa", "Belvovan1" } }), new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            farmServer.Start();
            Environment.SetEnvironmentVariable("SPDATABASE_SERVER", "127.0.0.1," + farmServer.Port);
            try
            {
                SampleFarm.Load();
                var db = new xcDataManager();
                try
                {
                    db.OpenConnection("master", "Data Source=127.0.0.1," + sql.Server.Port + ";User ID=sa;Password=pw");
                    db.ExecuteSQL("master", "CREATE DATABASE xcArchive");
                }
                finally
                {
                    db.CloseAll();
                }
                string archive = "Data Source=127.0.0.1," + sql.Server.Port + ";Initial Catalog=xcArchive;User ID=sa;Password=pw";
                Microsoft.SharePoint.SPSite team = new Microsoft.SharePoint.SPSite(SampleFarm.Url + "sites/team");
                // The archive page (xcArchiveAuditLogs.aspx) archives the selected team site; the action service's TransferAuditLogs
                // (xcUtilities' /archiveauditlogs) the node of each included web application. Each with 30 days to retain, a day a slice.
                var selection = new List<PTTreeNode> { selected == "SITE"
                    ? new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { SITEGUID = team.ID, WAPGUID = team.WebApplication.Id }
                    : new Belvovan.Core.Logic.WebApplicationNodeFactory(team.WebApplication).FactoryMethod() };
                InActionService(() => new Belvovan.Core.Logic.AuditTransfer(selection, 30, 24, archive, Guid.NewGuid().ToString()).RunAuditLogTransfer());

                // The archive holds the table with every column the archived report reads, and Bob's three edits of 40 days ago,
                // which went from the team site's audit log; Carol's views of yesterday stay.
                Assert.True(Belvovan.Core.Logic.Operations.AuditLogOperation.IsArchiveSchemaUptodate());
                db = new xcDataManager();
                db.OpenConnection("archive", archive);
                DataTable archived = db.GetDataTable("a", "archive", "SELECT LOGIN, EventType FROM AuditLog");
                db.CloseAll();
                Assert.Equal(3, archived.Rows.Count);
                Assert.All(archived.Rows.Cast<DataRow>(), r => Assert.Equal("SAMPLE\\bob", r["LOGIN"]));
                Assert.Equal(120, team.Audit.GetEntries(null).Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SPDATABASE_SERVER", null);
                farmServer.Stop();
            }
        }

        [Fact]
        public void DynamicQuestionReadFromTheFileCanBeUpdated()
        {
            string file = Path.Combine(sql.Folder, "xcDynamicQuestions.xml");
            File.Copy(SampleFarm.SourceFile("009_xcAdmin/src/App_Data/xcDynamicQuestions.xml"), file);
            xcAdmin.DataAccessWizardXml.AddxcDynamicQuestion(file, new xcAdmin.xcDynamicQuestion { xcGovernanceTypeID = "", xcQuestionID = "Q1", SortOrder = "1",
                IsTopic = "false", TopicQuestionId = "", ParentQuestionId = "P1", DataContractColumn = "", JobSubCode = "", IsRequired = "false" });

            xcAdmin.xcDynamicQuestion question = xcAdmin.DataAccessWizardXml.GetxcDynamicQuestions(file).Single();
            Assert.Equal("P1", question.ParentQuestionId);
            question.SortOrder = "2";
            xcAdmin.DataAccessWizardXml.UpdatexcDynamicQuestion(file, question);

            xcAdmin.xcDynamicQuestion updated = xcAdmin.DataAccessWizardXml.GetxcDynamicQuestions(file).Single();
            Assert.Equal(new[] { "2", "P1" }, new[] { updated.SortOrder, updated.ParentQuestionId });
        }
    }
}
