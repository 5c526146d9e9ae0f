/*
 * Overrides the four feature lifecycle events of AADFeatureReceiverBase. Each override passes the
 * same properties straight to the matching base handler and does nothing else.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using TalvoNex.SharePoint.Diagnostics;
using Belvovan.CPCommon;
using System.EnterpriseServices.Internal;
using System.Xml.XPath;

namespace Belvovan.evdeRel
{
    /// <summary>
    /// There is no try block, so any exception from a base handler propagates unchanged, without
    /// the logging or wrapping that DiscoveryFeatureReceiver and ListsFeatureReceiver add.
    /// </summary>
    class AADFeatureReceiver : AADFeatureReceiverBase
    {
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            base.FeatureInstalled(properties);
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            base.FeatureUninstalling(properties);
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            
            base.FeatureActivated(properties);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            base.FeatureDeactivating(properties);
        }

    }
}
