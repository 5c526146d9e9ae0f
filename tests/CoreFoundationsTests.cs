/*
 * Checks that user-management job data keeps its users, role, permission, flags and per-site
 * groups through XML serialization and the manual reader. It also checks that validation reports
 * missing sites and oversized month counts, and that the collection settings accept a null
 * retention and a wizard-step sync.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using galsaRio.Logic;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>029_galsaRio: a saved user-management job goes out as XML and comes back through the manual reader.</summary>
    public class CoreFoundationsTests
    {
        [Fact]
        public void UserManagementJobRoundTripsThroughItsSavedXml()
        {
            // Groups are stored only under site. GetGroups returns the stored list when its third
            // argument is true, and null when it is false, because nothing was ever stored under
            // web.
            Guid web = Guid.NewGuid(), site = Guid.NewGuid();
            var data = new UsrMgrData { role = CPRoleType.Administrator, sPermission = "Full Control", TaskName = "AddUser", blnRun = true, blnReplicate = false };
            data.usersfrom.Add("CONTOSO\\ann");
            data.groups.Add(site, new List<int> { 3, 5 });

            var doc = new XmlDocument();
            // The serialized text is loaded into an XmlDocument first because the manual reader
            // takes a loaded document, not a string.
            doc.LoadXml(CoreCommon.SerializeObjectToXML(data, typeof(UsrMgrData)));
            var back = CoreCommon.DeserializeXMLManually<UsrMgrData>(doc);

            Assert.Equal(new[] { "CONTOSO\\ann" }, back.usersfrom);
            Assert.Equal(CPRoleType.Administrator, back.role);
            Assert.Equal("Full Control", back.sPermission);
            Assert.Equal(new List<int> { 3, 5 }, back.GetGroups(web, site, true));
            Assert.Null(back.GetGroups(web, site, false));
            Assert.True(back.blnRun);
            Assert.False(back.blnReplicate);
        }

        [Fact]
        public void GroupTaskWithGroupsPassesTheSiteCheck()
        {
            var data = new UsrMgrData { TaskName = "DeleteGroup" };
            data.groups.Add(Guid.NewGuid(), new List<int> { 3 });

            // Both checks use the same task name. One entry in groups is enough to keep NoSites
            // out, and an empty groups map brings it back.
            Assert.DoesNotContain(Belvovan.CommonCore.xcAdminResources.NoSites, data.Validate());
            Assert.Contains(Belvovan.CommonCore.xcAdminResources.NoSites, new UsrMgrData { TaskName = "DeleteGroup" }.Validate());
        }

        [Fact]
        public void UnsetAuditRetentionClearsTheRetention()
        {
            var data = new CollectionData { TrimRetention = 5 };

            // A null under the TrimRetention key clears the property rather than being skipped, so
            // the earlier 5 becomes null.
            data.SetValueOnSPAuditLogTrimmingSetting(new Dictionary<string, object> { { "TrimRetention", null } });

            Assert.Null(data.TrimRetention);
        }

        [Fact]
        public void WizardSyncKeepsTheChosenAuditChange()
        {
            var data = new CollectionData { rbEnableAuditChecked = true, AuditMaskValues = new List<int> { 1 } };

            // With SetAudit among the step names, the checked radio and the mask list {1} turn
            // into setAudit true and AuditFlags 1.
            data.DynamicDataContractSync(new List<string> { "SetCollection", "SetAudit" });

            Assert.True(data.setAudit);
            Assert.Equal(1, data.AuditFlags);
        }

        [Fact]
        public void StorageMaintenanceRejectsOnlyOversizedMonthsAsTooBig()
        {
            // int.MaxValue months raises the too-big message and -1 does not, so this message
            // depends on size alone.
            Assert.Contains(Belvovan.CommonCore.xcAdminResources.NumOfMonthsTooBig, new StorageMaintenanceData(Guid.NewGuid(), int.MaxValue).Validate());
            Assert.DoesNotContain(Belvovan.CommonCore.xcAdminResources.NumOfMonthsTooBig, new StorageMaintenanceData(Guid.NewGuid(), -1).Validate());
        }
    }
}
