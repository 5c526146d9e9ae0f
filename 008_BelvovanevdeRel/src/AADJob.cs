/*
 * Timer job that, when SharePoint runs it, passes its parent web application to
 * DiscoveryJob.GetService and runs anomalous activity detection on the returned object, then logs
 * success.
 */
using System;
using System.Web;
using System.Security.Policy;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TalvoNex.SharePoint.Diagnostics;

using Belvovan.evdeRel.Properties;

namespace Belvovan.evdeRel
{
    /// <summary>
    /// Anomalous Activity Detection job
    /// </summary>
    internal class AADJob : SPJobDefinition
    {
        public AADJob()
        {

        }

        /// <summary>
        /// The Job lock type lets only one server in the farm run each scheduled instance.
        /// </summary>
        public AADJob(string jobName, SPWebApplication webApplication) :
              base(jobName, webApplication, null, SPJobLockType.Job)
        {
            this.Title = Belvovan.evdeRel.Properties.Resources.TitleAAD;
        }

        public AADJob(string jobName, SPService service, SPServer server, SPJobLockType targetType) :
              base(jobName, service, server, targetType)
        {

        }

        public override void Execute(Guid contentDbId)
        {
            // contentDbId is not used, and a parent that is not an SPWebApplication is passed as
            // null.
            DiscoveryJob.GetService(Parent as SPWebApplication, "AADLog").AnomalousActivityDetectionJob();
            // Reached only if detection did not throw.
            Logging.LogMessage("AADLog", "Verbose", "Anomalous Activity Detection completed successfully");
        }
    }
}
