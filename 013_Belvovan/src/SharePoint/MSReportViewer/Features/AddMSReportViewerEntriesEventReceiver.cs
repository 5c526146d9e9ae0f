using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


using System.Runtime.InteropServices;

using System.Security.Permissions;
using Microsoft.SharePoint.Utilities;

using Belvovan.SharePoint.MSReportViewer;

namespace Belvovan.SharePoint.MSReportViewer.Features
{
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("3766b6d7-3ea1-4d21-8d61-02559f79614d")]
    public class AddMSReportViewerEntriesEventReceiver : SPFeatureReceiver
    {
    }
}
