// Stand-in for Microsoft.SharePoint.Administration.SPSolution: a solution package (.wsp) added to the
// farm, and where it is deployed. Deploying globally or to web applications sets its state.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPSolution : SPPersistedObject
    {
        private readonly List<SPWebApplication> webApplications = new List<SPWebApplication>();
        private bool globallyDeployed;

        internal SPSolution(string fileName, SPFarm farm) : base(System.IO.Path.GetFileName(fileName).ToLowerInvariant(), farm)
        {
            SolutionId = Id;
            SolutionFile = new SPPersistedFile(System.IO.Path.GetFileName(fileName), this);
            LastOperationResult = SPSolutionOperationResult.NoOperationPerformed;
            LastOperationDetails = string.Empty;
            Status = SPObjectStatus.Online;
        }

        public Guid SolutionId { get; private set; }
        public SPPersistedFile SolutionFile { get; private set; }
        public string TypeName { get { return "Microsoft.SharePoint.Administration.SPSolution"; } }
        public long Version { get; private set; }
        public SPObjectStatus Status { get; set; }
        public bool ContainsCasPolicy { get; set; }
        public bool ContainsGlobalAssembly { get; set; }
        public bool ContainsWebApplicationResource { get; set; }
        public SPSolutionOperationResult LastOperationResult { get; private set; }
        public string LastOperationDetails { get; private set; }
        public DateTime LastOperationEndTime { get; private set; }
        public IList<SPWebApplication> DeployedWebApplications { get { return webApplications.AsReadOnly(); } }

        public bool Deployed { get { return DeploymentState != SPSolutionDeploymentState.NotDeployed; } }

        public SPSolutionDeploymentState DeploymentState
        {
            get
            {
                if (globallyDeployed)
                    return webApplications.Count > 0 ? SPSolutionDeploymentState.GlobalAndWebApplicationDeployed : SPSolutionDeploymentState.GlobalDeployed;
                return webApplications.Count > 0 ? SPSolutionDeploymentState.WebApplicationDeployed : SPSolutionDeploymentState.NotDeployed;
            }
        }

        /// <summary>Deploys the solution to the web applications, or globally when none are given.</summary>
        public void Deploy(DateTime deploymentTime, bool globalInstallWPPackDlls, ICollection<SPWebApplication> webApplications, bool force)
        {
            // deploymentTime and force are ignored and the state changes at once in this stub,
            // unlike SharePoint, which schedules a timer job for deploymentTime and updates
            // DeploymentState and LastOperationResult only when that job has run.
            if (webApplications == null || webApplications.Count == 0)
                globallyDeployed = true;
            else
                foreach (SPWebApplication app in webApplications)
                    if (!this.webApplications.Contains(app)) this.webApplications.Add(app);
            Finish(SPSolutionOperationResult.DeploymentSucceeded, "Deployed.");
        }

        public void Retract(DateTime retractionTime)
        {
            // retractionTime is ignored and retraction takes effect at once in this stub, unlike
            // SharePoint, which schedules a timer job to do it.
            globallyDeployed = false;
            webApplications.Clear();
            Finish(SPSolutionOperationResult.RetractionSucceeded, "Retracted.");
        }

        private void Finish(SPSolutionOperationResult result, string details)
        {
            LastOperationResult = result;
            LastOperationDetails = details;
            LastOperationEndTime = DateTime.Now;
            Version++;
        }
    }
}
