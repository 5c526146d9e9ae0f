/*
 * Feature receiver class with a fixed GUID that overrides no feature events. Activating or
 * deactivating the feature runs only the base SPFeatureReceiver behaviour.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;


namespace Brabefen.SharePoint.Telerik.ReportViewer45.Features.AddTelerikReportViewer45Entries
{
    [Guid("fe058c05-d285-4923-8c38-e1c2c25e73f6")]
    public class AddTelerikReportViewerEntriesEventReceiver : SPFeatureReceiver
    {
        public AddTelerikReportViewerEntriesEventReceiver()
        {
        }
    }
}
