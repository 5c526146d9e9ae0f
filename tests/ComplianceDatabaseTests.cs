/*
 * Runs compliance scans end to end against the SqlStandIn admin database and the CloudStandIn
 * service, on the team site that SampleFarm loads. The constructor points the product at both: it
 * caches a settings dictionary under "ControlPointSettings" and gives code that reads
 * HttpContext.Current a page request. Dispose undoes this. xUnit builds a new instance for each
 * test, so each test gets its own database and cloud service. ScanTeamLibrary runs the scan
 * operation over the Documents library and returns the task id that keys every later query. The
 * tests then run the timer jobs, the presenter, the results and upload services, or rule actions,
 * and read the rows back. ListTheServiceSettings is called first by the tests that use the
 * services, which read the SharePoint settings list instead of the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using cpPresenter.IView;
using cpPresenter.Presenter;
using galsaRio;
using galsaRio.Logic;
using Microsoft.SharePoint;
using quaveRex.Logic.CommonProcessing;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>Compliance scans on the admin database (the SQL Server stand-in, made by the installer's creation
    /// script) and the cloud stand-in: the statements of SQL.xml through the product's operation, timer jobs, pages'
    /// calls and presenter, on the sample farm's team site.</summary>
    public class ComplianceDatabaseTests : IDisposable
    {
        /// <summary>
        /// One per test instance. Admin is its connection string, and Rows runs a statement with
        /// named parameters and returns a table whose rows the tests read.
        /// </summary>
        private readonly SqlStandIn sql = new SqlStandIn();
        /// <summary>
        /// Gives the base URL, client id and credentials for sign-in, and Service, whose received
        /// Files and TokenLifetime the tests inspect or change.
        /// </summary>
        private readonly CloudStandIn cloud = new CloudStandIn();

        /// <summary>
        /// The farm is loaded first so that the SPSite lookups in the helpers and tests resolve to
        /// the team site.
        /// </summary>
        public ComplianceDatabaseTests()
        {
            SampleFarm.Load();
            string cloudUrl = cloud.BaseUrl.ToString().TrimEnd('/');
            // The product reads its settings from this cache entry. One test edits this same
            // dictionary to change the connection string after its scan.
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string>
            {
                { "xcAdminConnectionString", sql.Admin }, { "ComplianceAuthUrl", cloudUrl }, { "ComplianceClientId", CloudStandIn.ClientId },
                { "ComplianceUploadURL", cloudUrl }, { "ComplianceResultsURL", cloudUrl }
            });
            // the web app as its host runs it: its folder and path, a request to it
            Environment.CurrentDirectory = AppRequest.Dir;
            // The physical path is given with a trailing '/', and the virtual path as AppRequest
            // defines it. Dispose sets both back to null.
            AppDomain.CurrentDomain.SetData(".appPath", AppRequest.Dir + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", AppRequest.VirtualDir);
            // Code that reads HttpContext.Current during a scan or presenter call sees a request
            // for xcMain.aspx.
            HttpContext.Current = new HttpContext(new AppRequest("xcMain.aspx"));
        }

        /// <summary>
        /// Undoes the constructor in reverse order. The settings pointing at the cloud and database
        /// are removed before those two are disposed.
        /// </summary>
        public void Dispose()
        {
            HttpContext.Current = null;
            HttpRuntime.Cache.Remove("ControlPointSettings");
            AppDomain.CurrentDomain.SetData(".appPath", null);
            AppDomain.CurrentDomain.SetData(".appVPath", null);
            cloud.Dispose();
            sql.Dispose();
        }

        /// <summary>
        /// A do-nothing view for cpDetailedAnalysisController. Its methods leave the view
        /// untouched, so the test checks the controller's own tables rather than anything shown.
        /// </summary>
        private sealed class DetailsView : IDetailedAnalysisView
        {
            public PropertyDict Properties { get; } = new PropertyDict();
            public string SessionId { get { return ""; } }
            public List<string> AlertMsgs { get; } = new List<string>();
            public bool ShowSelectionOnError { get; set; }
            public void ResetControls() { }
            public void InitControls(bool isPostBack) { }
            public void SetControls(PIIDetailedData data) { }
        }

        /// <summary>cpSubmitPIIAnalysis's job on the team site's library. The operation's constructor checks the licence (its
        /// stamp's features), which refuses here; behind it the operation runs in the temporary licence's mode, with the
        /// farm's upload count, on the traverse that ActionManager.SubmitPIIAction makes, which marks the scan pending.</summary>
        private static Guid ScanTeamLibrary(string name, string userId, bool resubmit)
        {
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            // The selection is the team site as a SITE node, with its site, web application and
            // farm guids filled in for the traverse.
            var node = new PTTreeNode(1, team.ID, "SITE", "Team Site", team.Url, 0) { SITEGUID = team.ID, WAPGUID = team.WebApplication.Id, FARMGUID = team.WebApplication.Farm.Id };
            // Every file format is selected. resubmit becomes bAllowResubmitFiles, which decides
            // whether an unchanged file is sent again on a later scan.
            var data = new PIIAnalysisData
            {
                ScanName = name, SelectedFileFormats = new List<string> { xcAdminResources.All1 }, SelectedFileFormatsText = new List<string> { xcAdminResources.All1 },
                ProfileId = "p1", UserId = userId, bAllowResubmitFiles = resubmit, selection = new List<PTTreeNode> { node }, sScheduledCurrentUser = "SAMPLE\\spadmin"
            };
            // This id becomes the cpPiiSubmissionId that the tests query. The same string is
            // passed to the traverse and to the status update.
            Guid task = Guid.NewGuid();
            // Asserts that the normal constructor throws. If a licence ever became available, this
            // assertion would fail before any scan ran.
            Assert.Throws<Brabefen.Licensing.LicenseDoesntExistException>(() => new PersonallyIdentifiableInfoOperation());
            // GetUninitializedObject creates the operation without running any constructor, so
            // every field starts at its default value.
            var scan = (PersonallyIdentifiableInfoOperation)FormatterServices.GetUninitializedObject(typeof(PersonallyIdentifiableInfoOperation));
            // Runs only OperationBase's parameterless constructor on that object, so the base
            // state is set up while the derived constructor and its licence check are skipped.
            typeof(OperationBase).GetConstructor(Type.EmptyTypes).Invoke(scan, null);
            // These are static, so they stay set for every later operation in the process, across
            // tests. The limit and start count are read from the farm at each call.
            PersonallyIdentifiableInfoOperation.ProcessingWithTemporyLicense = true;
            PersonallyIdentifiableInfoOperation.ProcessingWithTemporyLicenseLimit = PIICommon.GetComplianceUploadLimit();
            PersonallyIdentifiableInfoOperation.ProcessingWithTemporyLicenseStartCount = PIICommon.GetComplianceUploadedCount();
            scan.trv = ProtoActions.InitializeTraverse(data, task.ToString(), true);
            // The library is looked up by site, root web and list id, so the scan covers Documents
            // only.
            scan.ProcessListAction(ListItemsCommon.GetXcList(team.ID, team.RootWeb.ID, team.RootWeb.Lists["Documents"].ID));
            // After the list is processed, the submission's sub-status is set to Pending on a
            // TASKLOG connection, keyed by the same task string.
            CommonC.UpdatePiiSubStatus("Pending", task.ToString(), CommonC.OpenAdminConnection("TASKLOG"), "TASKLOG");
            return task;
        }

        /// <summary>The upload service's settings (010_CPCACommon reads them from the configuration site's settings list):
        /// the admin database, the cloud stand-in, and the service rather than the timer job doing the uploads.</summary>
        private void ListTheServiceSettings()
        {
            // The settings list lives on the root web of the farm's root site.
            SPList list = new SPSite(SampleFarm.Url).RootWeb.Lists["ControlPoint Settings"];
            string cloudUrl = cloud.BaseUrl.ToString().TrimEnd('/');
            foreach (var setting in new Dictionary<string, string> { { "xcAdminConnectionString", sql.Admin }, { "ComplianceClientId", CloudStandIn.ClientId },
                { "ComplianceAuthURL", cloudUrl }, { "ComplianceUploadURL", cloudUrl }, { "ISSCMBYTIMERJOBENABLED", "false" } })
            {
                // An item whose Title matches is updated, otherwise a new one is added, so calling
                // this twice leaves one item per key. SingleOrDefault throws if two items already
                // share a title.
                SPListItem item = list.Items.Cast<SPListItem>().SingleOrDefault(i => i.Title == setting.Key) ?? list.Items.Add();
                item["Title"] = setting.Key;
                item["Parameter Value"] = setting.Value;
                item.Update();
            }
        }

        /// <summary>
        /// Follows one scan through registration, the rule, the stored rows, the upload and results
        /// jobs, the presenter, quarantine and restore. Each step depends on the state the previous
        /// one left.
        /// </summary>
        [Fact]
        public void ScanOfTheTeamSiteIsStoredUploadedReviewedShownAndItsDocumentQuarantined()
        {
            // cpRegistrationPII: the current user's token from the cloud sign-in; cpComplianceProfileMaint: a rule
            string me = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            // Stores the cloud sign-in's token for the current user, so the jobs that follow can
            // upload and fetch on that user's behalf.
            Assert.True(PIICommon.RegisterUserForSCM(CloudStandIn.User, CloudStandIn.Password, me));
            // The rule's action XML asks for a quarantine. The returned rule id is passed to
            // TakeActionsProcess later.
            string rule = PIICommon.AddNewComplianceProfileRule("Quarantine severe", "", "", "<Action><Type>Quarantine</Type></Action>", Guid.NewGuid().ToString());
            Assert.Equal("Quarantine severe", PIICommon.GetSelectedProfileRules("Quarantine severe").RuleName);

            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            // The library then holds three files: Budget.csv, Welcome.txt and the new Payroll.txt.
            team.RootWeb.Lists["Documents"].RootFolder.Files.Add("Payroll.txt", System.Text.Encoding.UTF8.GetBytes("Bob: SSN 078-05-1120"));
            // The scan is made under the registered user's id, so the jobs find that user's token.
            Guid task = ScanTeamLibrary("Team scan", CommonC.GetUserId(me).ToString(), false);

            Assert.Equal("Team scan", sql.Rows("SELECT SubmissionName FROM cpPiiSubmission WHERE cpPiiSubmissionId = @Id", new Dictionary<string, object> { { "@Id", task } }).Rows[0][0]);
            var docs = sql.Rows("SELECT d.FileName, ds.Status FROM cpDocPiiSubmission ds INNER JOIN cpDocPii d ON d.cpDocPiiID = ds.cpDocPiiID WHERE ds.cpPiiSubmissionId = @Id ORDER BY d.FileName", new Dictionary<string, object> { { "@Id", task } });
            // Rows are ordered by FileName. Budget.csv is not a supported type, while both text
            // files wait to be sent.
            Assert.Equal(new[] { "Budget.csv:Unsupported", "Payroll.txt:Send pending", "Welcome.txt:Send pending" }, docs.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
            // Two, matching the two "Send pending" documents of this scan.
            Assert.Equal(2, PIICommon.GetComplianceUploadedCount());

            // the compliance timer jobs: upload, then the cloud's results
            xcAdmin.Logic.xcSchedule.ProcessCompliancePending();
            // The upload job sent the library file's actual bytes, checked here by decoding
            // Welcome.txt's content.
            Assert.Equal("Welcome to the team site.", System.Text.Encoding.UTF8.GetString(cloud.Service.Files.Single(f => f.Parameters["FileName"] == "Welcome.txt").Content));
            xcAdmin.Logic.xcSchedule.ProcessComplianceResults();
            // After the results job the submission's ResultStatus reads Received.
            Assert.Equal("Received", sql.Rows("SELECT ResultStatus FROM cpPiiSubmission WHERE cpPiiSubmissionId = @Id", new Dictionary<string, object> { { "@Id", task } }).Rows[0][0]);

            // cpDetailedClassificationAnalysis's presenter
            var details = new cpDetailedAnalysisController(new DetailsView(), null) { SubmissionID = task.ToString() };
            details.InitView(false);
            // Only the two documents that came back with results are listed. Budget.csv is absent.
            Assert.Equal(new[] { "Payroll.txt:Severe", "Welcome.txt:Passed" }, details.TheScanProgress.Rows.Cast<DataRow>().Select(r => r["FileName"] + ":" + r["SeverityLevel"]));
            // The scan tab holds one row only: Welcome.txt, the document that passed.
            Assert.Equal("Welcome.txt", details.TheScanTabView.Rows.Cast<DataRow>().Single()["FileName"]);

            // ScanDetails' rule actions quarantine the severe document to the quarantine group an admin made on the
            // configuration site; ManagePIIQuarantineDocuments restores it
            SPWeb config = new SPSite(SampleFarm.Url).RootWeb;
            // The spadmin account is both owner and default member of the group. The finally block
            // removes the group even if the actions throw, so later tests start without it.
            config.SiteGroups.Add("ControlPoint Quarantine Administrators", config.SiteUsers["SAMPLE\\spadmin"], config.SiteUsers["SAMPLE\\spadmin"], "");
            try
            {
                // Runs the rule's actions on the submission by rule name and rule id.
                PIICommon.TakeActionsProcess(task.ToString(), "Quarantine severe", rule);
            }
            finally
            {
                config.SiteGroups.Remove("ControlPoint Quarantine Administrators");
            }
            List<PIIQuarantineDocument> quarantined = PIICommon.GetAllQuarantineDocuments(task.ToString());
            Assert.Equal("Payroll.txt", quarantined.Single().FileName);
            DataRow actions = PIICommon.GetPiiActionsTakenBySubmissionId(task.ToString()).Rows.Cast<DataRow>().Single();
            // Three documents are in the submission and two have results, so Reviewed reads "2 of
            // 3". Payroll.txt counts once as Severe and once as Quarantine, and Welcome.txt counts
            // as Passed.
            Assert.Equal(new object[] { 1, 1, 1, "2 of 3" }, new[] { actions["Quarantine"], actions["Severe"], actions["Passed"], actions["Reviewed"] });
            // After the restore, the submission has no quarantine records left.
            PIICommon.DeQuarantineDocuments(quarantined, Guid.NewGuid().ToString());
            Assert.Empty(PIICommon.GetAllQuarantineDocuments(task.ToString()));
        }

        [Fact]
        public void AFileUnchangedSinceItsLastScanIsInterceptedUnlessResubmissionIsAllowed()
        {
            // Three scans of the same library. Only the third allows resubmission.
            var scans = new[] { ScanTeamLibrary("First", "1", false), ScanTeamLibrary("Second", "1", false), ScanTeamLibrary("Third", "1", true) };

            var welcome = scans.Select(task => sql.Rows("SELECT ds.Status, ds.SubmissionItemNo, ds.cpDocPiiID FROM cpDocPiiSubmission ds INNER JOIN cpDocPii d ON d.cpDocPiiID = ds.cpDocPiiID WHERE ds.cpPiiSubmissionId = @Id AND d.FileName = 'Welcome.txt'", new Dictionary<string, object> { { "@Id", task } }).Rows.Cast<DataRow>().Single()).ToList();
            // SubmissionItemNo counts 1, 2, 3 across the scans. The second scan intercepts the
            // unchanged Welcome.txt, while the third sends it again because resubmission is
            // allowed.
            Assert.Equal(new[] { "Send pending:1", "Intercepted:2", "Send pending:3" }, welcome.Select(r => r[0] + ":" + r[1]));
            // All three submissions point at one cpDocPiiID, so the document record is reused
            // rather than created per scan.
            Assert.Single(welcome.Select(r => r[2]).Distinct());
        }

        /// <summary>The file ids of a scan, asked for twice on an admin database that allows one connection at a time.</summary>
        [Fact]
        public void FileIdsOfAScanAreGivenAgainWhenTheAdminDatabaseAllowsOneConnection()
        {
            // The scan runs before the connection string is changed, so its connections come from
            // the original pool.
            Guid task = ScanTeamLibrary("Team scan", "1", false);
            ((Dictionary<string, string>)HttpRuntime.Cache["ControlPointSettings"])["xcAdminConnectionString"] = sql.Admin + ";Max Pool Size=1;Connect Timeout=3";
            // The changed string opens a new pool holding at most one connection. If the first
            // call kept its connection, the second would wait for it and fail after three seconds.
            // Each call must return exactly one id.
            Assert.Single(PIICommon.GetSubmissionFileIds(task.ToString()));
            Assert.Single(PIICommon.GetSubmissionFileIds(task.ToString()));
        }

        /// <summary>The scans of a scope: those of a date range and type, or one by its id, with their reviewed documents.</summary>
        [Fact]
        public void SubmissionsOfTheSiteAreListedByDateAndTypeOrById()
        {
            Guid task = ScanTeamLibrary("Team scan", "1", false);
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            // The scope is the same SITE node the scan used.
            var site = new List<PTTreeNode> { new PTTreeNode(1, team.ID, "SITE", "Team Site", team.Url, 0) { SITEGUID = team.ID, WAPGUID = team.WebApplication.Id, FARMGUID = team.WebApplication.Farm.Id } };
            // The first query asks for today through tomorrow with type "Bulk". The second passes
            // MinValue dates and an empty type along with the task id.
            foreach (DataTable scans in new[] { PIICommon.GetPiiSubmissionsByDateEtc(DateTime.Today, DateTime.Today.AddDays(1), "Bulk", site, null), PIICommon.GetPiiSubmissionsByDateEtc(DateTime.MinValue, DateTime.MinValue, "", site, task.ToString()) })
            {
                DataRow scan = scans.Rows.Cast<DataRow>().Single();
                // The submission holds Budget.csv and Welcome.txt. No results have arrived, so
                // Reviewed reads "0 of 2".
                Assert.Equal(new object[] { task.ToString(), "Team scan", "0 of 2" }, new[] { scan["cpPiiSubmissionId"], scan["SubmissionName"], scan["Reviewed"] });
            }
        }

        /// <summary>A scanned document's return updated with its file name, weight and severity (CommonC.UpdateDocPiiReturn).</summary>
        [Fact]
        public void UpdatingADocumentReturnWritesItsWeightAndSeverity()
        {
            Guid task = ScanTeamLibrary("Team scan", "1", false);
            // Column 0 is the document's submission id and column 1 is its document id, both for
            // Welcome.txt.
            DataRow welcome = sql.Rows("SELECT ds.cpDocPiiSubmissionId, ds.cpDocPiiID FROM cpDocPiiSubmission ds INNER JOIN cpDocPii d ON d.cpDocPiiID = ds.cpDocPiiID WHERE ds.cpPiiSubmissionId = @Id AND d.FileName = 'Welcome.txt'", new Dictionary<string, object> { { "@Id", task } }).Rows[0];
            Belvovan.Lib.WebDataManager db = CommonC.OpenAdminConnection("TASKLOG");
            // Inserts the return first, with weight 0 and Passed, so the update has a row to
            // change.
            Assert.True(CommonC.InsertCpDocPiiReturn(welcome[1].ToString(), welcome[0].ToString(), "Welcome.txt", "", 0, "Passed", "", db, "TASKLOG"));

            // The submission id column holds a Guid, which the cast relies on.
            CommonC.UpdateDocPiiReturn((Guid)welcome[0], "Welcome.txt", 90, "Severe", db, "TASKLOG");
            DataRow stored = sql.Rows("SELECT WeightNumber, SeverityLevel FROM cpDocPiiReturn WHERE cpDocPiiSubmissionId = @Id", new Dictionary<string, object> { { "@Id", welcome[0] } }).Rows[0];
            // ItemArray is compared as object[]: weight 90 and severity Severe.
            Assert.Equal(new object[] { 90, "Severe" }, stored.ItemArray);
        }

        /// <summary>With no node selected, the scans are not filtered by scope: a job on the team site is kept.</summary>
        [Fact]
        public void AnEmptySelectionKeepsEveryScanScope()
        {
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            // The job's scope is the serialized team-site node. The empty list that follows stands
            // for no selection.
            string scope = Belvovan.Core.Logic.Selection.SelectionCommon.SerializeSelection(new List<PTTreeNode> { new PTTreeNode(1, team.ID, "SITE", "Team Site", team.Url, 0) { SITEGUID = team.ID, WAPGUID = team.WebApplication.Id, FARMGUID = team.WebApplication.Farm.Id } });
            Assert.True(PIICommon.IsJobScopeInFormScopeNoms(scope, new List<PTTreeNode>()));
        }

        /// <summary>The scan results report on the team site's library, read live: the page hands a library scope as
        /// its web (RootType WEB, the site's guid) with the library in the selection.</summary>
        [Fact]
        public void ScanResultsReportOnTheScannedLibraryListsItsDocumentsAsRecorded()
        {
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            SPList docs = team.RootWeb.Lists["Documents"];
            // The scan runs before Notes.txt exists, so that file has no record.
            ScanTeamLibrary("Team scan", "1", false);
            docs.RootFolder.Files.Add("Notes.txt", System.Text.Encoding.UTF8.GetBytes("Minutes"));

            // A LIB node at level 1 for the library. Unlike the site nodes, it also carries the
            // root web's guid.
            var library = new PTTreeNode(2, docs.ID, "LIB", docs.Title, team.Url, 1) { FARMGUID = team.WebApplication.Farm.Id, WAPGUID = team.WebApplication.Id, SITEGUID = team.ID, WEBGUID = team.RootWeb.ID };
            // Today's short date is both the start and the end of the range.
            string today = DateTime.Today.ToShortDateString();
            bool hasErrors;
            DataTable report = new Belvovan.Core.Logic.Operations.Analysis.ReportManager(new List<PTTreeNode> { library }, false, "", "SAMPLE\\spadmin")
                .GetScanResultsReport("", "", "", team.ID.ToString(), "WEB", "", docs.ID.ToString(), team.RootWeb.ID.ToString(), "", today, today, false, "", out hasErrors).Tables[0];
            // Rows are filtered to the Documents list and sorted. The two scanned files read as
            // recorded and Notes.txt as not recorded.
            Assert.Equal(new[] { "Budget.csv:" + xcAdminResources.TermRecorded, "Notes.txt:" + xcAdminResources.TermNotRecorded, "Welcome.txt:" + xcAdminResources.TermRecorded },
                report.Rows.Cast<DataRow>().Where(r => (string)r["LISTNAME"] == "Documents").Select(r => r["ITEMNAME"] + ":" + r["TERMNAME"]).OrderBy(r => r));
        }

        /// <summary>The results helper finds its user's token near expiry while the cloud cannot be reached: the stored
        /// token is kept for the next try.</summary>
        [Fact]
        public void AFailedTokenRefreshKeepsTheStoredToken()
        {
            // The results helper reads its settings from the settings list, so they are written
            // there first.
            ListTheServiceSettings();
            string me = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            // A token that lives five minutes is issued, so the stored one counts as near expiry.
            cloud.Service.TokenLifetime = TimeSpan.FromMinutes(5);
            Assert.True(PIICommon.RegisterUserForSCM(CloudStandIn.User, CloudStandIn.Password, me));
            // The refresh token is read before the service goes away, to compare afterwards.
            object stored = sql.Rows("SELECT ComplianceRefreshToken FROM cpPiiUser").Rows[0][0];
            // Disposing the service makes the cloud unreachable for the refresh attempt.
            cloud.Service.Dispose();

            // The helper takes the cloud's address and a job-results path with a {0} placeholder,
            // one job id and the user's id.
            new CPCACommon.CAResultsHelper(cloud.BaseUrl.ToString(), "api/v1.0/JobResults/{0}").ProcessFileSubmissionList(new List<string> { "1" }, CommonC.GetUserId(me));
            Assert.Equal(stored, sql.Rows("SELECT ComplianceRefreshToken FROM cpPiiUser").Rows[0][0]);
        }

        /// <summary>The results service's rule actions on a reviewed scan: the severe document is quarantined to the
        /// quarantine group, and the action and the quarantine record are read back as the pages read them.</summary>
        [Fact]
        public void TheResultsServiceQuarantinesTheSevereDocumentOfAReviewedScan()
        {
            ListTheServiceSettings();
            string me = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            Assert.True(PIICommon.RegisterUserForSCM(CloudStandIn.User, CloudStandIn.Password, me));
            string rule = PIICommon.AddNewComplianceProfileRule("Quarantine severe", "", "", "<Action><Type>Quarantine</Type></Action>", Guid.NewGuid().ToString());
            new SPSite(SampleFarm.Url + "sites/team").RootWeb.Lists["Documents"].RootFolder.Files.Add("Payroll.txt", System.Text.Encoding.UTF8.GetBytes("Bob: SSN 078-05-1120"));
            Guid task = ScanTeamLibrary("Team scan", CommonC.GetUserId(me).ToString(), false);
            // Uploads the documents and fetches their results, so Payroll.txt is found severe
            // before any action runs.
            xcAdmin.Logic.xcSchedule.ProcessCompliancePending();
            xcAdmin.Logic.xcSchedule.ProcessComplianceResults();

            // with no quarantine group the quarantine fails before it takes the document's access away
            SPWeb team = new SPSite(SampleFarm.Url + "sites/team").RootWeb;
            SPListItem payroll = team.Lists["Documents"].Items.Cast<SPListItem>().Single(i => i.Name == "Payroll.txt");
            // The call's result is true, yet the item still inherits its permissions, so no access
            // was taken away without a group to hand it to.
            Assert.True(CPCACommon.SharePointHelper.QuarantineDocument(Guid.Empty, task, Guid.Empty, team.Site, team, payroll.ParentList, payroll.ID, (int)CPCACommon.PIIAttachmentType.DocLib, "Payroll.txt", out _, out _, out _, out _, out _, out _, out _, out _));
            Assert.False(team.Lists["Documents"].GetItemById(payroll.ID).HasUniqueRoleAssignments);

            SPWeb config = new SPSite(SampleFarm.Url).RootWeb;
            config.SiteGroups.Add("ControlPoint Quarantine Administrators", config.SiteUsers["SAMPLE\\spadmin"], config.SiteUsers["SAMPLE\\spadmin"], "");
            try
            {
                // The service's object is disposed after the actions. It gets an empty rule name
                // and the rule's id.
                using (var service = new CPCACommon.CAResultsDAO(Guid.NewGuid()))
                    service.TakeActionsProcess(task.ToString(), "", rule);
            }
            finally
            {
                config.SiteGroups.Remove("ControlPoint Quarantine Administrators");
            }
            Assert.Equal("Payroll.txt", PIICommon.GetAllQuarantineDocuments(task.ToString()).Single().FileName);
            // The submission's action counts show one quarantine.
            Assert.Equal(1, PIICommon.GetPiiActionsTakenBySubmissionId(task.ToString()).Rows[0]["Quarantine"]);
            // the document's submission and record take the action as their status
            var status = sql.Rows("SELECT ds.Status, d.Status FROM cpDocPiiSubmission ds INNER JOIN cpDocPii d ON d.cpDocPiiID = ds.cpDocPiiID WHERE ds.cpPiiSubmissionId = @Id AND d.FileName = 'Payroll.txt'", new Dictionary<string, object> { { "@Id", task } }).Rows[0];
            Assert.Equal(new object[] { "Quarantine", "Quarantine" }, status.ItemArray);
        }

        /// <summary>The results service's pass over a job's results in the team site's two webs, the first item found mild
        /// and then severe: each item gets its scan result, the item found twice the worse one.</summary>
        [Fact]
        public void TheResultsServiceWritesTheWorstScanResultOfEachItemInEachWeb()
        {
            ListTheServiceSettings();
            SPWeb team = new SPSite(SampleFarm.Url + "sites/team").RootWeb;
            // The first item of each list: Welcome.txt in the root web, and an item of the
            // projects sub-web's issue list.
            SPListItem welcome = team.Lists["Documents"].Items[0], issue = team.Webs["projects"].Lists["Project Issues"].Items[0];
            Guid job = Guid.NewGuid();
            // Welcome.txt gets two results, Mild then Severe, and the issue gets one, Moderate.
            foreach (var found in new[] { new { Item = welcome, Levels = new[] { "Mild", "Severe" } }, new { Item = issue, Levels = new[] { "Moderate" } } })
            {
                // Fresh document and submission ids for each item, tied to the same job.
                Guid doc = Guid.NewGuid(), sub = Guid.NewGuid();
                // The document record locates the item by farm, site, web, list and item number,
                // the ids the service needs to find the SharePoint item.
                sql.Rows("INSERT INTO cpDocPii (cpDocPiiID, FARMGUID, SITEGUID, WEBGUID, LISTGUID, ListItemNo, FileName, Url, Attachment) VALUES (@Doc, @Farm, @Site, @Web, @List, @No, @Name, '', 0)",
                    new Dictionary<string, object> { { "@Doc", doc }, { "@Farm", team.Site.WebApplication.Farm.Id }, { "@Site", team.Site.ID }, { "@Web", found.Item.Web.ID }, { "@List", found.Item.ParentList.ID }, { "@No", found.Item.ID }, { "@Name", found.Item.Name } });
                sql.Rows("INSERT INTO cpDocPiiSubmission (cpDocPiiSubmissionId, cpPiiSubmissionId, cpDocPiiID) VALUES (@Sub, @Job, @Doc)", new Dictionary<string, object> { { "@Sub", sub }, { "@Job", job }, { "@Doc", doc } });
                // One return row per severity, all on the item's one submission.
                foreach (string level in found.Levels)
                    sql.Rows("INSERT INTO cpDocPiiReturn (cpDocPiiReturnId, cpDocPiiID, cpDocPiiSubmissionID, SeverityLevel) VALUES (@Id, @Doc, @Sub, @Level)", new Dictionary<string, object> { { "@Id", Guid.NewGuid() }, { "@Doc", doc }, { "@Sub", sub }, { "@Level", level } });
            }

            using (var service = new CPCACommon.CAResultsDAO(Guid.NewGuid()))
                service.UpdateListItemsWithReturnResults(job.ToString());
            // Welcome.txt has Mild and Severe results and gets Severe, the worse of the two.
            Assert.Equal("Severe", team.Lists["Documents"].GetItemById(welcome.ID)["ScanResult"]);
            // The sub-web's item is written too, with its only result.
            Assert.Equal("Moderate", team.Webs["projects"].Lists["Project Issues"].GetItemById(issue.ID)["ScanResult"]);
        }

        /// <summary>The upload service's pass over the pending documents: a zero-length one, skipped before the upload,
        /// is marked rejected beside the uploaded ones.</summary>
        [Fact]
        public void TheUploadServiceMarksAZeroLengthDocumentRejected()
        {
            ListTheServiceSettings();
            string me = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            Assert.True(PIICommon.RegisterUserForSCM(CloudStandIn.User, CloudStandIn.Password, me));
            // A zero-byte file joins the library beside Budget.csv and Welcome.txt.
            new SPSite(SampleFarm.Url + "sites/team").RootWeb.Lists["Documents"].RootFolder.Files.Add("Empty.txt", new byte[0]);
            Guid task = ScanTeamLibrary("Team scan", CommonC.GetUserId(me).ToString(), false);

            // The service is created with this id, and the statement below is filled with the same
            // id.
            Guid thread = Guid.NewGuid();
            using (var service = new CPCACommon.CAUploadDAO(thread))
            {
                // Runs the statement with the thread's id on the service's own connection, before
                // the pending pass.
                service.oConnection.executeNonQuery(string.Format(CPCACommon.SqlStatements.UPDATE_TOP_PENDING_FILES_ALL, thread));
                service.ProcessPensingFileSubmissions();
            }
            var docs = sql.Rows("SELECT d.FileName, ds.Status FROM cpDocPiiSubmission ds INNER JOIN cpDocPii d ON d.cpDocPiiID = ds.cpDocPiiID WHERE ds.cpPiiSubmissionId = @Id ORDER BY d.FileName", new Dictionary<string, object> { { "@Id", task } });
            // Budget.csv stays unsupported, the empty file is rejected without being sent, and
            // Welcome.txt is submitted.
            Assert.Equal(new[] { "Budget.csv:Unsupported", "Empty.txt:Rejected", "Welcome.txt:Submitted" }, docs.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
        }
    }
}
