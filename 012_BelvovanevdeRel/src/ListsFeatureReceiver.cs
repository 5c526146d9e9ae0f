/*
 * Hooks the list feature's install, uninstall, activation and deactivation events and hands each
 * to the matching ListsFeatureReceiverBase handler with the unchanged properties. All the real
 * work therefore happens in the base class, and this class only adds the failure handling.
 */
using System;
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
    /// Wraps each base handler so a failure is logged to the Belvovan log and rethrown with a
    /// message naming the lifecycle stage, keeping the original exception as the inner exception.
    /// </summary>
    class ListsFeatureReceiver : ListsFeatureReceiverBase
    {
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                base.FeatureInstalled(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException (
                                            "BelvovanLog",
                                            ex
                                        );
                throw new Exception("BelvovanDiscoveryFeature-Install: failed", ex);
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            try
            {
                base.FeatureUninstalling(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException
                                        (
                                            "BelvovanLog",
                                            ex
                                        );
                // This message and the one thrown on deactivation say DeActivation, while
                // DiscoveryFeatureReceiver writes Deactivation for its deactivation. Text searches
                // of the log should ignore case.
                throw new Exception("BelvovanDiscoveryFeature-Unintall: failed", ex);
            }
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {

            try
            {
                base.FeatureActivated(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException(
                                        "BelvovanLog",
                                        ex
                                    );
                // This activation message is identical to the one DiscoveryFeatureReceiver throws.
                // The inner exception's stack trace is what tells the two receivers apart in the
                // log.
                throw new Exception("BelvovanDiscoveryFeature-Activation: failed", ex);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                base.FeatureDeactivating(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException
                                        (
                                            "BelvovanLog",
                                            ex
                                        );
                throw new Exception("BelvovanDiscoveryFeature-DeActivation: failed", ex);
            }
        }

    }
}
