/*
 * Loads the sample farm, registers each feature manifest as a farm feature definition and
 * activates it on the ControlPoint web application. The test passes when the feature's parent is
 * that same web application and it has recorded no web.config modification.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>005, 006, 013: their web-application features activate on the sample farm; the receivers
    /// override nothing, so no web.config modification is recorded.</summary>
    public class SharePointFeatureTests
    {
        [Theory]
        [InlineData("005_BrabefenSharePointTelerikReportV/src/Features/AddTelerikReportViewer45Entries/Feature.xml")]
        [InlineData("006_Brabefen/src/SharePoint/Telerik/Web/UI/Features/AddTelerikWebUIEntries/Feature.xml")]
        [InlineData("013_Belvovan/src/SharePoint/MSReportViewer/Features/AddMSReportViewerEntries/Feature.xml")]
        public void FeatureActivatesOnTheWebApplication(string manifest)
        {
            SPFarm farm = SampleFarm.Load();
            // The definition is added with an empty solution id and without forcing.
            SPFeatureDefinition definition = farm.FeatureDefinitions.Add(SampleFarm.SourceFile(manifest), System.Guid.Empty, false);
            SPWebApplication webApp = SPWebService.ContentService.WebApplications["ControlPoint"];

            SPFeature feature = webApp.Features.Add(definition.Id);

            Assert.Same(webApp, feature.Parent);
            // An empty list shows that activation added no web.config entries.
            Assert.Empty(webApp.WebConfigModifications);
        }
    }
}
