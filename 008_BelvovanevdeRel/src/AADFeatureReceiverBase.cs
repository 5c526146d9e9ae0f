using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.CPCommon;
using TalvoNex.SharePoint.Diagnostics;

namespace Belvovan.evdeRel
{
    /// <summary>
    /// Feature receiver that keeps exactly one daily anomalous-activity job on the parent web
    /// application, recreating it on activation and removing it on deactivation.
    /// </summary>
    public class AADFeatureReceiverBase : SPFeatureReceiver
    {
        /// <summary>
        /// Matched by exact, case-sensitive name when deleting, so renaming this leaves jobs
        /// created under the old name in place.
        /// </summary>
        private const string AAD_JOB_NAME = "ControlPointAnomalousActivityJob";

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // The feature is expected to be scoped to a web application; any other parent
                // leaves this null and the catch below reports the failure.
                var spParent = properties.Feature.Parent as SPWebApplication;
                // Using the BelvovanLog instead or Core's ControlPointLog here for Install/Repair messages simply because we
                // are invoking the feature from ControlPointSetup at that point and ControlPointLog has not been initialized
                // within the timer job or event receiver at that time.
                Logging.SetLogLocation(spParent);

                // Remove exising job
                foreach (SPJobDefinition aadJob in spParent.JobDefinitions)
                {
                    // Old jobs are deleted before one is added, so activating again never leaves
                    // two jobs with this name.
                    if (aadJob.Name == AAD_JOB_NAME)
                        aadJob.Delete();
                }

                // Add new job
                if (CPFeatureCommon.IsBelvovanWAP(spParent))
                {
                    // The job is created only on web applications that CPFeatureCommon identifies;
                    // other web applications end up with no job at all.
                    var job = new AADJob(AAD_JOB_NAME, spParent);
                    // Runs once a day, starting at some point between 05:00 and 06:00, which is
                    // two hours after the discovery job's window.
                    job.Schedule = new SPDailySchedule
                    {
                        BeginHour = 5,
                        EndHour = 6,
                        BeginMinute = 0,
                        BeginSecond = 0,
                        EndMinute = 0,
                        EndSecond = 0
                    };
                    // The job is not registered with the timer service until Update is called.
                    job.Update();
                }                
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                // The failure is logged first and then rethrown wrapped, so activation is reported
                // as failed instead of silently leaving no job.
                throw new Exception("ControlPointAADFeature-Activation: failed", ex);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                var spParent = properties.Feature.Parent as SPWebApplication;
                
                // Using the BelvovanLog instead or Core's ControlPointLog here for Install/Repair messages simply because we
                // are invoking the feature from ControlPointSetup at that point and ControlPointLog has not been initialized
                // within the timer job or event receiver at that time.
                Logging.SetLogLocation(spParent);

                // Remove exising job
                foreach (SPJobDefinition aadJob in spParent.JobDefinitions)
                {
                    // Deactivation only removes the job; the feature creates nothing else that
                    // needs cleaning up.
                    if (aadJob.Name == AAD_JOB_NAME)
                        aadJob.Delete();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                throw new Exception("ControlPointAADFeature-Deactivation: failed", ex);
            }
        }
    }
}
