/*
 * Installs the CPAutoApproveRequests feature on the sample farm's site, associates its workflow
 * template with the Site Creation Requests list and starts it on the first request. Results are
 * read back as the RequestStatus of every item in list order, so the expected arrays rely on the
 * three sample items starting as Requested, Completed and Requested. The second test removes the
 * farm property ControlPointWebAppURL before starting, showing that the workflow still completes
 * yet leaves every status as it was.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>036_CPAutoApproveRequests: the workflow, started on a request, approves the waiting
    /// requests of the ControlPoint site; without the farm's web application URL it changes nothing.</summary>
    public class CPAutoApproveRequestsTests
    {
        private static SPWorkflow RunOnFirstRequest(SPSite site)
        {
            // The definition is added from its source Feature.xml and activated on the site, so
            // the workflow template can then be found by name.
            SPFeatureDefinition feature = SPFarm.Local.FeatureDefinitions.Add(SampleFarm.SourceFile("036_CPAutoApproveRequests/src/CPAutoApproveRequests/Feature.xml"), Guid.Empty, false);
            site.Features.Add(feature.Id);
            SPWeb web = site.RootWeb;
            SPList requests = web.Lists["Site Creation Requests"];
            SPWorkflowAssociation association = requests.WorkflowAssociations.Add(SPWorkflowAssociation.CreateListAssociation(
                web.WorkflowTemplates.GetTemplateByName("CPAutoApproveRequests", CultureInfo.InvariantCulture), "Auto approve", web.Lists["Tasks"], web.Lists["Workflow History"]));
            // The workflow is started on item 1 only, with empty association data.
            return site.WorkflowManager.StartWorkflow(requests.GetItemById(1), association, "");
        }

        private static string[] Statuses(SPSite site)
        {
            return site.RootWeb.Lists["Site Creation Requests"].Items.Cast<SPListItem>().Select(i => (string)i["RequestStatus"]).ToArray();
        }

        [Fact]
        public void WorkflowApprovesTheRequestedItems()
        {
            SampleFarm.Load();
            SPSite site = new SPSite(SampleFarm.Url);

            SPWorkflow workflow = RunOnFirstRequest(site);

            Assert.Equal(SPWorkflowState.Completed, workflow.InternalState);
            // Item 3 is approved too even though the workflow ran on item 1, and the Completed
            // item is left untouched.
            Assert.Equal(new[] { "Approved", "Completed", "Approved" }, Statuses(site));
            SPListItem history = site.RootWeb.Lists["Workflow History"].Items[0];
            // The first history entry records the status change as a comment event.
            Assert.Equal("Changing RequestStatus from 'Requested' to 'Approved'", history["Description"]);
            Assert.Equal((int)SPWorkflowHistoryEventType.WorkflowComment, history["Event"]);
        }

        [Fact]
        public void WithoutTheWebApplicationUrlNothingIsApproved()
        {
            SampleFarm.Load().Properties.Remove("ControlPointWebAppURL");
            SPSite site = new SPSite(SampleFarm.Url);

            SPWorkflow workflow = RunOnFirstRequest(site);

            Assert.Equal(SPWorkflowState.Completed, workflow.InternalState);
            Assert.Equal(new[] { "Requested", "Completed", "Requested" }, Statuses(site));
        }
    }
}
