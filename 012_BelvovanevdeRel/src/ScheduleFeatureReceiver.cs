namespace Belvovan.evdeRel
{
    using System;
    using TalvoNex.SharePoint;
    using TalvoNex.SharePoint.Diagnostics;
    using Microsoft.SharePoint;
    using System.Security.Principal;


    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    internal class ScheduleFeatureReceiver : ScheduleFeatureReceiverBase
    {

        /// <summary>
        /// Each override only wraps the matching base step. The base does the scheduling work, and
        /// this class adds logging under "BelvovanLog" plus a step-specific message.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Runs the shared scheduling setup. Any exception is logged first, so it is
                // recorded even if the caller's handling of the rethrow loses detail.
                base.FeatureInstalled(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                // Rethrowing after logging makes SharePoint treat the install as failed; the
                // original exception is kept as InnerException so its stack trace survives in the
                // wrapper.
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
                Logging.LogException("BelvovanLog", ex);
                throw new Exception("BelvovanDiscoveryFeature-Uninstall: failed", ex);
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
                Logging.LogException("BelvovanLog", ex);
                throw new Exception("BelvovanDiscoveryFeature-Activation: failed", ex);
            }
        }
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                // A failure here propagates, so the deactivation is reported as failed.
                base.FeatureDeactivating(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                throw new Exception("BelvovanDiscoveryFeature-DeActivation: failed", ex);
            }
        }

    }
}
