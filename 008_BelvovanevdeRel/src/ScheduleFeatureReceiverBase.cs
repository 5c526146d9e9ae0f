/*
 * Keeps a single timer job named BelvovanJobScheduler on a web application. Activation deletes
 * every job with that name and then, only when CPFeatureCommon.IsBelvovanWAP accepts the web
 * application, creates a new ScheduleJob on a ten-minute schedule. Deactivation deletes those jobs
 * without creating a new one. Each run of the job calls JobScheduler on the object that
 * DiscoveryJob.GetService returns and then logs completion.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using TalvoNex.SharePoint.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.evdeRel
{
    public class ScheduleFeatureReceiverBase : SPFeatureReceiver
    {
        private const string SCHEDULE_JOB_NAME = "BelvovanJobScheduler";

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {

        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {

        }

        /// <summary>
        /// Existing jobs with this name are deleted first, so re-activation never leaves
        /// duplicates. A new job is created only on a web application that passes IsBelvovanWAP.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                var webApp = properties.Feature.Parent as SPWebApplication;

                //kill any SCHEDULE_JOB_NAME
                Logging.SetLogLocation(webApp);
                foreach (SPJobDefinition job in webApp.JobDefinitions)
                {
                    if (job.Name == SCHEDULE_JOB_NAME)
                    {
                        job.Delete();
                    }
                }

                if (CPFeatureCommon.IsBelvovanWAP(webApp))
                {
                    var scheduleJob = new ScheduleJob(SCHEDULE_JOB_NAME, webApp);
                    // SPMinuteSchedule.Interval is in minutes; BeginSecond 0 and EndSecond 59 let
                    // the timer service start each run at any second of the first minute.
                    SPMinuteSchedule schedule = new SPMinuteSchedule();
                    schedule.BeginSecond = 0;
                    schedule.EndSecond = 59;
                    schedule.Interval = 10;
                    scheduleJob.Schedule = schedule;
                    // Update stores the job definition in the farm; without it the job is never
                    // saved or run.
                    scheduleJob.Update();
                }
            }
            catch (Exception exc)
            {
                Logging.LogException("BelvovanLog", exc);
                throw new Exception("BelvovanScheduleFeature-Activation: failed", exc);
            }
        }

        /// <summary>
        /// Removes every job with the scheduler name, whether or not the web application passes
        /// IsBelvovanWAP.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                var webApp = properties.Feature.Parent as SPWebApplication;

                Logging.SetLogLocation(webApp);
                foreach (SPJobDefinition job in webApp.JobDefinitions)
                {
                    if (job.Name == SCHEDULE_JOB_NAME)
                    {
                        job.Delete();
                    }
                }

            }
            catch (Exception exc)
            {
                Logging.LogException("BelvovanLog", exc);
                throw new Exception("BelvovanScheduleFeature-Deactivation: failed", exc);
            }
        }
    }

    /// <summary>
    /// The platform uses the parameterless constructor when it loads a stored job definition. The
    /// web-application constructor takes its title from resources and uses SPJobLockType.Job, so
    /// only one server runs each occurrence.
    /// </summary>
    internal class ScheduleJob : SPJobDefinition
    {

        public ScheduleJob()
            : base()
        {
        }

        public ScheduleJob(string jobName, SPService service, SPServer server, SPJobLockType targetType) :
            base(jobName, service, server, targetType)
        {
        }

        public ScheduleJob(string jobName, SPWebApplication webApplication) :
            base(jobName, webApplication, null, SPJobLockType.Job)
        {
            this.Title = Belvovan.evdeRel.Properties.Resources.TitleSched;
        }

        public override void Execute(Guid contentDbId)
        {
            DiscoveryJob.GetService(this.Parent as SPWebApplication, "ScheduleLog").JobScheduler();
            Logging.LogMessage("ScheduleLog", "Verbose", "Schedule completed successfully");
        }

    }
}
