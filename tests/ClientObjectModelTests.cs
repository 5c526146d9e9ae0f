/*
 * Drives the online helpers, the hosted report job and the client-object-model and server wrappers
 * against the sample farm. Each test builds its inputs (a data table, lists on a new config web,
 * an HTML page, an Excel workbook, an XML row), calls one helper, and checks the rows, ids,
 * members or flags that come back. Several tests change static switches on `SPAccessC`
 * (`isClientOM`, `HostedSiteCollections`), and each restores them in a finally block because they
 * are shared by all callers. The hosted job test runs in a fixed order: upload the task, write the
 * hosted side's result and status by hand, then run the job that reads them back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ControlPoint.ThirdPartyWrapper;
using Microsoft.SharePoint.Client;
using OfficeOpenXml;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>014_ControlPointThirdPartyWrapper: search and external users of SharePoint Online (through the
    /// client object model, on the sample farm), the audit log workbook read and the report page's hidden fields.</summary>
    public class ThirdPartyWrapperTests
    {
        private const string OneDrive = SampleFarm.Url + "personal/alice_sample_test";

        /// <summary>
        /// xUnit creates a new instance for each test, so the sample farm is loaded before every
        /// test.
        /// </summary>
        public ThirdPartyWrapperTests()
        {
            SampleFarm.Load();
        }

        [Fact]
        public void SearchFillsOneRowPerDocumentSharedWithTheUser()
        {
            // The table starts with one empty row, so the search fills that row first and asks the
            // factory lambda for a new row for each later result.
            DataTable table = new DataTable();
            foreach (string column in new[] { "USER", "USERNAME", "DOCNAME", "DOCURL", "OWNER" })
                table.Columns.Add(column);
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            ClientContext context = new ClientContext(OneDrive);

            // Two documents match, so the factory is called once and the table ends with two rows
            // (see 186). The sample user's login and display name are copied into every row.
            HelperOnline.ExecuteQuery(ref context, "SharedWithUsersOWSUser:SAMPLE\\bob", new[] { "Title", "Path" },
                r => { DataRow next = table.NewRow(); table.Rows.Add(next); return next; }, "SAMPLE\\bob", "Bob Baker", ref row);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "Plan.docx", "Budget.xlsx" }, new[] { table.Rows[0]["DOCNAME"], table.Rows[1]["DOCNAME"] });
            Assert.Equal(OneDrive + "/Documents/Plan.docx", table.Rows[0]["DOCURL"]);
            Assert.Equal("alice", table.Rows[0]["OWNER"]);
            Assert.Equal("Bob Baker", table.Rows[1]["USERNAME"]);
        }

        [Fact]
        public void HostedReportJobUploadsItsScopeAndEndsDoneWithTheAttachedResultTable()
        {
            var root = new Microsoft.SharePoint.SPSite(SampleFarm.Url);
            // The hosted site collection's config site (its cpconfig web) with the instructions and repository lists, as the online configuration makes them.
            Microsoft.SharePoint.SPWeb config = root.RootWeb.Webs.Add("cpconfig");
            Microsoft.SharePoint.SPList instructions = config.Lists[config.Lists.Add("ControlPoint Task Instructions", "", Microsoft.SharePoint.SPListTemplateType.GenericList)];
            foreach (string column in new[] { "TaskId", "Status", "JobContract", "ParameterList", "Scope" })
                instructions.Fields.Add(column, column == "TaskId" || column == "Status" ? Microsoft.SharePoint.SPFieldType.Text : Microsoft.SharePoint.SPFieldType.Note, false);
            Microsoft.SharePoint.SPList repository = config.Lists[config.Lists.Add("ControlPoint Repository", "", Microsoft.SharePoint.SPListTemplateType.GenericList)];
            foreach (string column in new[] { "TaskId", "TableName" })
                repository.Fields.Add(column, Microsoft.SharePoint.SPFieldType.Text, false);
            var site = new galsaRio.Logic.PTTreeNode(1, root.ID, "SITE", root.RootWeb.Title, root.Url, 0) { SITEGUID = root.ID };
            // A single site-level tree node is serialized into the scope XML that the upload
            // stores.
            string scope = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.SerializeSelection(new List<galsaRio.Logic.PTTreeNode> { site });
            // The task id joins a new Guid, a '$' and the job code.
            var job = new galsaRio.Logic.xcJobDataContract { sJobType = "Report", sJobScopeXml = scope, SiteId = root.ID, TaskID = Guid.NewGuid() + "$GetRecBin",
                sReportFormat = "DataSet", sJobCode = "GetRecBin", sUser = "SAMPLE\\spadmin" };
            // Registering the site as hosted and switching to client mode makes the job go through
            // the cloud upload path; both statics are reset in the finally block.
            Belvovan.SPAccessCore.SPAccessC.HostedSiteCollections[root.ID] = root.Url;
            Belvovan.SPAccessCore.SPAccessC.isClientOM = true;
            try
            {
                Belvovan.AdminBridge.Logic.CommonProcessing.CommonClient.UploadTaskIntoCloud(job);
                // The upload creates exactly one instruction item, holding the task id and the
                // scope unchanged.
                Microsoft.SharePoint.SPListItem instruction = Assert.Single(instructions.Items.Cast<Microsoft.SharePoint.SPListItem>());
                Assert.Equal(new object[] { job.TaskID, scope }, new[] { instruction["TaskId"], instruction["Scope"] });
                // The hosted side: its result table attached to a repository item, then its status.
                var result = new DataSet();
                result.Tables.Add("TraverseSet").Columns.Add("Title");
                result.Tables[0].Rows.Add("Order laptops");
                Microsoft.SharePoint.SPListItem stored = repository.AddItem();
                stored["TaskId"] = job.TaskID;
                stored["TableName"] = "TraverseSet";
                stored.Update();
                // The result travels as a binary-serialized DataSet attached to a repository item
                // whose TaskId and TableName match the job.
                stored.Attachments.AddNow("TraverseSet", Belvovan.Lib.ConfigSetMethods.GetBinaryFormatData(result));
                // The job's status ends up as "Done" (see 229), so the marker prefix is not part
                // of the status the job keeps.
                instruction["Status"] = "@@@@Done";
                instruction.Update();
                DataSet ds = null;
                // RunJob reads the finished status, fetches the attachment for the task and fills
                // `ds` with the result table.
                Belvovan.AdminBridge.Logic.CommonProcessing.CommonClient.RunJob(job, new galsaRio.Logic.ProgressMonitor(), ref ds);
                Assert.Equal("Done", job.sStatus);
                Assert.Equal(new[] { "Order laptops" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["Title"]));
            }
            finally
            {
                Belvovan.SPAccessCore.SPAccessC.isClientOM = false;
                Belvovan.SPAccessCore.SPAccessC.HostedSiteCollections.Remove(root.ID);
                // Deleting the config web removes both lists, so a later run can add them again.
                config.Delete();
            }
        }

        [Fact]
        public void ExternalUsersOfASiteAreItsGuests()
        {
            ClientContext context = new ClientContext(OneDrive);
            // Only the site's guest account is returned; member accounts are left out.
            List<string> external = HelperOnline.GetExternalUsersFromSite(ref context, OneDrive);

            Assert.Equal(new[] { "dave@partner.test" }, external);
            // A claims login carrying the "#ext#" marker counts as external even with an empty
            // list.
            Assert.True(HelperOnline.IsExternal("i:0#.f|membership|dave_partner.test#ext#@sample.onmicrosoft.com", new List<string>()));
            // A name that contains an address from the external list also counts as external.
            Assert.True(HelperOnline.IsExternal("Dave dave@partner.test", external));
            Assert.False(HelperOnline.IsExternal("SAMPLE\\bob", external));
        }

        [Fact]
        public void ReportPageHiddenFieldsAreRead()
        {
            // Only the digest input is marked hidden, yet all three values are found, so lookup
            // goes by the name attribute.
            string page = "<html><body><form><input type='hidden' name='__REQUESTDIGEST' value='0x1A,13 Dec 2026' />"
                + "<input name='__VIEWSTATE' value='dDwtMTA' /><input name='__EVENTVALIDATION' value='ev42' /></form></body></html>";
            string digest, viewState, validation;
            AuditLogOnline.GetReportPageAttributes(page, out digest, out viewState, out validation);
            Assert.Equal(new[] { "0x1A,13 Dec 2026", "dDwtMTA", "ev42" }, new[] { digest, viewState, validation });
            // A page without these inputs throws a NullReferenceException instead of returning
            // empty values.
            Assert.Throws<NullReferenceException>(() => AuditLogOnline.GetReportPageAttributes("<p/>", out digest, out viewState, out validation));
        }

        [Fact]
        public void AuditWorkbookRowsComeFromTheSecondSheetFromRowFour()
        {
            string folder = Path.Combine(Path.GetTempPath(), "audit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "audit.xlsx");
                using (ExcelPackage package = new ExcelPackage(new FileInfo(file)))
                {
                    package.Workbook.Worksheets.Add("Summary").Cells[1, 1].Value = "Audit report";
                    ExcelWorksheet log = package.Workbook.Worksheets.Add("Log");
                    // Row 3 holds a header and is skipped; data starts at row 4.
                    log.Cells[3, 1].Value = "Date";
                    for (int col = 1; col <= 12; col++)
                    {
                        log.Cells[4, col].Value = "a" + col;
                        log.Cells[5, col].Value = "b" + col;
                    }
                    // A numeric cell comes back as its text, "42" (see 291).
                    log.Cells[5, 2].Value = 42;
                    package.Save();
                }

                string[][] rows = AuditLogOnline.GetDataFromExcelFile(file, OneDrive, new TraceSwitch("AuditTest", ""));

                // Rows 4 and 5 give two arrays, indexed by column number: slot 0 stays null, and
                // slots 1 to 12 hold columns A to L.
                Assert.Equal(2, rows.Length);
                Assert.Null(rows[0][0]);
                Assert.Equal("a1", rows[0][1]);
                Assert.Equal("a12", rows[0][12]);
                Assert.Equal("42", rows[1][2]);

                string single = Path.Combine(folder, "single.xlsx");
                using (ExcelPackage package = new ExcelPackage(new FileInfo(single)))
                {
                    package.Workbook.Worksheets.Add("Only").Cells[5, 1].Value = "x";
                    package.Save();
                }
                // A workbook with no second sheet gives null instead of an empty array.
                Assert.Null(AuditLogOnline.GetDataFromExcelFile(single, OneDrive, new TraceSwitch("AuditTest", "")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ClientListItemIdsComeFromAQueryThatKeepsItsRecursiveAllScope()
        {
            ClientContext context = new ClientContext(SampleFarm.Url + "sites/team");
            var list = new Belvovan.SPAccessCore.ClientOM.CPListClient(context, context.Web.Lists.GetByTitle("Tasks"));
            var server = new Microsoft.SharePoint.SPSite(SampleFarm.Url + "sites/team").RootWeb.Lists["Tasks"];
            Belvovan.SPAccessCore.SPAccessC.isClientOM = true;
            try
            {
                // In client mode the query factory returns the client query type, so the cast
                // holds.
                var query = (Belvovan.SPAccessCore.ClientOM.CPQueryClient)Belvovan.SPAccessCore.SPAccessC.GetQuery();
                query.ViewAttributes = "Scope=\"RecursiveAll\"";
                query.ViewFields = "<FieldRef Name=\"ID\" />";
                // The view XML built from `ViewAttributes` keeps the Scope attribute on its View
                // element.
                Assert.Equal("RecursiveAll", (string)System.Xml.Linq.XElement.Parse(query.ViewXml).Attribute("Scope"));
                // The ids gathered through the client wrapper match the server list's item ids in
                // the same order.
                Assert.Equal(server.Items.Cast<Microsoft.SharePoint.SPListItem>().Select(i => i.ID), Belvovan.SPAccessCore.SPAccessC.GetListItemIds(list));
            }
            finally
            {
                Belvovan.SPAccessCore.SPAccessC.isClientOM = false;
            }
        }

        [Fact]
        public void ASiteGroupAssignedOnAClientWebComesBackAsAGroup()
        {
            ClientContext context = new ClientContext(SampleFarm.Url + "sites/team");
            RoleAssignmentCollection assignments = context.Web.RoleAssignments;
            // The role assignments are loaded and fetched before wrapping, because the member is
            // read from the loaded collection.
            context.Load(assignments);
            context.ExecuteQuery();
            var web = new Belvovan.SPAccessCore.ClientOM.CPWebClient(context, context.Web);

            // The site's first role assignment belongs to a site group, so the wrapper must give
            // back the group type and not a user.
            Belvovan.SPObjects.IxcPrincipal member = new Belvovan.SPAccessCore.ClientOM.CPRoleAssignmentClient(assignments.First(), web).Member;

            Assert.IsAssignableFrom<Belvovan.SPObjects.IxcCPGroup>(member);
            Assert.Equal("Team Site Owners", member.Name);
        }

        [Fact]
        public void ALibraryWithADocIconFieldGivesADataTableWithItsDocIconColumn()
        {
            // The field is added through the server API so that the client list has a DocIcon
            // field to copy into the table.
            new Microsoft.SharePoint.SPSite(SampleFarm.Url + "sites/team").RootWeb.Lists["Documents"].Fields.Add("DocIcon", Microsoft.SharePoint.SPFieldType.Text, false);
            ClientContext context = new ClientContext(SampleFarm.Url + "sites/team");
            var list = new Belvovan.SPAccessCore.ClientOM.CPListClient(context, context.Web.Lists.GetByTitle("Documents"));
            Belvovan.SPObjects.IxcCPListItemCollection items = list.GetItems(new Belvovan.SPAccessCore.ClientOM.CPQueryClient());

            DataTable table = list.GetDataTable(items);

            Assert.True(table.Columns.Contains("DocIcon"));
            // The table holds one row for each item the query returned.
            Assert.Equal(items.Count, table.Rows.Count);
        }

        [Fact]
        public void AClientListAndItemGrantAMemberOnlyTheRightsOfItsPermissionLevel()
        {
            ClientContext context = new ClientContext(SampleFarm.Url + "sites/team");
            // The user is resolved through the client web wrapper, and the rights checks below use
            // that user.
            Belvovan.SPObjects.IxcCPUser bob = new Belvovan.SPAccessCore.ClientOM.CPWebClient(context, context.Web).FindUser("SAMPLE\\bob");
            var list = new Belvovan.SPAccessCore.ClientOM.CPListClient(context, context.Web.Lists.GetByTitle("Tasks"));
            var item = new Belvovan.SPAccessCore.ClientOM.CPListItemClient(context, list.GetList().GetItemById(1), false, list);

            // The user's permission level allows viewing and editing items but not managing the
            // web or permissions, so the checks on the list and on the item follow that level.
            Assert.True(list.DoesUserHavePermissions(bob, Microsoft.SharePoint.SPBasePermissions.ViewListItems));
            Assert.False(list.DoesUserHavePermissions(bob, Microsoft.SharePoint.SPBasePermissions.ManageWeb));
            Assert.True(item.DoesUserHavePermissions(bob, Microsoft.SharePoint.SPBasePermissions.EditListItems));
            Assert.False(item.DoesUserHavePermissions(bob, Microsoft.SharePoint.SPBasePermissions.ManagePermissions));
        }

        [Fact]
        public void AServerItemIsFoundByItsListIdAndGivesItsFieldByName()
        {
            Microsoft.SharePoint.SPList tasks = new Microsoft.SharePoint.SPSite(SampleFarm.Url + "sites/team").RootWeb.Lists["Tasks"];
            int firstId = tasks.Items.Cast<Microsoft.SharePoint.SPListItem>().First().ID;

            // TryGetById returns the interface type, so the result is cast to the server item to
            // reach Title and GetField.
            var item = (Belvovan.SPAccessCore.CPListItem)new Belvovan.SPAccessCore.CPListItemCollection(tasks.Items).TryGetById(firstId);

            Assert.Equal("Plan offsite", item.Title);
            Assert.Equal("Title", item.GetField("Title").InternalName);
        }

        [Fact]
        public void ARoleAssignmentMadeForAServerUserHasThatUserAsMember()
        {
            Microsoft.SharePoint.SPWeb web = new Microsoft.SharePoint.SPSite(SampleFarm.Url + "sites/team").RootWeb;
            var bob = new Belvovan.SPAccessCore.CPUser(web.SiteUsers["SAMPLE\\bob"]);

            // A role assignment made from a user wrapper reports that user, with its display name,
            // as its member.
            Assert.Equal("Bob Baker", new Belvovan.SPAccessCore.CPRoleAssignment(bob).Member.Name);
        }

        [Fact]
        public void AServiceRowKeepsAPlainValueHoldingAHashWhole()
        {
            var row = new System.Xml.XmlDocument();
            // Attributes use the "ows_" prefix; the item indexer takes the field name without it.
            row.LoadXml("<row ows_Title=\"Issue #5\" ows_Author=\"12;#Jane\" />");
            var item = new Belvovan.SPAccessCore.Web_Services.CPListItemWS(row.DocumentElement);

            // A plain value that contains '#' but no ";#" separator stays whole.
            Assert.Equal("Issue #5", item["Title"]);
            // A lookup value "12;#" followed by a name gives only the text after the separator.
            Assert.Equal("Jane", item["Author"]);
        }
    }
}
