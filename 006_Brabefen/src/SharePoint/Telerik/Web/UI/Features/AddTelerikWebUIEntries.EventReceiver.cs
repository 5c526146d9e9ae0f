using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Brabefen.SharePoint.Telerik.Web.UI;


namespace Brabefen.SharePoint.Telerik.Web.UI.Features
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("ef940b77-878e-4976-8537-4184cb5c7984")]
    public class AddTelerikWebUIEntriesEventReceiver : SPFeatureReceiver
    {
    }
}
