/*
 * Runs reports, a user action, the settings lookup and the licence stamp against the sample farm
 * that SampleFarm loads. Each report test builds a ReportManager for the farm administrator, then
 * checks the rows, columns or table names it returns. Calls that reach a SQL database are expected
 * to throw, either with a SqlException at the base or with the NoAdminDb message. Some tests first
 * change the farm through the SharePoint object model: they recycle an item, check out a file, add
 * a file or field, or change digest settings. Where the change would outlive the test, it is
 * undone in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Operations.Analysis;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The core jobs on the sample farm: a report, an action, the settings lookup and the licence gate.
    /// No SQL Server here: jobs that need a database end in the program's own error path.</summary>
    public class CoreKnotTests
    {
        /// <summary>
        /// The exact message expected when the admin connection string is absent. When the error is
        /// wrapped, tests compare it with GetBaseException().Message.
        /// </summary>
        private const string NoAdminDb = "No xcAdminConnectionString connection string";

        /// <summary>
        /// Loads the farm and sets the current directory so relative paths resolve from that source
        /// folder. It then opens the team site collection, and callers that only need the setup
        /// discard the result.
        /// </summary>
        private static SPSite Team()
        {
            SampleFarm.Load();
            Environment.CurrentDirectory = SampleFarm.SourceFile("009_xcAdmin/src");
            return new SPSite(SampleFarm.Url + "sites/team");
        }

        /// <summary>The report manager as the pages make it, for the farm administrator with nothing selected.</summary>
        private static ReportManager Reports()
        {
            // Each call builds a new manager with an empty selection.
            return new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin");
        }

        [Fact]
        public void SiteStorageReportWalksTheFarmsWebsUpToTheContentDatabase()
        {
            // The farm-scoped storage report goes through to a database call, so the only thing
            // checked is that the innermost exception is a SqlException.
            Team();
            Exception e = Assert.ThrowsAny<Exception>(() => Reports().GetSiteStorage(false, "", "FARM", DateTime.Today.ToShortDateString(), "", ""));
            Assert.IsType<SqlException>(e.GetBaseException());
        }

        [Fact]
        public void UserToGroupPermissionsFindNoGroupForTheUsersOwnFullControl()
        {
            SPSite team = Team();
            DataTable permissions = Reports().GetUserToGroupPermissions(team.ID.ToString(), "SITE", "", "", "SAMPLE\\carol", true, false);
            // Carol's one direct permission (Full Control on Projects) matches no group's.
            DataRow row = Assert.Single(permissions.Rows.Cast<DataRow>());
            // The login comes back lower-cased, and the mismatch count is converted with ToString
            // so it can be compared as the text "1".
            Assert.Equal(new object[] { "sample\\carol", "No Matching Groups Found", "1" }, new[] { row["USER"], row["GROUP"], row["USERPERMSNOMATCH"].ToString() });
        }

        [Fact]
        public void ListStorageReportGivesEachListOfTheSite()
        {
            SPSite team = Team();
            // The last argument is the culture name. The expected rows follow the sample farm's
            // lists and their item counts.
            DataSet lists = Reports().GetListsStorage(team.ID.ToString(), "SITE", "", "", "en-US");
            // One row a list, under its own web (the subweb's list included), with its item count.
            Assert.Equal(new[] { "Team Site(/sites/team) Documents 2", "Team Site(/sites/team) Announcements 1", "Team Site(/sites/team) Tasks 2", "....Projects Project Issues 1" },
                lists.Tables[0].Rows.Cast<DataRow>().Select(r => r["WEB"] + " " + r["LIST"] + " " + r["ItemCount"]));
        }

        [Fact]
        public void SiteScopedUserRightsReportGivesTheUsersGroupAndItsRole()
        {
            SPSite team = Team();
            bool hasErrors;
            // Errors met while building the report come back through the out flag rather than as
            // an exception.
            DataSet rights = Reports().GetUserRights("SAMPLE\\carol", false, "SITE", team.ID.ToString(), "", "", "", "",
                false, false, false, "ANY", false, false, false, "", "", false, "", "", "", "", false, out hasErrors, false);
            Assert.False(hasErrors);
            // The dataset holds three named tables in this order, even though only the rights
            // table is inspected.
            Assert.Equal(new[] { "xcUserRights", "xcADTable", "PermittedUsersDS" }, rights.Tables.Cast<DataTable>().Select(t => t.TableName));
            DataRow row = Assert.Single(rights.Tables["xcUserRights"].Rows.Cast<DataRow>());
            // The group id is read from the live site group, so the test does not depend on the id
            // the farm assigned. Contribute marks CONTRIBUTOR with "+" and leaves ADMINISTRATOR as
            // DBNull.
            Assert.Equal(new object[] { "sample\\carol", "Team Site Members", team.RootWeb.SiteGroups["Team Site Members"].ID.ToString(), "+", DBNull.Value },
                new[] { row["USER"], row["GROUP"], row["GROUPID"], row["CONTRIBUTOR"], row["ADMINISTRATOR"] });
        }

        [Fact]
        public void RecycleBinReportGivesARecycledItemWithWhoDeletedIt()
        {
            SPSite team = Team();
            // Recycling through the object model puts the task into the first-stage bin before the
            // report reads it.
            team.RootWeb.Lists["Tasks"].Items.Cast<SPListItem>().Single(i => i.Title == "Order laptops").Recycle();
            DataSet ds = Reports().GetRecBin("", team.ID.ToString(), "SITE", "");
            // Only rows with a Title count, and exactly one such row must be the recycled task.
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>().Where(r => r["Title"] != DBNull.Value));
            // DeletedBy is the running account's name because that account did the recycling, and
            // WEBGUID ties the item to the root web.
            Assert.Equal(new object[] { "FirstStageRecycleBin", "ListItem", "sites/team/Lists/Tasks", team.RootWeb.CurrentUser.Name, team.RootWeb.ID.ToString() },
                new[] { row["BIN"], row["ItemType"], row["Location"], row["DeletedBy"], row["WEBGUID"] });
        }

        [Fact]
        public void CheckedOutDocumentsReportGivesTheDocumentWithTheUserItIsCheckedOutTo()
        {
            SPSite team = Team();
            // The file is checked out to the current account, which is the user the report must
            // name.
            team.RootWeb.GetFile("Shared Documents/Budget.csv").CheckOut();
            // Unlike Reports(), this manager gets an explicit site node with AllChildren set and
            // the farm, web application and site ids filled in.
            var site = new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { AllChildren = true, FARMGUID = team.WebApplication.Farm.Id, SITEGUID = team.ID, WAPGUID = team.WebApplication.Id };
            DataSet ds = new ReportManager(new List<PTTreeNode> { site }, false, "", "SAMPLE\\spadmin").GetCheckedOutDocs(team.ID.ToString(), "SITE", "", "", "All", "None", "", "", "", "", "", "", false, "");
            // Table 1 holds the documents, and rows without a DOCNAME are skipped.
            DataRow row = Assert.Single(ds.Tables[1].Rows.Cast<DataRow>().Where(r => r["DOCNAME"] != DBNull.Value));
            // DOCNAME drops the extension, so Budget.csv is listed as Budget. The user names are
            // lower-cased on both sides before comparing.
            Assert.Equal(new object[] { "Budget", team.RootWeb.CurrentUser.LoginName.ToLower() }, new[] { row["DOCNAME"], row["USERNAME"].ToString().ToLower() });
        }

        /// <summary>A checked-out file whose name has no extension is listed under its whole name.</summary>
        [Fact]
        public void CheckedOutDocumentsReportGivesAFileWithoutAnExtensionUnderItsWholeName()
        {
            SPSite team = Team();
            // README has no dot, so removing an extension must leave the name whole.
            team.RootWeb.Lists["Documents"].RootFolder.Files.Add("README", Encoding.UTF8.GetBytes("Read me.")).CheckOut();
            var site = new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { AllChildren = true, FARMGUID = team.WebApplication.Farm.Id, SITEGUID = team.ID, WAPGUID = team.WebApplication.Id };
            DataSet ds = new ReportManager(new List<PTTreeNode> { site }, false, "", "SAMPLE\\spadmin").GetCheckedOutDocs(team.ID.ToString(), "SITE", "", "", "All", "None", "", "", "", "", "", "", false, "");
            Assert.Equal(new object[] { "README" }, ds.Tables[1].Rows.Cast<DataRow>().Where(r => r["DOCNAME"] != DBNull.Value).Select(r => r["DOCNAME"]));
        }

        /// <summary>The checked-out documents job given only its users reads them and no later entry.</summary>
        [Fact]
        public void CheckedOutDocumentsJobTakesAnAuxiliaryOfOnlyItsUsers()
        {
            // The single input DOM\Ann comes back lower-cased as dom\ann, in a list holding just
            // that entry.
            Assert.Equal(new List<string> { "dom\\ann" }, new CheckedOutDocOperation().ProcessAuxilliary(new[] { "DOM\\Ann" }));
        }

        [Fact]
        public void ModelGroupOfTheGroupManagerGivesTheOwnersGroupsDescriptionPermissionsAndUsers()
        {
            SPSite team = Team();
            SPGroup owners = team.RootWeb.SiteGroups["Team Site Owners"];
            // A GROUP node carries the group's id together with the farm, site and web ids, while
            // its own id is Guid.Empty.
            var node = new PTTreeNode(1, Guid.Empty, "GROUP", owners.Name, "", 0) { GroupId = owners.ID, FARMGUID = team.WebApplication.Farm.Id, SITEGUID = team.ID, WEBGUID = team.RootWeb.ID };
            var group = new GroupData();
            // Fills the given GroupData from the selected group node instead of returning a new
            // object.
            GroupMgmtSupport.GetNewModelGroupParams(new List<PTTreeNode> { node }, group);
            // UserNum is text and is compared with the live member count, so the expected value
            // follows whatever members the group holds.
            Assert.Equal(new[] { "Team Site Owners", "Full control of the team site.", "Full Control", owners.Users.Count.ToString() },
                new[] { group.GroupName, group.GroupDescription, group.PermissionInfo, group.UserNum });
        }

        [Fact]
        public void ComprehensiveUserRightsReportGivesTheUsersRightsOnEachList()
        {
            SPSite team = Team();
            bool hasErrors;
            // Same as the site-scoped rights call except for the fifth argument and one later flag
            // set to true, which brings LIST-level rows into the rights table.
            DataSet rights = Reports().GetUserRights("SAMPLE\\carol", false, "SITE", team.ID.ToString(), "@@@@", "", "", "",
                false, false, false, "ANY", false, false, true, "", "", false, "", "", "", "", false, out hasErrors, false);
            Assert.False(hasErrors);
            // Team site lists through the members group (Contribute), the Projects web's list through carol's own Full Control.
            Assert.Equal(new[] { "Documents|Team Site Members|+|", "Announcements|Team Site Members|+|", "Tasks|Team Site Members|+|", "Project Issues|||+" },
                rights.Tables["xcUserRights"].Select("LEVEL = 'LIST'").Select(r => r["LISTNAME"] + "|" + r["GROUP"] + "|" + r["CONTRIBUTOR"] + "|" + r["ADMINISTRATOR"]));
        }

        [Fact]
        public void UserAndGroupRightsReportSetsTheUsersOwnRightsBesideTheGroupsRights()
        {
            SPSite team = Team();
            // Takes the root web id as well as the site id. The rows checked below are those the
            // user holds directly, not through a group.
            DataSet rights = Reports().GetUserAndGroupRights("SAMPLE\\carol", false, "SITE", team.ID.ToString(), team.RootWeb.ID.ToString(), "", "", "",
                false, false, false, "ANY", false, false, false, "", "", false, "", "", "", true, true, false);
            // Carol's own Full Control on the Projects web and its list; her group rights stand in the groups' table.
            Assert.Equal(new[] { "....Projects|WEB||+", "....Projects|LIST|Project Issues|+" },
                rights.Tables["xcUserRights"].Rows.Cast<DataRow>().Select(r => r["WEB"] + "|" + r["LEVEL"] + "|" + r["LISTNAME"] + "|" + r["ADMINISTRATOR"]));
            // Group names repeat across rows, so they are made distinct and sorted before
            // comparing.
            Assert.Equal(new[] { "Team Site Members", "Team Site Owners" }, rights.Tables["xcGroupRights"].Rows.Cast<DataRow>().Select(r => (string)r["GROUP"]).Distinct().OrderBy(n => n));
        }

        [Fact]
        public void SiteCollectionSummaryNamesTheOwnerAsPrimaryAdministrator()
        {
            SPSite team = Team();
            // The expected ADMINS value is the AdminPrimary resource text, a space, then the
            // owner's login, which labels the owner as primary administrator.
            DataSet summary = Reports().GetSiteCollectionSummary("en-US", team.ID.ToString(), "SITE", "", false, false, false, 0, "", "", "");
            DataRow row = Assert.Single(summary.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { team.Url, "SAMPLE\\alice", Belvovan.CommonCore.xcAdminResources.AdminPrimary + " SAMPLE\\alice" }, new[] { row["SITEURL"], row["OWNER"], row["ADMINS"] });
        }

        [Fact]
        public void ActivityAlertAndWebPartReportsGiveTheirColumnsAndReachTheContentDatabaseForChangesAndFiles()
        {
            SPSite team = Team();
            // The dates are short date strings in the current culture and cover the thirty days up
            // to today.
            string site = team.ID.ToString(), from = DateTime.Today.AddDays(-30).ToShortDateString(), to = DateTime.Today.ToShortDateString();
            bool hasErrors;
            // No blog, analytics, alert or web part on the sample farm: empty tables with the columns the reports filter on.
            foreach (var r in new[] { Tuple.Create(Reports().GetActivityByPost("SITE", site, "", "", "", out hasErrors, "", from, to), "POSTURL"),
                Tuple.Create(Reports().GetActivityByProfile("SITE", site, "", "", "", from, to, "Department", out hasErrors), "PROPERTYNAME"),
                Tuple.Create(Reports().GetSPAlerts(site, "SITE", "", "", "", "", "", "", "", "", "", ""), "AlertID"),
                Tuple.Create(Reports().GetWebParts(false, false, false, site, "SITE", "", "", ""), "Name") })
            {
                // With nothing to report, each first table is empty but still defines the column
                // named in Item2. That name is passed as the message, so a failure shows which
                // report lacks it.
                Assert.Empty(r.Item1.Tables[0].Rows);
                Assert.True(r.Item1.Tables[0].Columns.Contains(r.Item2), r.Item2);
            }
            // Hits, change log and files read the content database, so each call ends with a
            // SqlException at the base.
            Assert.IsType<SqlException>(Assert.ThrowsAny<Exception>(() => Reports().GetSiteHits(false, site, "SITE", from, to, "", "")).GetBaseException());
            Assert.IsType<SqlException>(Assert.ThrowsAny<Exception>(() => Reports().GetChangeLog(site, "SITE", from, to, "", "", "")).GetBaseException());
            Assert.IsType<SqlException>(Assert.ThrowsAny<Exception>(() => Reports().GetFiles(site, team.RootWeb.ID.ToString(), "SITE", "", "100")).GetBaseException());
        }

        [Fact]
        public void UserDocumentsReportGivesTheDocumentsTheUserCreatedOrChanged()
        {
            SPSite team = Team();
            // Inside a request for the site, with the current user set, the upload and the item
            // update are done as the sample user the report later looks for.
            using (SampleFarm.Request(team.Url))
            {
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\carol"), new string[0]);
                SPList docs = team.RootWeb.Lists["Documents"];
                // The third argument true overwrites any file of that name, and the sample user
                // becomes its creator.
                docs.RootFolder.Files.Add("Minutes.txt", Encoding.UTF8.GetBytes("Minutes."), true);
                SPListItem welcome = docs.Items.Cast<SPListItem>().First(i => i.Name == "Welcome.txt");
                welcome["Title"] = "Welcome";
                // Changing an existing file's Title makes the sample user its last editor without
                // making them its creator.
                welcome.Update();
            }
            DataSet docsOfCarol = Reports().GetUserDocuments("SAMPLE\\carol", "SITE", team.ID.ToString(), "", "", "", "", "");
            // The created section first, then the changed one; the farm's own files were created by the farm account.
            Assert.Equal(new[] { "Minutes.txt||Documents", "|Welcome.txt|Documents", "|Minutes.txt|Documents" },
                docsOfCarol.Tables[0].Rows.Cast<DataRow>().Select(r => r["CREATEDDOCNAME"] + "|" + r["MODIFIEDDOCNAME"] + "|" + r["LISTNAME"]));
        }

        /// <summary>A document checked out in the root web of the root site collection, whose path is "/", keeps the slashes of its URLs.</summary>
        [Fact]
        public void UserDocumentsReportGivesTheUrlOfADocumentCheckedOutInTheRootWeb()
        {
            Team();
            SPSite root = new SPSite(SampleFarm.Url);
            using (SampleFarm.Request(root.Url))
            {
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\carol"), new string[0]);
                // The library goes into the root web of the root site collection, whose
                // server-relative path is "/", so joining URLs there is the case under test.
                SPList docs = root.RootWeb.Lists[root.RootWeb.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)];
                docs.RootFolder.Files.Add("Minutes.txt", Encoding.UTF8.GetBytes("Minutes."), true).CheckOut();
            }
            DataSet docsOfCarol = Reports().GetUserDocuments("SAMPLE\\carol", "SITE", root.ID.ToString(), "", "", "", "", "");
            // Checked-out rows are told apart by a CHECKEDOUTTODOCNAME starting with "### ".
            DataRow row = Assert.Single(docsOfCarol.Tables[0].Rows.Cast<DataRow>().Where(r => r["CHECKEDOUTTODOCNAME"].ToString().StartsWith("### ")));
            // DOCURL is the web URL plus /Documents/Minutes.txt, and URL is the same path with no
            // leading slash.
            Assert.Equal(new object[] { root.RootWeb.Url + "/Documents/Minutes.txt", "Documents/Minutes.txt" }, new[] { row["DOCURL"], row["URL"] });
        }

        [Fact]
        public void UserGroupsReportGivesTheUsersSharePointGroups()
        {
            SPSite team = Team();
            DataRow row = Assert.Single(Reports().GetUserGroups("SAMPLE\\carol", "SITE", team.ID.ToString(), "", "", "", "", "").Tables[0].Rows.Cast<DataRow>());
            // SHOWSP comes back as a value whose text is "1", alongside the login as given.
            Assert.Equal(new object[] { "SAMPLE\\carol", "Team Site Members", "1" }, new[] { row["USER"], row["SPGROUP"], row["SHOWSP"] });
        }

        [Fact]
        public void UserWorkflowReportGivesItsColumnsWithoutWorkflowsOrTasksOfTheUser()
        {
            SPSite team = Team();
            DataTable workflowReport = Reports().GetUserWorkflowAndTasks("SAMPLE\\carol", "SITE", team.ID.ToString(), "", "", "", "", "").Tables[0];
            // No workflow runs on the team site and no task is assigned to carol.
            Assert.Empty(workflowReport.Rows);
            // No rows come back, so only the columns can be checked.
            Assert.True(new[] { "CREATEDWORKFLOW", "TASKSTATUS", "LISTNAME", "LISTGUID" }.All(workflowReport.Columns.Contains));
        }

        [Fact]
        public void AddingAUserToAGroupChangesItOnlyWithoutATaskIdAndEndsOnTheTaskLog()
        {
            SPSite team = Team();
            SPGroup owners = team.RootWeb.SiteGroups["Team Site Owners"];
            PTTreeNode node = new PTTreeNode(1, team.RootWeb.ID, "GROUP", owners.Name, team.Url, 0)
            {
                SITEGUID = team.ID, WEBGUID = team.RootWeb.ID, WAPGUID = team.WebApplication.Id, GroupId = owners.ID
            };
            // The group is named both by the selection node and by the groups map keyed on the
            // root web id. usersfrom and usersto each hold the user being added.
            UsrMgrData data = new UsrMgrData { selection = new List<PTTreeNode> { node }, TaskName = "AddUser2Group", InWildcardSource = "SAMPLE\\carol", sScheduledCurrentUser = "SAMPLE\\spadmin" };
            data.groups[team.RootWeb.ID] = new List<int> { owners.ID };
            data.webguids.Add(team.RootWeb.ID);
            data.usersfrom.Add("SAMPLE\\carol");
            data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\carol" });

            // With a task id the action fails on the admin database before touching the group, so
            // the owners group still holds only its original member.
            Exception e = Assert.ThrowsAny<Exception>(() => new ActionManager().ManageUsers("AddUser2Group", "T-1", "SAMPLE\\carol", team.ID.ToString(), "SITE", "SAMPLE\\spadmin", data));
            Assert.Equal(NoAdminDb, e.Message);
            Assert.Equal(new[] { "SAMPLE\\alice" }, owners.Users.Cast<SPUser>().Select(u => u.LoginName));

            // Without a task id the traversal runs: carol joins the group, then writing the task detail aborts the action.
            e = Assert.ThrowsAny<Exception>(() => new ActionManager().ManageUsers("AddUser2Group", "", "SAMPLE\\carol", team.ID.ToString(), "SITE", "SAMPLE\\spadmin", data));
            // This time the error is wrapped, so the message is read from the base exception.
            Assert.Equal(NoAdminDb, e.GetBaseException().Message);
            // The user was added before the failure, and the membership change is not rolled back.
            Assert.Equal(new[] { "SAMPLE\\alice", "SAMPLE\\carol" }, owners.Users.Cast<SPUser>().Select(u => u.LoginName));
        }

        [Fact]
        public void SettingsComeFromTheCachedSettingsListOnlyDuringARequest()
        {
            Team();
            // Before any cache entry exists and outside a request, the setting reads as false.
            Assert.False(SNames.IsTrue("RestrictContent"));
            // Keys are stored upper-case and the value has a trailing space, yet the mixed-case
            // lookup below still reads it as true.
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "RESTRICTCONTENT", "True " }, { "DISCOVERYTHREADS", "4" } });
            try
            {
                using (SampleFarm.Request(SampleFarm.Url + "default.aspx"))
                {
                    Assert.True(SNames.IsTrue("RestrictContent"));
                    Assert.True(SNames.IsThisSetting("DiscoveryThreads", "4"));
                    // The stored value 4 is not a true value, so IsTrueOrDefault gives false.
                    Assert.False(SNames.IsTrueOrDefault("DiscoveryThreads"));
                }
                // Once the request ends, the cached settings are ignored again and the same lookup
                // is false.
                Assert.False(SNames.IsTrue("RestrictContent"));
            }
            finally
            {
                // The cache is process-wide, so the entry is removed even when an assertion fails.
                HttpRuntime.Cache.Remove("ControlPointSettings");
            }
        }

        [Fact]
        public void LicenceStampIsRefusedWithoutTheAdminDatabase()
        {
            Team();
            // The version comes from the program's own current-version lookup. The stamp is
            // refused because the admin database is unreachable.
            Exception e = Assert.ThrowsAny<Exception>(() => CPLicenseActivator.GetStamp("", CoreCommon.GetCPCurrentVersion(false), true));
            Assert.Equal(NoAdminDb, e.Message);
        }

        [Fact]
        public void TaxonomyValuesWrittenFromTextLeaveTheLookupIdToTheField()
        {
            SPSite team = Team();
            SPList list = team.RootWeb.Lists["Announcements"];
            // A multi-value taxonomy field exists on the list only for this test and is deleted in
            // finally.
            var tf = new TaxonomyField(list.Fields, "Colour") { AllowMultipleValues = true };
            list.Fields.Add(tf);
            try
            {
                SPListItem item = list.Items[0];
                // The text is a label, a pipe and a term id, and a fresh Guid is used as the id.
                new Belvovan.SPAccessCore.CPTaxonomyField(tf).SetFieldValueByValueCollection(new Belvovan.SPAccessCore.CPListItem(item), "Blue|" + Guid.NewGuid());
                var stored = (TaxonomyFieldValueCollection)item["Colour"];
                // WssId -1 means the writer assigned no lookup id and left it for the field to
                // resolve.
                Assert.Equal(-1, Assert.Single(stored).WssId);
            }
            finally { list.Fields.Delete("Colour"); }
        }

        [Fact]
        public void ListItemsAreFoundByTheirIdNotTheirPosition()
        {
            SPSite team = Team();
            var tasks = new Belvovan.SPAccessCore.CPList(team.RootWeb.Lists["Tasks"]).GetItems(new Belvovan.SPAccessCore.CPQuery());
            // Id 1 finds the item with that id, and an id with no item gives null rather than
            // throwing.
            Assert.Equal("Plan offsite", tasks.TryGetById(1).Title);
            Assert.Null(tasks.TryGetById(99));
        }

        [Fact]
        public void ListPropertiesReportGivesTheLibrarysDocumentTemplate()
        {
            SPSite team = Team();
            ((SPDocumentLibrary)team.RootWeb.Lists["Documents"]).DocumentTemplateUrl = "Documents/Forms/template.dotx";
            var site = new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 1) { FARMGUID = team.WebApplication.Farm.Id, WAPGUID = team.WebApplication.Id, SITEGUID = team.ID };
            DataSet ds = new ReportManager(new List<PTTreeNode> { site }, false, "", "SAMPLE\\spadmin").GetListPropertiesReport("", "", "All", false, "", "", false, "");
            // The library's own row is the one with an empty COLUMN_NAME, which keeps per-column
            // rows out.
            DataRow docs = ds.Tables[0].Rows.Cast<DataRow>().Single(r => r["NAME"].ToString() == "Documents" && r["COLUMN_NAME"].ToString() == "");
            // Only the file name of the template URL is reported, so Documents/Forms/template.dotx
            // becomes template.dotx.
            Assert.Equal("template.dotx", docs["TEMPLATE_URL"]);
        }

        [Fact]
        public void ContentTypesReportListsEachTaskOnceWithItsCount()
        {
            SPSite team = Team();
            // The task list's one content type is Task, child of Item, as on a real farm.
            SPList list = team.RootWeb.Lists["Tasks"];
            // The first content type is deleted and replaced by one named Task whose parent is
            // Item, in the List Content Types group.
            list.ContentTypes.Delete(list.ContentTypes[0].Id);
            list.ContentTypes.Add(new SPContentType(new SPContentType(null, null, "Item"), list.ContentTypes, "Task") { Group = "List Content Types" });
            DataSet ds = Reports().GetContentTypes(team.ID.ToString(), "SITE", "", "", false, false, true, true, false, "");
            var tasks = ds.Tables[0].Rows.Cast<DataRow>().Where(r => r["LISTNAME"].ToString() == "Tasks" && r["ITEMTITLE"].ToString() != "").ToList();
            // Each task item appears once, and both rows carry the list's total of 2.
            Assert.Equal(new[] { "Plan offsite|2", "Order laptops|2" }, tasks.Select(r => r["ITEMTITLE"] + "|" + r["ITEMCOUNT"]));
        }

        [Fact]
        public void AlertFilterForAnItemLastEditedByAUserComparesOnlyThatUser()
        {
            // Alerts_2: the item was edited by the user and is now edited by someone else.
            XElement query = XElement.Parse(SPAlertsCommon.CreateCamlFilterString("SAMPLE\\carol", "Alerts_2"));
            // The first Eq under And holds the given login, so that is the only user the filter
            // compares.
            Assert.Equal("SAMPLE\\carol", query.Element("And").Element("Eq").Value);
        }

        [Fact]
        public void WebApplicationDigestIsTurnedOffThroughItsWrapper()
        {
            SPSite team = Team();
            try
            {
                // The call returns true and turns the form digest off. The finally block turns it
                // back on so other tests see the default.
                Assert.True(Details1.DisableWebAppDigest(Belvovan.SPAccessCore.CPWapClassic.GetInstance(team), false));
                Assert.False(team.WebApplication.FormDigestSettings.Enabled);
            }
            finally { team.WebApplication.FormDigestSettings.Enabled = true; }
        }

        /// <summary>Disabling an account in a directory that cannot be reached leaves it active, so the caller is told.</summary>
        [Fact]
        public void DisablingAnAccountInAnUnreachableDirectoryFails()
        {
            Team();
            // Any exception is accepted here, since the test only requires that the failure
            // reaches the caller.
            Assert.ThrowsAny<Exception>(() => Belvovan.Core.Logic.ActDirGroupUserSupport.DisableADUser("localhost\\carol"));
        }
    }
}
